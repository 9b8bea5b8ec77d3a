/*
 * Starts the Android side of the app from its single launcher activity, which is locked to
 * portrait. It initialises Xamarin.Forms and its plugins, builds the SQLite file path, reads an
 * optional message body from the launch intent and passes both to the shared App. Permission
 * results are forwarded to Xamarin.Essentials so that its pending requests can complete.
 */
using System;
using System.IO;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using GalriRex.Droid.AndroidServices;
using Xamarin.Forms.Platform.Android;
using Microsoft.WindowsAzure.MobileServices;
using Xamarin.Essentials;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace GalriRex.Droid
{
    [Activity(Icon = "@mipmap/ic_launcher", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            // These layouts must be set before base.OnCreate, which inflates the tab bar and
            // toolbar from them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);
            Xamarin.Forms.Forms.Init(this, bundle);



            CurrentPlatform.Init();
            UserDialogs.Init(this);

            Xamarin.Essentials.Platform.Init(this, bundle);
            CrossCurrentActivity.Current.Init(this, bundle);

            // The file name is joined to the app's private Personal folder, so App receives a full
            // path inside app storage.
            string dbName = "allenex_db.sqlite";
            // Get valid File path
            string dbPath = System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), dbName);

            String messageBody = null;
            if (Intent.Extras != null)
            {
                foreach (var key in Intent.Extras.KeySet())
                {
                    if (key != null)
                    {
                        var value = Intent.Extras.GetString(key);
                    }
                }
            }
            // This is null when the activity starts without this extra, such as from the launcher
            // icon, and App then gets null.
            messageBody = Intent.GetStringExtra("messageBodyKey");

            // LoadApplication requires Forms.Init to have run first.
            LoadApplication(new App(dbPath, messageBody));

            GooglePlayServiceAvailability googleplay = new GooglePlayServiceAvailability();
            googleplay.isPlayServiceAvailable(this);
        }


        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Lets Xamarin.Essentials finish its own permission requests before the base handler
            // runs.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);


            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
