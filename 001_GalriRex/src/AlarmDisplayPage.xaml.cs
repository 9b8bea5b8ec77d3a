using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Plugin.SimpleAudioPlayer;
using GalriRex.Interfaces;
using GalriRex.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalriRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmDisplayPage : ContentPage
    {
        private ISimpleAudioPlayer soundPlayer;
        string incomingMessage;
        string customPhotoFilePath;

        #region Properties
        private double intensity { get; set; }
        private string region { get; set; }
        private bool isTest { get; set; }
        private bool existsCustomAlarmSound { get; set; }
        private bool existsCustomPhoto { get; set; }

        private bool _continueBlinking;
        #endregion Properties


        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmDisplayPage"/> class.
        /// </summary>
        /// <param name="messageBody">Message body.</param>
        #region Constructors

        public AlarmDisplayPage()
		{
            InitializeComponent();

            existsCustomAlarmSound = false;
        }

        public AlarmDisplayPage(string messageBody)
        {
			InitializeComponent();

            var assembly = typeof(AlarmDisplayPage);

            // Get flag to see if there is a custom alarm sound
            existsCustomAlarmSound = Xamarin.Essentials.Preferences.Get("custom_recording_exists_key", false);

            // Get flag to see if there is a custom photo
            existsCustomPhoto = Xamarin.Essentials.Preferences.Get("customPhotoSet_key", false);
            if (existsCustomPhoto)
            {
                // Try to get the path of the custom photo if there is one, if it exists, set the picture to it
                if (Device.RuntimePlatform == "Android")
                {
                    // On Android the path comes from a stored preference and may be null. The
                    // File.Exists check later falls back to the built-in header when the file is
                    // gone.
                    customPhotoFilePath = Xamarin.Essentials.Preferences.Get("customPictureFilePath_key", null);
                }

                if (Device.RuntimePlatform == "iOS")
                {
                    customPhotoFilePath = DependencyService.Get<IPhotoService>().GetCustomPhotoFilePath();
                }

            }



            if (messageBody != null)
            {


                // The match is case sensitive, so "test" or "shakeout" in other casing is treated
                // as a live alert and parsed as region,intensity.
                if (messageBody.Contains("TEST") || messageBody.Contains("Shakeout"))
                {
                    isTest = true;
                }
                else
                {
                    isTest = false;
                }

                incomingMessage = messageBody;
            }
            
			// isTest defaults to false, so a null messageBody takes the live-alert branch.
			if (!isTest)
			{
                
				// Parse the message for intensity/region
                string[] stringSeparators = { "," };
                // Only reached when the body is not a drill. If messageBody was null,
                // incomingMessage is still null and this Split throws. A body with no comma gives
                // a single element, and its intensity is unknown.
                string[] parsedMessages = incomingMessage.Split(stringSeparators, StringSplitOptions.None);

                // Set region
                region = parsedMessages[0];

                // Convert intensity from string to double; the alert always writes a dot decimal.
                if (parsedMessages.Length > 1 && Double.TryParse(parsedMessages[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double magnitude))
                {
                    //  Able to convert to double
                    intensity = magnitude;
                }
                else
                {
                    // Unable to convert to double
                    intensity = 0.0;
                }

				// Reset picture

                if (customPhotoFilePath != null && File.Exists(customPhotoFilePath))
                {
                    // Set picture to match earthquake magnitude/intensity
                    alertHeader.Source  = ImageSource.FromFile(this.customPhotoFilePath);
                }
                else
                {
                    // Set picture to match earthquake magnitude/intensity
                    alertHeader.Source = ImageSource.FromResource(
                    "GalriRex.Assets.Images.live-event-header.png", assembly);
                }

				// Reset label
				labelAlertTitle.Text = "EARTHQUAKE DETECTED!";
			}
			else
			{
				// Must be a shakeout drill/test event
				
				// Reset label
				labelAlertTitle.Text = "TEST EVENT!";

				// Set intensity and location
				region = "TEST";
				// Zero doubles as the "no value" marker. setEventDetails shows "TEST" for zero in
				// a drill and "unknown" for zero otherwise, so a real reading of 0.0 also shows as
				// "unknown".
				intensity = 0.0;

				// Set picture to generic one
				alertHeader.Source = ImageSource.FromResource("GalriRex.Assets.Images.test-event-header.png", assembly);
			}

			// The parameterless constructor leaves incomingMessage null, so the labels keep their
			// XAML placeholder "Value".
			if (!string.IsNullOrEmpty(incomingMessage))
			{
                setEventDetails();
			}

			// Not awaited. The fade loop runs on the UI thread until the stop button clears
			// _continueBlinking. It checks the flag only once per 2.8 s cycle, which is 700 ms
			// times four steps.
			StartAnimation();


		}
        #endregion Constructors


        #region Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();

            stopAlarmButton.IsEnabled = true;

            // Surprised there is not a soundplayer service in xamarin essential, 
            // lets startup a new one.
            soundPlayer = CrossSimpleAudioPlayer.Current;


            // The player used here must match the one stopped in OnDisappearing. Both branches
            // read the same flag, which is set only in the constructor.
            if (existsCustomAlarmSound)
            {
                // There is a custom alarm sound, use it!
                string pathToCustomAlarm = Path.Combine(FileSystem.AppDataDirectory, "customalert.wav");

                // On iOS playback needs to be prepared first
                if (Device.RuntimePlatform == "iOS")
                {
                    // Must run before PlaySoundThroughSpeaker on iOS; Android skips it.
                    DependencyService.Get<IAudioService>().PreparePlayback();
                }
                DependencyService.Get<IAudioService>().PlaySoundThroughSpeaker(pathToCustomAlarm, false);
            }
            else
            {
                // use default embedded alarm
                soundPlayer.Load(GetStreamFromFile("alarm.mp3"));
                // This is a single play of the embedded sound; looping is not enabled here.
                soundPlayer.Play();
            }


        }

        protected override void OnDisappearing()
        {

            base.OnDisappearing();

            if (existsCustomAlarmSound)
            {
                DependencyService.Get<IAudioService>().StopPlayback();
            }
            else
            {
                // soundPlayer is assigned in OnAppearing, so this needs OnAppearing to have run
                // first.
                soundPlayer.Stop();
            }

            // After the page disappears the message is dropped. The labels set in the constructor
            // are not changed.
            incomingMessage = null;
        }


        private Stream GetStreamFromFile(string mediaFilename)
        {

            var assembly = typeof(App).GetTypeInfo().Assembly;

            // The resource name is the default namespace, folder path and file name joined by
            // dots. Moving or renaming alarm.mp3 makes this return null.
            var audioStream = assembly.GetManifestResourceStream("GalriRex.Assets.Sounds." + mediaFilename);


            return audioStream;
        }
        #endregion Methods


        #region Event Handlers

        /// <summary>
        /// The button is disabled so repeated taps cannot pop the modal twice. The sound stops in
        /// OnDisappearing when the page is popped.
        /// </summary>
        void stopAlarmButton_Clicked(object sender, EventArgs e)
        {

            // Stop blinking
            this._continueBlinking = false;


            // Disable button
            stopAlarmButton.IsEnabled = false;

            // Navigate back to main view
            Device.BeginInvokeOnMainThread(async () =>
            {
                // This assumes the page was pushed modally.
                await this.Navigation.PopModalAsync();
            });
        }


		async Task stopAlarmButtonClickAsync()
		{
			await Navigation.PushAsync(new QuakeDetectionPage());
		}


		private void setEventDetails()
		{
            // Exact comparison with 0.0 is intended, because TryParse failure and drills both
            // store exactly 0.0.
            if (this.intensity != 0.0)
            {
                // The ToString output follows the current culture, for example "4,5" on
                // comma-decimal locales.
                this.labelMagnitude.Text = $"{intensity.ToString()}";
            }
            else
            {
                // Intesity was 0, or can't convert to a double, check to see if this is a test...
                if (intensity == 0.0 && isTest == true)
                {
                    this.labelMagnitude.Text = $"TEST";
                }
                else
                {
                    this.labelMagnitude.Text = $"unknown";
                }
            }


            if (!string.IsNullOrEmpty(region))
            {
            
                // An empty region, such as from a body starting with a comma, falls through to
                // "unknown".
                labelLocation.Text = StringModifiers.SeparateDoubleWordRegion(region);
            }
            else
            {
                labelLocation.Text = "unknown";
            }

        }

		/// <summary>
		/// Blink method. 
		/// This method toggles the background of the AlarmTitleLabel between red and green every half second.
		/// </summary>
		private async void Blink()
		{
            
			// This loop has no exit condition, so once started it runs for the page's lifetime.
			while (true)
			{
				await Task.Delay(500);
				labelAlertTitle.BackgroundColor = (labelAlertTitle.BackgroundColor == Color.Red) ? Color.Green : Color.Red;
			}

		}


        private async void StartAnimation()
        {
            // Continue to blink caution tape until finished

            this._continueBlinking = true;

            while (_continueBlinking)
            {
                await Task.Delay(700);
                await labelAlertTitle.FadeTo(0, 700);
                await Task.Delay(700);
                await labelAlertTitle.FadeTo(1, 700);
            }
        }
        #endregion Event Handlers

    }
}
