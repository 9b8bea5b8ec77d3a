/*
 * Runs the location-always permission step that comes before the app proper. When a page appears,
 * it first jumps straight to the quake page if a notification body was passed. Otherwise it checks
 * the permission once per instance, through a platform service on iOS and Essentials elsewhere. It
 * records the result under permission_always_status_key and relabels the two buttons. If
 * permission is granted and the page was not opened from settings, it replaces the main page with
 * login or quake detection, depending on registration_key. The grant button checks or requests
 * again, and Next leaves whether or not permission was given.
 */
using GalriRex.Interfaces;
using GalriRex.ViewModels.Base;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalriRex.ViewModels
{
    public class PermissionsVM : BaseVM
    {
        Page _currentPage;
        INavigation _navigation;
        /// <summary>
        /// Set to true in the constructor and overwritten by every permission check.
        /// ExecuteOnAppearing reads it to decide whether to navigate away on its own.
        /// </summary>
        private bool _arePermissionsGranted;
        /// <summary>
        /// Limits the appearing-time check to the first appearance of this instance; later
        /// appearances skip it.
        /// </summary>
        private bool _alreadyCheckedPermissions;
        private string _notificationBody;
        private bool _isLaunchedFromSettings;

        private string _btnLocationPermissionText;
        private bool _isBtnLocationPermissionEnabled;
        private string _btnNextText;
        public PermissionsVM(Page currentPage, INavigation navigation, string notificationBody, bool isLaunchedFromSettings)
        {
            _currentPage = currentPage;
            _navigation = navigation; 
            _isLaunchedFromSettings = isLaunchedFromSettings;
            // Only a non-empty body is stored, so later IsNullOrEmpty checks see null for both
            // null and empty input.
            if (!string.IsNullOrEmpty(notificationBody)) _notificationBody = notificationBody;

            // The initial state counts permission as granted until a check says otherwise.
            _arePermissionsGranted = true;
            BtnLocationPermissionText = "Grant location permission";
            BtnNextText = "No thanks";

            BtnGrantLocationPermission = new AsyncCommand(ExecuteAskForLocationPermission);
            NextCommand = new AsyncCommand(ExecuteNextCommand);
        }

        /// <summary>
        /// Next never checks permission again. After a settings launch it pops back to the caller.
        /// Otherwise an unregistered user gets the login page pushed onto the current stack, and a
        /// registered user gets a new navigation root: the quake page with any stored notification
        /// body.
        /// </summary>
        private async Task ExecuteNextCommand()
        {
            try
            {
                if (_isLaunchedFromSettings)
                {
                    await _navigation.PopAsync();
                    return;
                }
                var isUserRegistered = Preferences.Get("registration_key", false);                
                if (!isUserRegistered)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new LoginPage());
                }
                else
                {
                    Application.Current.MainPage = new NavigationPage(new QuakeDetectionPage(_notificationBody));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The button is disabled first so repeated taps have no effect while this runs. Each
        /// branch enables it again only when permission is still missing.
        /// </summary>
        private async Task ExecuteAskForLocationPermission()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    IsBtnLocationPermissionEnabled = false;
                });

                // iOS does not request here; it reads a status from ICustomPermissions. A status
                // of 0 takes the granted path. Any other value relabels the button and opens the
                // app's settings page.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    ICustomPermissions customPermissionsInterface = DependencyService.Get<ICustomPermissions>();
                    var locationAlwaysStatus = customPermissionsInterface.CheckLocationStatus();
                    if (locationAlwaysStatus == 0)
                    {
                        Preferences.Set("permission_always_status_key", true);
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            _arePermissionsGranted = true;
                            BtnNextText = "Ok";
                            BtnLocationPermissionText = "Location permission always granted";
                            IsBtnLocationPermissionEnabled = false;
                        });
                        return;
                    }
                    Preferences.Set("permission_always_status_key", false);
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        _arePermissionsGranted = false;
                        BtnNextText = "No thanks";
                        BtnLocationPermissionText = "Allow location always permission";
                        IsBtnLocationPermissionEnabled = true;
                    });
                    ISettingsHelper settingsHelperInterface = DependencyService.Get<ISettingsHelper>();
                    settingsHelperInterface.OpenAppSettings();
                }
                else
                {
                    // Elsewhere the Essentials request may show the system prompt. Only Granted
                    // counts, so every other status leaves the button enabled for another try.
                    var locationAlwaysStatus = await Permissions.RequestAsync<Permissions.LocationAlways>();
                    if (locationAlwaysStatus == PermissionStatus.Granted)
                    {
                        Preferences.Set("permission_always_status_key", true);
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            _arePermissionsGranted = true;
                            BtnNextText = "Ok";
                            BtnLocationPermissionText = "Location permission always granted";
                            IsBtnLocationPermissionEnabled = false;
                        });
                        return;
                    }
                    Preferences.Set("permission_always_status_key", false);
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        _arePermissionsGranted = false;
                        BtnNextText = "No thanks";
                        BtnLocationPermissionText = "Allow location always permission";
                        IsBtnLocationPermissionEnabled = true;
                    });
                }                           
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The notification shortcut runs before any permission check. Example: permission granted,
        /// no settings launch and registration_key false replaces MainPage with a NavigationPage
        /// rooted at LoginPage.
        /// </summary>
        public async Task ExecuteOnAppearing()
        {
            try
            {
                if (!string.IsNullOrEmpty(_notificationBody))
                {
                    Application.Current.MainPage = new NavigationPage(new QuakeDetectionPage(_notificationBody));
                    return;

                }

                var isUserRegistered = Preferences.Get("registration_key", false);
                if (!_alreadyCheckedPermissions)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        ICustomPermissions customPermissionsInterface = DependencyService.Get<ICustomPermissions>();
                        var locationAlwaysStatus = customPermissionsInterface.CheckLocationStatus();
                        if (locationAlwaysStatus != 0)
                        {
                            Preferences.Set("permission_always_status_key", false);
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                _arePermissionsGranted = false;
                                BtnNextText = "No thanks";
                                BtnLocationPermissionText = "Allow location always permission";
                                IsBtnLocationPermissionEnabled = true;
                            });
                        }
                        else
                        {
                            Preferences.Set("permission_always_status_key", true);
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                _arePermissionsGranted = true;
                                BtnNextText = "Ok";
                                BtnLocationPermissionText = "Location always permission granted";
                                IsBtnLocationPermissionEnabled = false;
                            });
                        }
                        _alreadyCheckedPermissions = true;
                    }
                    else
                    {
                        // Outside iOS this only reads the status. The request prompt appears only
                        // when the user taps the grant button.
                        await CheckAndAskForPermissions();
                        _alreadyCheckedPermissions = true;
                    }
                }

                // When permission is missing the page stays up so the user can grant it or choose
                // Next. A settings launch never navigates away automatically.
                if (!_arePermissionsGranted || _isLaunchedFromSettings) 
                    return;

                if (!isUserRegistered)
                {
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                }
                else
                {
                    Application.Current.MainPage = new NavigationPage(new QuakeDetectionPage());
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reads the LocationAlways status without prompting. It then sets the same preference
        /// flag, button labels and enabled state as the iOS branch of ExecuteOnAppearing.
        /// </summary>
        private async Task CheckAndAskForPermissions()
        {
            try
            {
                var locationAlwaysStatus = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
                if (locationAlwaysStatus != PermissionStatus.Granted)
                {
                    Preferences.Set("permission_always_status_key", false);
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        _arePermissionsGranted = false;
                        BtnNextText = "No thanks";
                        BtnLocationPermissionText = "Allow location always permission";
                        IsBtnLocationPermissionEnabled = true;
                    });
                    return;
                }
                Preferences.Set("permission_always_status_key", true);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _arePermissionsGranted = true;
                    BtnNextText = "Ok";
                    BtnLocationPermissionText = "Location always permission granted";
                    IsBtnLocationPermissionEnabled = false;
                });
                return;
            }
            catch (Exception)
            {

            }
        }

        private void ShowProgress()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<ICustomActivityIndicatorPage>().InitActivityPage(new Views.CustomActivityIndicatorPage1());
                DependencyService.Get<ICustomActivityIndicatorPage>().ShowActivityPage();
            });
        }

        private void HideProgress()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<ICustomActivityIndicatorPage>().HideActivityPage();
            });
        }

        

        public string BtnLocationPermissionText
        {
            get => _btnLocationPermissionText;
            set => SetProperty(ref _btnLocationPermissionText, value);
        }

        public bool IsBtnLocationPermissionEnabled
        {
            get => _isBtnLocationPermissionEnabled;
            set => SetProperty(ref _isBtnLocationPermissionEnabled, value);
        }

        public string BtnNextText
        {
            get => _btnNextText;
            set => SetProperty(ref _btnNextText, value);
        }

        public AsyncCommand BtnGrantLocationPermission { get; }
        public AsyncCommand NextCommand { get; }
    }
}
