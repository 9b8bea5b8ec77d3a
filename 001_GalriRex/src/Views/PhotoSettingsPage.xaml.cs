/*
 * Provides a Xamarin.Forms page where the user takes a camera photo, previews it, saves it as a
 * custom photo setting, or resets that setting. The constructor enables the reset button from
 * stored flags: on Android the Preferences flag "customPhotoSet_key" alone decides, while other
 * platforms also need the shared flag "isCustomPhotoSet" from IGroupUserPrefs. Taking a photo
 * fills photoFilePath and enables saving. Saving writes Preferences on Android or copies the file
 * through IPhotoService on iOS, and reset clears those flags. While visible, the page listens for
 * "NotificationReceived" messages and opens AlarmDisplayPage for matching bodies.
 */
using System;
using System.IO;

using Xamarin.Essentials;
using Xamarin.Forms;

using Plugin.Media;
using Plugin.Media.Abstractions;

using Acr.UserDialogs;

using GalriRex.Interfaces;

namespace GalriRex.Views
{
    public partial class PhotoSettingsPage : ContentPage
    {
       
        /// <summary>
        /// Static, so one flag is shared by every instance of this page; while it is true, another
        /// instance that appears will not subscribe.
        /// </summary>
        private static bool isSubscribed = false;
        
        /// <summary>
        /// Holds the path of the last photo taken and is cleared by reset; saving needs it to be
        /// non-empty.
        /// </summary>
        private string photoFilePath { get; set; }
        /// <summary>
        /// Stays null until a stored region is found, and keeps its old value whenever the key is
        /// missing.
        /// </summary>
        private string activeUserRegion { get; set; }

        public PhotoSettingsPage()
        {
            InitializeComponent();

            // Save stays disabled until a capture succeeds.
            buttonSavePhoto.IsEnabled = false;


            if (Device.RuntimePlatform == Device.Android)
            {
                var currentCustomSetting = Preferences.Get("customPhotoSet_key", false);

                if (currentCustomSetting)
                {
                    buttonResetPhotoSettings.IsEnabled = true;
                }
                else
                {
                    buttonResetPhotoSettings.IsEnabled = false;
                }
            }
            else
            {
                
                // Both the shared-group flag and the Preferences flag must be true here; if either
                // is false, reset stays disabled.
                bool currentCustomSetting = DependencyService.Get<IGroupUserPrefs>().GetBoolValue("isCustomPhotoSet");
                bool existingOldPref = Preferences.Get("customPhotoSet_key", false);

                if (currentCustomSetting && existingOldPref)
                {
                    buttonResetPhotoSettings.IsEnabled = true;
                }
                else
                {
                    buttonResetPhotoSettings.IsEnabled = false;
                }
            }
        }

        protected override void OnAppearing()
        {
            // "error" is the default returned when region_key is absent, so it marks a missing
            // region.
            string regionValue = Preferences.Get("region_key", "error");

            if (regionValue != "error")
            {
                activeUserRegion = regionValue;
            }

            // The guard stops a second subscription each time the page reappears; OnDisappearing
            // resets it.
            if (!isSubscribed)
            {
                MessagingCenter.Subscribe<object, string>(this, "NotificationReceived", (s, a) => {
                    OnMessageReceived(s, a);
                });

                isSubscribed = true;
            }

        }

        private void OnMessageReceived(object sender, string incomingNotificationBody)
        {
            if (!string.IsNullOrEmpty(incomingNotificationBody))
            {
                // If region_key was never stored, activeUserRegion stays null and only a body
                // containing "TEST" opens the alarm.
                if ((activeUserRegion != null && incomingNotificationBody.Contains(activeUserRegion)) || incomingNotificationBody.Contains("TEST"))
                {
                    // The message callback may not run on the UI thread, so modal navigation is
                    // marshalled to the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushModalAsync(new AlarmDisplayPage(incomingNotificationBody));
                    });
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (isSubscribed)
            {
                // Unsubscribing when hidden stops this page from pushing alarm pages while it is
                // not shown.
                MessagingCenter.Unsubscribe<object, string>(this, "NotificationReceived");
                isSubscribed = false;
            }

        }

        private async void ButtonTakePhoto_Clicked(object sender, EventArgs e)
        {
            // Disabling the button first blocks a second tap while the permission and camera
            // awaits run.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                buttonTakePhoto.IsEnabled = false;
            });


            // Each permission is checked and only requested if not yet granted; all three must end
            // up granted to continue.
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();

            if (cameraStatus != PermissionStatus.Granted)
            {
                cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
            }

            var storageReadStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

            if (storageReadStatus != PermissionStatus.Granted)
            {
                storageReadStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
            }

            var storageWriteStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

            if (storageWriteStatus != PermissionStatus.Granted)
            {
                storageWriteStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
            }


            if ( (cameraStatus != PermissionStatus.Granted) || (storageReadStatus != PermissionStatus.Granted) || (storageWriteStatus != PermissionStatus.Granted) )
            {
                UserDialogs.Instance.Alert("Permissions not granted.", "Cannot use camera", "Ok.");
                // Each early return re-enables the button itself, because the final re-enable at
                // the end of the method is skipped.
                buttonTakePhoto.IsEnabled = true;
                return;
            }


