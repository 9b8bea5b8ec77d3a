/*
 * Fetches the public store page (Android) or the lookup JSON (iOS) for this package and pulls the
 * published version out of it. Any failure gives null.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace GalriRex.Services
{
    /// <summary>
    /// Reads the version of this app that the store publishes; null when the store can't be read.
    /// </summary>
    public static class AppVersionServices
    {
        static readonly HttpClient client = new HttpClient();

        static string StoreUrl(string defaultUrl) =>
            (Environment.GetEnvironmentVariable("GALRIREX_STORE_URL") ?? defaultUrl).TrimEnd('/');

        public static async Task<string> GetAndroidStoreAppVersion()
        {
            try
            {
                var page = await client.GetStringAsync($"{StoreUrl("https://play.google.com")}/store/apps/details?id={AppInfo.PackageName}");
                // Skips the tags after "Current Version" and captures the first run of text:
                // "Current Version</div><span>1.2.3</span>" gives "1.2.3".
                var match = Regex.Match(page, @"Current Version\W*?<[^>]*>(?:\s*<[^>]*>)*\s*([^<\s]+)");
                return match.Success ? match.Groups[1].Value : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetIosStoreAppVersion()
        {
            try
            {
                // Blocks the caller until the reply arrives. A failed request surfaces here as an
                // exception and returns null.
                var json = client.GetStringAsync($"{StoreUrl("https://itunes.apple.com")}/lookup?bundleId={AppInfo.PackageName}").Result;
                return (string)JObject.Parse(json)["results"]?.FirstOrDefault()?["version"];
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
