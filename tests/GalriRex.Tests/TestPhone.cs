using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Backend;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalriRex.Tests
{
    /// <summary>The backend stand-in, started once in-process on a free loopback port; the app is pointed at it.</summary>
    public static class TestBackend
    {
        public static readonly WebApplication App;
        public static readonly string Url;
        public static readonly BackendData Data;
        /// <summary>A login answer that a test sets to stand in for the server's.</summary>
        public static string LoginAnswer;

        static TestBackend()
        {
            App = BackendServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
            App.Use(async (context, next) =>
            {
                if (LoginAnswer != null && context.Request.Path == "/api/account/login")
                    await context.Response.WriteAsync(LoginAnswer);
                else
                    await next();
            });
            App.StartAsync().Wait();
            Url = App.Urls.First();
            Data = App.Services.GetRequiredService<BackendData>();
            Environment.SetEnvironmentVariable("GALRIREX_BACKEND_URL", Url);
            Environment.SetEnvironmentVariable("GALRIREX_STORE_URL", Url);
        }
    }

    /// <summary>The app on the stand-in phone, with a fresh data folder, driven as a user would.</summary>
    public sealed class TestPhone : IDisposable
    {
        public readonly Phone Phone;
        public string Screen;

        public TestPhone(bool playServices = true, string dataDir = null)
        {
            _ = TestBackend.Url;
            TestBackend.LoginAnswer = null;
            Environment.SetEnvironmentVariable("GALRIREX_STORE_URL", TestBackend.Url);
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "galrirex-tests", Guid.NewGuid().ToString("N"));
            Phone = new Phone(DataDir, playServices);
            Phone.Install(typeof(GalriRex.Droid.MainActivity).Assembly);
        }

        public string DataDir { get; }

        public string Launch(Dictionary<string, string> extras = null) => Screen = Phone.Launch(extras);

        /// <summary>Sends a command; with a text, the command's number is that of the first screen line holding it.</summary>
        public string Do(string command, string text = null, string rest = null, int nth = 0)
        {
            if (text != null)
            {
                var screen = Phone.Screen();
                var line = screen.Split('\n').Where(l => l.Contains(text) && Regex.IsMatch(l, @"^\s*\d+ ")).ElementAtOrDefault(nth);
                Assert.True(line != null, $"no \"{text}\" on the screen:\n{screen}");
                command += " " + line.Trim().Split(' ')[0] + (rest == null ? "" : " " + rest);
            }
            return Screen = Phone.Send(command);
        }

        /// <summary>Grants the permissions as the phone's settings would have kept them.</summary>
        public void Grant(params string[] permissions) =>
            File.AppendAllLines(Path.Combine(DataDir, "permissions.txt"), permissions);

        public static readonly string[] Location =
        {
            "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION", "android.permission.ACCESS_BACKGROUND_LOCATION"
        };

        /// <summary>A user signed in on this install, with location granted, on the detection page past the disclaimer.</summary>
        public static TestPhone SignedIn(string region = "NewYork")
        {
            var phone = new TestPhone();
            phone.Grant(Location);
            Xamarin.Essentials.Preferences.Set("registration_key", true);
            Xamarin.Essentials.Preferences.Set("disclaimer_key", true);
            Xamarin.Essentials.Preferences.Set("region_key", region);
            TestBackend.Data.Store["com.pelriza.galrirex"] = "1.0";
            phone.Launch();
            return phone;
        }

        public void Dispose() => Phone.Dispose();
    }
}
