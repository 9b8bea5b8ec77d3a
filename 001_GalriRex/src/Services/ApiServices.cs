/*
 * Serializes each account request to JSON, posts it to a route under
 * App.MobileService.MobileAppUri and reads the reply body as an ApiResponse. All calls share one
 * static HttpClient.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GalriRex.Models;
using Newtonsoft.Json;

namespace GalriRex.Services
{
    /// <summary>
    /// Posts the account requests to the backend's api routes.
    /// </summary>
    public class ApiServices
    {
        static readonly HttpClient client = new HttpClient();

        public async Task<LoginOutcome> LoginAsync(string email, string password)
        {
            return new LoginOutcome { Response = await PostAsync("api/account/login", new { email, password }) };
        }

        public Task<ApiResponse> RegisterUserAsync(RegisterRequest request)
        {
            return PostAsync("api/account/register", request);
        }

        public Task<ApiResponse> SendResendPasswordRequest(ForgotPasswordVM forgotPassword)
        {
            return PostAsync("api/account/forgotpassword", forgotPassword);
        }

        async Task<ApiResponse> PostAsync(string route, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            // As in standard URI resolution, the route replaces the last path segment of a base
            // that lacks a trailing slash.
            var response = await client.PostAsync(new Uri(App.MobileService.MobileAppUri, route), content);
            // The body is read whatever the HTTP status, so failures show only through its fields;
            // an empty body gives null.
            return JsonConvert.DeserializeObject<ApiResponse>(await response.Content.ReadAsStringAsync());
        }
    }
}
