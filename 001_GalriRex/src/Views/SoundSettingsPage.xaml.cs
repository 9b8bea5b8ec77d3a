using GalriRex.Interfaces;
using Plugin.AudioRecorder;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GalriRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoundSettingsPage : ContentPage
    {
        AudioRecorderService recorder = null;
        private string activeUserRegion { get; set; }
        private bool isSubscribed = false;
        private bool isPlaying = false;
        private bool isSubscribedToAlarm;

        public SoundSettingsPage()
        {
            this.InitializeComponent();

            recorder = new AudioRecorderService
            {
                StopRecordingOnSilence = false, 
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromSeconds(25) 
            };
        }

        protected override void OnAppearing()
        {
            String customRecordingPath = Path.Combine(FileSystem.AppDataDirectory, "customalert.wav");
            bool customRecordingExistsKeyValue = Preferences.Get("custom_recording_exists_key", false);

            // for AlarmDisplayPage we check which user is logged in on the current device
            // for which group they belong to so they receive the correct alarms
            String tmpActiveUserRegion = Preferences.Get("region_key", "error");
            // "error" is the fallback when no region is saved; the previous region value is then
            // kept, which is null on a fresh page.
            if (tmpActiveUserRegion != "error")
            {
                activeUserRegion = tmpActiveUserRegion;
            }

            if (customRecordingExistsKeyValue == true)
            {
                
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    buttonReset.IsEnabled = true;
                    buttonSave.Text = "Saved!";
                    buttonSave.IsEnabled = false;
                });
            }
            else
            {
                
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    buttonReset.IsEnabled = false;
                    buttonSave.Text = "Save";
                    buttonSave.IsEnabled = true;
                });
            }


            // The flags stop a second subscription when the page reappears; OnDisappearing clears
            // them so subscriptions are renewed each visit.
            if (!this.isSubscribed)
            {
                // subscribe to the custom message so we know when the playback has ended
                MessagingCenter.Subscribe<object>(this, "PlaybackEnded", Finished_Playback);
                this.isSubscribed = true;
            }

            if (!isSubscribedToAlarm)
            {
                // subscribe to the custom message of when the test alert comes in from OneSignal.
                MessagingCenter.Subscribe<object, String>(this, "NotificationReceived", OnMessageReceived);
                this.isSubscribedToAlarm = true;
            }

            // This runs straight away, but the queued block above runs later on the main thread
            // and may set IsEnabled again, so the final state of Save depends on the stored flag.
            this.buttonSave.IsEnabled = false; //disabled on initial load
        }

        /// <summary>
        /// this method is subscribed to the messaging center using the "NotificationReceived" custom message
        /// and consequently the OnMessageReceived method is invoked when the custom message is sent
        /// from the MyNotificationCustomizer class
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="incomingNotificationBody"></param>
        private void OnMessageReceived(object sender, String incomingNotificationBody)
        {
            if (!String.IsNullOrEmpty(incomingNotificationBody))
            {
                // Alarms for the stored region open the alarm screen, and any body containing
                // "TEST" does too, even when no region is stored and activeUserRegion is still
                // null.
                if ( (this.activeUserRegion != null && incomingNotificationBody.Contains(this.activeUserRegion)) || (incomingNotificationBody.Contains("TEST")) ) 
                {
                    // The handler may be called off the UI thread, so navigation is marshalled to
                    // the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushModalAsync(new AlarmDisplayPage(incomingNotificationBody));

                    });
                }
            }
        }

        private void Finished_Playback(object sender)
        {
            StopProgressActivity();
            progressBarRecordTime.Progress = 0;
            this.isPlaying = false;

            buttonPlay.IsEnabled = true;
            buttonRecord.IsEnabled = true;
        }

        private void ButtonPlay_Clicked(object sender, EventArgs e)
        {

            Task.Run(() => {
                this.Play_Audio();
            });
        }

        private void ButtonSave_Clicked(object sender, EventArgs e)
        {
            buttonSave.IsEnabled = false;
            String recordingFileDestinationPath = Path.Combine(FileSystem.AppDataDirectory, "customalert.wav");

            // The copy runs only when a recording exists, but the saved state below is shown
            // either way.
            if (File.Exists(recordingFileDestinationPath) == true)
            {
                // The copy runs in the background and is not awaited, so "Saved!" may show before
                // it finishes.
                Task.Run(() => {
                    // copy to external storage on android for playback purposes since iOS can directly access writable paths that the app has permission to access.
                    DependencyService.Get<IAudioService>().CopyRecordingToExternalStorage(recordingFileDestinationPath);
                });
            }

            // if this is iOS, we need to store a boolean with regards to whether a custom sound file is to be used for notification alerts
            // so that it can properly set the push notification for playback in the background. 
            if (Device.RuntimePlatform == Device.iOS)
            {
                // iOS reads this shared flag when it sets up notification sound in the background.
                DependencyService.Get<IGroupUserPrefs>().SetBoolValueForKey("isCustomAlert", true);
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                buttonReset.IsEnabled = true;
                buttonSave.Text = "Saved!";
                buttonSave.IsEnabled = false;
            });
        }

        private async void ButtonRecord_Clicked(object sender, EventArgs e)
        {
            // Any new recording makes Save available again and clears the "Saved!" text.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                buttonSave.Style = (Style)Application.Current.Resources["MainBtnStyleLight"];
                buttonSave.Text = "Save";
                buttonSave.IsEnabled = true;
            });

            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.Microphone>();

                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.Microphone>();
                }

                if (status == PermissionStatus.Granted)
                {
                    // Recording waits on a long task, so it runs off the UI thread; all control
                    // updates inside go through MainThread.
                    await Task.Run(async () => {
                        await RecordAudio();
                    });
                }
            }
            catch (Exception) {  }
        }

        private async Task RecordAudio()
        {
            MainThread.BeginInvokeOnMainThread(() => {
                buttonSave.IsEnabled = false;
            });

            try
            {
                // The same handler both starts and stops: a second press while recording falls to
                // the else branch and stops the capture.
                if (!recorder.IsRecording)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        buttonRecord.IsEnabled = false;
                        buttonPlay.IsEnabled = false;
                    });

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // iOS needs the following to begin recording
                        DependencyService.Get<IAudioService>().PrepareRecording();
                    }


                    // StartRecording returns once capture has begun; the inner task it yields
                    // completes only when recording stops, by the Stop button, the timeout or
                    // OnDisappearing, and carries the file path or null.
                    var recordTask = await this.recorder.StartRecording();
                    
                    // start the progress bar
                    MainThread.BeginInvokeOnMainThread(() => {
                        // The bar is sized to 25000 ms, the 25 seconds of the recorder's timeout
                        // above.
                        this.RunProgressActivity(25000);
                        buttonRecord.Text = "Stop";
                        buttonRecord.IsEnabled = true; 
                    });

                    // Awaiting here holds this background task until recording ends, so the UI
                    // work queued above runs while capture is still in progress.
                    String updatedFileLocation = await recordTask;

                    // A null path means no file was produced, so the saved copy, the preference
                    // and the Save button are left as they were.
                    if (updatedFileLocation != null)
                    {
                        // Create the path the the destination file
                        String customCopyFileDestinationPath = Path.Combine(FileSystem.AppDataDirectory, "customalert.wav");

                        // Does the custom recorded file already exist?
                        if (true == CustomAlertSoundExists(customCopyFileDestinationPath))
                        {
                            // File.Copy without overwrite throws if the destination exists, so the
                            // old recording is removed first.
                            File.Delete(customCopyFileDestinationPath);
                        }

                        // Copy the file to the new destination
                        File.Copy(updatedFileLocation, customCopyFileDestinationPath);

                        // The flag is set as soon as a recording is copied, before Save is
                        // pressed, so OnAppearing will show "Saved!" and enable Reset on the next
                        // visit.
                        Preferences.Set("custom_recording_exists_key", true);

                        MainThread.BeginInvokeOnMainThread(() => {
                            this.buttonSave.IsEnabled = true;
                        });
                    }

                    MainThread.BeginInvokeOnMainThread(() => {
                        buttonRecord.Text = "Record";
                        buttonPlay.IsEnabled = true;
                    });
                }
                else
                {
                    // stop the progress bar
                    MainThread.BeginInvokeOnMainThread(() => {
                        this.StopProgressActivity();
                        buttonRecord.IsEnabled = false;
                    });

                    // Stopping completes the task awaited in the other branch, which then copies
                    // the file and restores the Record text and Play button.
                    await recorder.StopRecording(true);

                    MainThread.BeginInvokeOnMainThread(() => {
                        buttonSave.IsEnabled = true;
                        buttonRecord.IsEnabled = true;
                    });
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        private void Play_Audio()
        {
            try
            {
                string fileLocation = Path.Combine(FileSystem.AppDataDirectory, "customalert.wav");

                // Play does nothing when no recording file exists, and the buttons stay enabled.
                if (null != fileLocation && (true == CustomAlertSoundExists(fileLocation)) )
                {
                    MainThread.BeginInvokeOnMainThread(() => {
                        buttonPlay.IsEnabled = false;
                        buttonRecord.IsEnabled = false;
                    });

                    // the following returns the duration of the audio file in seconds
                    double durationDouble = DependencyService.Get<IAudioService>().GetDuration(fileLocation);
                    // Convert.ToUInt32 rounds to the nearest whole second, so a 2.6 s file drives
                    // a 3000 ms bar; a negative duration throws and is caught below, before
                    // playback starts.
                    uint durationAsUint = Convert.ToUInt32(durationDouble);

                    MainThread.BeginInvokeOnMainThread(() => {
                        // The bar length is seconds times 1000, for example 25 s gives 25000 ms.
                        this.RunProgressActivity(durationAsUint * 1000);
                    });
                   
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // iOS needs the following to begin playing
                        DependencyService.Get<IAudioService>().PreparePlayback();
                    }

                    // The flag tells OnDisappearing to stop playback; Finished_Playback clears it
                    // on the "PlaybackEnded" message.
                    this.isPlaying = true;
                    DependencyService.Get<IAudioService>().PlaySoundThroughSpeaker(fileLocation, muteAudioFocus: true);
                }

            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        /// <summary>
        /// this method scales the time recorder as appropriate
        /// </summary>
        private void RunProgressActivity(uint maxLengthInMilliseconds)
        {
            // The rate of 1 ms asks for frequent updates; the easing is linear, so progress tracks
            // elapsed time directly.
            this.progressBarRecordTime.Animate( // parameters - ( Name, Action = Set Progress, Period to keep track, Length of time, Easing)
                "SetProgress",
                this.AnimateBar,
                1,
                maxLengthInMilliseconds,
                Easing.Linear);
        }

        /// <summary>
        /// this method is called whenever the recording has been stopped before the progress bar has run it's full length
        /// it restarts the progress bar the next time recording is started.
        /// </summary>
        private void StopProgressActivity()
        {
            // check if it's still running - if the full timeout value has been reached, the animation
            // will have stopped on it's own - so check before calling: AbortAnimation
            if (this.progressBarRecordTime.AnimationIsRunning("SetProgress"))
            {
                // Progress is reset only when the animation was running; a finished animation
                // keeps its final value, so callers that need an empty bar set it themselves.
                this.progressBarRecordTime.AbortAnimation("SetProgress");
                this.progressBarRecordTime.Progress = 0;
            }
        }

        private void AnimateBar(double progress)
        {
            this.progressBarRecordTime.Progress = progress;
        }

        /// <summary>
        /// this method is only for iOS to enable both buttons once playback has concluded - needed to call this
        /// from Xamarin side as no event is raised on iOS if playback stops on own accord as when playback concludes
        /// </summary>
        private void Reset_Buttons()
        {
            buttonRecord.IsEnabled = true;
            buttonPlay.IsEnabled = true;
        }
        
        /// <summary>
        /// async void: the page may be gone before StopRecording finishes, and the unsubscriptions
        /// below run only after it completes.
        /// </summary>
        protected async override void OnDisappearing()
        {
            if (recorder.IsRecording)
            {
                // Passing true continues processing the audio, so the record task still returns
                // its path and the copy step may run after the page has closed.
                await recorder.StopRecording(true);
            }

            if (this.isPlaying == true)
            {
                // stop playback if it's still running
                DependencyService.Get<IAudioService>().StopPlayback();
            }

            if (this.isSubscribed)
            {
                // unsubscribe to the custom message so we know when the playback has ended
                MessagingCenter.Unsubscribe<object>(this, "PlaybackEnded");
                this.isSubscribed = false;
            }

            if (this.isSubscribedToAlarm)
            {
                // unsubscribe to the custom message of when the test alert comes in from OneSignal.
                MessagingCenter.Unsubscribe<object, String>(this, "NotificationReceived");
                this.isSubscribedToAlarm = false;
            }

            // if this is iOS, we need to reset the play / record buttons when playback has concluded or the user
            // leaves the page
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS no playback-ended event comes when playback finishes on its own, so the
                // buttons are enabled here instead.
                this.Reset_Buttons();
            }
        }

        private bool CustomAlertSoundExists(string customFilePath)
        {
            bool fileExists = System.IO.File.Exists(customFilePath);

            if (false == fileExists)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reset only clears the flags; the recorded file stays on disk and Play can still use it.
        /// </summary>
        private void ButtonReset_Clicked(object sender, EventArgs e)
        {
            // set the Preference back to false since there's no recording saved!
            Preferences.Set("custom_recording_exists_key", false);

            // Set the boolean to alert the iOS push notification subscribers that the 
            // default alert sound is no longer in effect.
            // if this is iOS, we need to store a boolean with regards to whether a custom sound file is to be used for notification alerts
            // so that it can properly set the push notification for playback in the background. 
            if (Device.RuntimePlatform == Device.iOS)
            {
                DependencyService.Get<IGroupUserPrefs>().SetBoolValueForKey("isCustomAlert", false);
            }

            MainThread.BeginInvokeOnMainThread(() => {
                buttonReset.IsEnabled = false;
                buttonSave.Text = "Save";
                buttonSave.IsEnabled = true;
            });
        }

        private void DisableCustomVoiceRecordButtons()
        {
            buttonReset.IsEnabled = false;
            buttonRecord.IsEnabled = false;
            buttonPlay.IsEnabled = false;
            buttonSave.IsEnabled = false;
        }
    }
}