            // Take photo using Xamarin Media plugin
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                UserDialogs.Instance.Alert("No Camera.", "No camera available.", "Ok.");
                buttonTakePhoto.IsEnabled = true;
                return;
            }

            try
            {
                // Passes the plugin a fixed file name, a custom size and a JPEG compression
                // quality of 92 on its 0–100 scale.
                var mediaOptions = new StoreCameraMediaOptions
                {
                    Name = "test.jpg",
                    PhotoSize = PhotoSize.Custom,
                    CustomPhotoSize = 150,
                    CompressionQuality = 92
                };

                var file = await CrossMedia.Current.TakePhotoAsync(mediaOptions);

                // A null result means no photo came back, for example when the camera is
                // cancelled, so the page returns to its ready state.
                if (file == null)
                {
                    buttonTakePhoto.IsEnabled = true;
                    return;
                }

                //Save in ealier saved class member so it can be saved later.
                photoFilePath = file.Path;

                // Set image source to the full path for user to see what will be saved.
                sampleImage.Source = ImageSource.FromStream(
                    () => {
                        // The image loader calls this factory for the stream, which gives the
                        // photo rotated for display.
                        var internalFileStream = file?.GetStreamWithImageRotatedForExternalStorage();
                        return internalFileStream;
                    }
                );

                // Only a successful capture enables saving.
                buttonSavePhoto.IsEnabled = true;
                Console.WriteLine("Image file location: " + file.Path);

            } catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                UserDialogs.Instance.Alert(ex.Message, "Cannot use camera", "Ok.");
            }

            // Reached after both success and a caught exception, so the button is always usable
            // again on these paths.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                buttonTakePhoto.IsEnabled = true;
            });
        }

        private void ButtonSavePhoto_Clicked(object sender, EventArgs e)
        {

            //The file path of the photo is stored as a string that is later used
            // to set the photo as the notification image in the app when a new earthquake alarm is
            // received.


            if (!string.IsNullOrEmpty(photoFilePath))
            {
                // Android keeps the path itself in Preferences, along with the flag the
                // constructor and reset read.
                if (Device.RuntimePlatform == Device.Android)
                {
                    Preferences.Set("customPictureFilePath_key", photoFilePath);
                    Preferences.Set("customPhotoSet_key", true);
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS the file is copied rather than its path stored; the shared-group copy
                    // alone sets the isCustomPhotoSet flag.
                    bool copiedToSharedGroup = DependencyService.Get<IPhotoService>().CopiedFileToAppGroupContainer(photoFilePath, false);
                    // .Result waits synchronously for the asynchronous copy to finish before the
                    // checks below.
                    bool copiedToExternalStorage = DependencyService.Get<IPhotoService>().iOSCopiedFileToExternalStorage(photoFilePath).Result;

                    if (copiedToSharedGroup) // copied To Shared notification group folder successfully
                    {
                        DependencyService.Get<IGroupUserPrefs>().SetBoolValueForKey("isCustomPhotoSet", true);
                    }

                    // Saving fails only when both copies fail; one success is enough to carry on.
                    if (!copiedToSharedGroup && !copiedToExternalStorage)
                    {
                        UserDialogs.Instance.Alert("The photo could not be copied.", "Saving Failed.", "Ok");
                        return;
                    }

                    // The Preferences flag is set only if the service's returned path is non-empty
                    // and that file exists on disk.
                    if (copiedToExternalStorage)
                    {
                        var userSelPhotoPath = DependencyService.Get<IPhotoService>().GetCustomPhotoFilePath();
                        if (!string.IsNullOrEmpty(userSelPhotoPath))
                        {
                            var isFoundFile = File.Exists(userSelPhotoPath);
                            if (isFoundFile)
                            {
                                Preferences.Set("customPhotoSet_key", true);
                            }
                        }
                    }
                }

                // After a save, the button reads "Saved!" and stays disabled until reset turns it
                // back on.
                buttonSavePhoto.IsEnabled = false;
                buttonSavePhoto.Text = "Saved!";
                buttonResetPhotoSettings.IsEnabled = true;
            } else
            {
                // Reached when no photo was taken or reset has cleared the path.
                UserDialogs.Instance.Alert("Photo is empty. First take a photo.", "Saving Failed.", "Ok");
            }

        }


        private void ButtonResetPhotoSettings_Clicked(object sender, EventArgs e)
        {

           
            // The Android flags are cleared only when a custom photo is marked as set.
            if (Device.RuntimePlatform == Device.Android)
            {
                var currentCustomSetting = Preferences.Get("customPhotoSet_key", false);
                //check if custom photo is set.
                if (currentCustomSetting)
                {
                    // Clears the stored path so it no longer points at the old photo.
                    Preferences.Set("customPictureFilePath_key", null);
                    Preferences.Set("customPhotoSet_key", false);
                }
            }


            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the group flag and the Preferences flag are checked and cleared
                // independently, so either one can be set alone.
                bool currentDefaultSetting = DependencyService.Get<IGroupUserPrefs>().GetBoolValue("isCustomPhotoSet");
                bool existingOldPref = Preferences.Get("customPhotoSet_key", false);

                if (currentDefaultSetting)
                {
                    DependencyService.Get<IGroupUserPrefs>().SetBoolValueForKey("isCustomPhotoSet", false);
                }

                if (existingOldPref)
                {
                    Preferences.Set("customPhotoSet_key", false);
                }

            }

            // With the path cleared, a later save without a new photo shows the "Photo is empty"
            // alert.
            photoFilePath = null;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                sampleImage.Source = null;

                // Save is re-enabled and relabelled even though no photo is held; tapping it now
                // only shows the empty-photo alert.
                buttonSavePhoto.IsEnabled = true;
                buttonSavePhoto.Text = "Save";
                buttonResetPhotoSettings.IsEnabled = false;
            });


        }

    }
}
