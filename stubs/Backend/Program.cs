// Stand-in for the app's mobile backend (an Azure Mobile Apps service with account routes) and for the
// app store's details page.
//   dotnet run --project stubs/Backend -- --urls http://127.0.0.1:5080 [--data FILE]
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

namespace Backend
{
    public record Account(string Email, string Password, string FirstName, string LastName, string Region, string Role);

    public class BackendData
    {
        public List<string> Regions { get; set; } = new();
        public Dictionary<string, string> Store { get; set; } = new();
        public List<Account> Accounts { get; set; } = new();
        public List<string> ResetRequests { get; } = new();
    }

    public static class BackendServer
    {
        static readonly JsonSerializerOptions json = new(JsonSerializerDefaults.Web);

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var dataFile = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
            var data = JsonSerializer.Deserialize<BackendData>(File.ReadAllText(dataFile), json);
            builder.Services.AddSingleton(data);
            var app = builder.Build();
            var key = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));

            app.MapGet("/tables/Region", (HttpRequest request) =>
                request.Headers.ContainsKey("ZUMO-API-VERSION")
                    ? Results.Json(data.Regions.Select((name, i) => new { id = (i + 1).ToString(), regionName = name }))
                    : Results.BadRequest(new { error = "A ZUMO-API-VERSION header is required." }));

            app.MapPost("/api/account/login", (LoginRequest login) =>
            {
                Account account;
                lock (data) account = data.Accounts.FirstOrDefault(a => Same(a.Email, login.Email) && a.Password == login.Password);
                if (account == null)
                    return Answer(401, "The email or password is incorrect.");
                var handler = new JwtSecurityTokenHandler();
                handler.OutboundClaimTypeMap.Clear();
                var token = handler.CreateEncodedJwt(new SecurityTokenDescriptor
                {
                    Subject = new ClaimsIdentity(new[]
                    {
                        new Claim(ClaimTypes.Role, account.Role),
                        new Claim(ClaimTypes.Name, account.FirstName + "|" + account.LastName),
                        new Claim(ClaimTypes.Country, account.Region.Replace(" ", "")),
                    }),
                    Expires = DateTime.UtcNow.AddDays(1),
                    SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256),
                });
                return Results.Json(new { statusCode = 200, message = "", token });
            });

            app.MapPost("/api/account/register", (RegisterRequest register) =>
            {
                lock (data)
                {
                    if (data.Accounts.Any(a => Same(a.Email, register.Email)))
                        return Answer(409, "An account with this email already exists.");
                    data.Accounts.Add(new Account(register.Email, register.Password, register.FirstName, register.LastName,
                        register.Region, register.IsMobileUser ? "MobileUser" : "WebUser"));
                }
                Console.WriteLine($"registered {register.Email} in {register.Region}");
                return Answer(200, "The account has been created.");
            });

            app.MapPost("/api/account/forgotpassword", (ForgotPasswordRequest forgot) =>
            {
                lock (data)
                {
                    if (data.Accounts.Any(a => Same(a.Email, forgot.Email)))
                    {
                        data.ResetRequests.Add(forgot.Email);
                        Console.WriteLine($"mail to {forgot.Email}: a link to reset your password");
                    }
                }
                return Answer(200, "If the account exists, a reset link has been sent.");
            });

            app.MapGet("/store/apps/details", (string id) =>
                data.Store.TryGetValue(id ?? "", out var version)
                    ? Results.Content($"<html><body><div class=\"hAyfc\"><div class=\"BgcNfc\">Current Version</div><span class=\"htlgb\"><div><span class=\"htlgb\">{version}</span></div></span></div></body></html>", "text/html")
                    : Results.NotFound());

            return app;
        }

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        static IResult Answer(int statusCode, string message) =>
            Results.Json(new { statusCode, message }, statusCode: statusCode);

        public static void Main(string[] args) => Create(args).Run();
    }

    public record LoginRequest(string Email, string Password);
    public record RegisterRequest(string FirstName, string LastName, string Email, string Password, string Region, bool IsMobileUser);
    public record ForgotPasswordRequest(string Email, bool IsMobileUser);
}
