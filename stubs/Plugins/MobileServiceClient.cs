// Stand-in for Microsoft.Azure.Mobile.Client: reads a backend table with a real GET of {url}/tables/{T}.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft.WindowsAzure.MobileServices
{
    public static class CurrentPlatform
    {
        public static void Init() { }
    }

    public class MobileServiceClient
    {
        internal static readonly HttpClient Http = new HttpClient();

        public MobileServiceClient(string mobileAppUri)
        {
            MobileAppUri = new Uri(mobileAppUri.TrimEnd('/') + "/");
        }

        public Uri MobileAppUri { get; }

        public IMobileServiceTable<T> GetTable<T>() => new MobileServiceTable<T>(this);
    }

    public interface IMobileServiceTable<T>
    {
        Task<List<T>> ToListAsync();
    }

    class MobileServiceTable<T> : IMobileServiceTable<T>
    {
        readonly MobileServiceClient client;

        public MobileServiceTable(MobileServiceClient client) { this.client = client; }

        public async Task<List<T>> ToListAsync()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(client.MobileAppUri, "tables/" + typeof(T).Name));
            request.Headers.Add("ZUMO-API-VERSION", "2.0.0");
            var response = await MobileServiceClient.Http.SendAsync(request);
            // A failing status throws HttpRequestException here, where the Azure Mobile client
            // throws MobileServiceInvalidOperationException.
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<List<T>>(await response.Content.ReadAsStringAsync());
        }
    }
}
