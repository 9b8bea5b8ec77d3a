/*
 * Drives the sign-in screen. It checks that both credentials are filled in, calls the API and
 * decodes the returned JWT. It moves on to the quake detection page only after the token passes
 * every claim check. Before that move, the region, first and last name and a registered flag are
 * saved to Preferences, and on iOS the region is also saved to a group store. The screen also
 * shows and hides a password-reset email field and sends reset requests. Bound properties change
 * through BeginInvokeOnMainThread, and a DependencyService progress overlay surrounds each network
 * call.
 */
using Acr.UserDialogs;
using Plugin.Media.Abstractions;
using GalriRex.Interfaces;
using GalriRex.Models;
using GalriRex.Services;
using GalriRex.Utils;
using GalriRex.ViewModels.Base;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalriRex.ViewModels
{
    public class LoginViewModel : BaseVM
    {
        /// <summary>
        /// Last error or validation text shown to the user; it is private and is only passed to
        /// alerts.
        /// </summary>
        private string Message;
        private string _username;
        private string _password;

        private bool _isPasswordResetEmailVisible;
        private string _passwordResetEmail;

        /// <summary>
        /// Raw JWT from the last 200 response. It is set before the claims are checked, so it stays
        /// set even when a later check rejects the login.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// One API client per view model, used by both the login and password-reset calls.
        /// </summary>
        ApiServices _apiServices = new ApiServices();

        public LoginViewModel()
        {
            LoginCommand = new AsyncCommand(ExecuteLoginAsync);
            RegisterCommand = new AsyncCommand(ExecuteRegisterCommand);
            ResetPasswordCommand = new AsyncCommand(ExecuteResetPasswordCommand);
            SendResetRequestCommand = new AsyncCommand(ExecuteSendResetRequestCommand);
        }

        /// <summary>
        /// On success this hides the email field, clears it and tells the user to check their mail.
        /// On failure the catch shows the error and returns before those steps, so the field stays
        /// visible with its text; the finally still hides the overlay.
        /// </summary>
        private async Task ExecuteSendResetRequestCommand()
        {
            if (string.IsNullOrEmpty(PasswordResetEmail))
            {
                UserDialogs.Instance.Alert("Email cannot be empty!");
                return;
            }

            ForgotPasswordVM vm = new ForgotPasswordVM() { Email = PasswordResetEmail, IsMobileUser = true };
            ShowProgress(isDefault: true);
            try
            {
                await _apiServices.SendResendPasswordRequest(vm);
            }
            catch (Exception exc)
            {
                Message = exc.Message;
                UserDialogs.Instance.Alert(Message);
                return;
            }
            finally
            {
                HideProgress();
            }

            TogglePasswordFieldVisibility();

            MainThread.BeginInvokeOnMainThread(() =>
            {
                PasswordResetEmail = string.Empty;    
            });
            
            UserDialogs.Instance.Alert("Please check your email for a password reset link");
        }

        /// <summary>
        /// Only flips the reset field's visibility; the Task signature lets AsyncCommand wrap it.
        /// </summary>
        private async Task ExecuteResetPasswordCommand()
        {
            TogglePasswordFieldVisibility();
        }

        /// <summary>
        /// Inverts the flag instead of setting it. A tap on the reset button shows the field, and a
        /// successful request or a second tap hides it.
        /// </summary>
        private void TogglePasswordFieldVisibility()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                IsPasswordResetEmailVisible = !IsPasswordResetEmailVisible;
            });
        }

        async Task ExecuteRegisterCommand()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new RegisterPage());
        }

        /// <summary>
        /// Rejects empty input, then runs LoginAsync inside the progress overlay and returns its
        /// result. Example: Username "a" with an empty Password shows the alert and returns false
        /// without any network call.
        /// </summary>
        async Task<bool> ExecuteLoginAsync()
        {
            bool HasReceivedToken = false;

            if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Message = "Username and Password cannot be empty,";
                    UserDialogs.Instance.Alert(Message);
                });

                return HasReceivedToken;
            }

            ShowProgress(isDefault: false);

            HasReceivedToken = await LoginAsync();

            // LoginAsync catches every exception itself, so the overlay is hidden on every path.
            HideProgress();

            return HasReceivedToken;
        }

        /// <summary>
        /// Returns false, after an alert, for a non-200 status, an undecodable or claimless token,
        /// a missing role claim, a role that isn't allowed or a missing name claim. Navigation
        /// happens only after all of these checks pass.
        /// </summary>
        protected async Task<bool> LoginAsync()
        {
            bool HasReceivedToken = false;

            LoginOutcome response = new LoginOutcome();
            try
            {
                response = await _apiServices.LoginAsync(Username, Password);

                // With ?. a missing Response compares unequal to 200, so it also enters this
                // branch.
                if (response.Response?.StatusCode != 200)
                {
                    UserDialogs.Instance.Alert(response.Response.Message);
                    return false;
                }

                HasReceivedToken = true;

                AccessToken = response.Response.Token;

                // A token that fails to decode, or that has no claims at all, is rejected before
                // any claim lookup.
                var token = JWTTokenDecoder.DecodeToken(AccessToken);
                if (token == null || !token.Claims.Any())
                {
                    UserDialogs.Instance.Alert("Login failed");
                    return false;
                }

                // SingleOrDefault returns null when there is no role claim and throws when there
                // are two or more; a throw lands in the catch below.
                var roleClaims = token.Claims.Where(c => c.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role");
                var roleClaim = roleClaims.SingleOrDefault();
                if (roleClaim == null)
                {
                    UserDialogs.Instance.Alert("Login failed");
                    return false;
                }
                var roleClaimValue = roleClaim.Value;
                // Only these two exact role values may continue; any other value gets the
                // not-authorized alert.
                if (roleClaimValue != "MobileUser" && roleClaimValue != "LegacyMobileUser")
                {
                    UserDialogs.Instance.Alert("Your account is not authorized to use the mobile app.");
                    return false;
                }

                var nameClaims = token.Claims.Where(c => c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name");
                var nameClaim = nameClaims.SingleOrDefault();
                if (nameClaim == null)
                {
                    UserDialogs.Instance.Alert("Login failed");
                    return false;
                }
                var nameClaimValue = nameClaim.Value;
                // The name claim holds the first and last name joined by '|'. For example, "A|B"
                // gives firstName "A" and lastName "B".
                var names = nameClaimValue.Split('|');
                var firstName = names[0];
                var lastName = names[1];

                // Fallback used when the token has no country claim or its value is empty.
                var region = "Vancouver";
                var regionClaims = token.Claims.Where(c => c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/country");
                var regionClaim = regionClaims.SingleOrDefault();
                if (regionClaim != null && !string.IsNullOrEmpty(regionClaim.Value))
                {
                    region = regionClaim.Value;
                }

                // This also sets registration_key, which PermissionsVM reads to choose between the
                // login page and the quake page.
                SaveUserPreferences(region, firstName, lastName);

                // On iOS the region is also copied into the IGroupUserPrefs store under the
                // userRegion key.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    IGroupUserPrefs groupUserPrefsInterface = DependencyService.Get<IGroupUserPrefs>();
                    groupUserPrefsInterface.SetStringValueForKey("userRegion", region);
                }

                // Pushed through the current main page's navigation, not an injected INavigation.
                await Application.Current.MainPage.Navigation.PushAsync(new QuakeDetectionPage());
            }
            catch(Exception exc)
            {          
                Message = exc.Message;
                UserDialogs.Instance.Alert(Message);
            }
                
            return HasReceivedToken;
        }

        private void SaveUserPreferences(string region, string firstName, string lastName)
        {
            Preferences.Set("region_key", region);
            Preferences.Set("firstname_key", firstName);
            Preferences.Set("lastname_key", lastName);
            Preferences.Set("registration_key", true);
        }

        /// <summary>
        /// isDefault picks the overlay page: true gives the please-wait page (used by the reset
        /// request) and false the other page (used by login). Each call initialises the overlay
        /// again before showing it.
        /// </summary>
        private void ShowProgress(bool isDefault = false)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (isDefault)
                {
                    DependencyService.Get<ICustomActivityIndicatorPage>().InitActivityPage(new Views.CustomActivityIndicatorPagePleaseWait());
                    DependencyService.Get<ICustomActivityIndicatorPage>().ShowActivityPage();
                }
                else
                {
                    DependencyService.Get<ICustomActivityIndicatorPage>().InitActivityPage(new Views.CustomActivityIndicatorPage1());
                    DependencyService.Get<ICustomActivityIndicatorPage>().ShowActivityPage();
                }
            });
        }

        private void HideProgress()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<ICustomActivityIndicatorPage>().HideActivityPage();
            });
        }

        /// <summary>
        /// Empty hook for the page to call when it appears.
        /// </summary>
        public void ExecuteOnAppearing()
        {
        }

        public string Username {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        public string Password {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public bool IsPasswordResetEmailVisible
        {
            get => _isPasswordResetEmailVisible;
            set => SetProperty(ref _isPasswordResetEmailVisible, value);
        }

        public string PasswordResetEmail
        {
            get => _passwordResetEmail;
            set => SetProperty(ref _passwordResetEmail, value);
        }

        public AsyncCommand LoginCommand { get; }
        public AsyncCommand RegisterCommand { get; }
        public AsyncCommand ResetPasswordCommand { get; }
        public AsyncCommand SendResetRequestCommand { get; }
    }
}
