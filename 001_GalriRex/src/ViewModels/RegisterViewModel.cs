/*
 * Loads region names from the backend table for the picker, checks the form when the register
 * command runs and posts a RegisterRequest through ApiServices. The view calls GetData first, and
 * the selected index then points into Regions. Every run of the command sets every error property,
 * with an empty string meaning no error, and any error stops it before the request. A platform
 * overlay page shows while the request runs. Success alerts and pops the page; failure alerts and
 * stays on it.
 */
using Acr.UserDialogs;
using GalriRex.Interfaces;
using GalriRex.Models;
using Region = GalriRex.Models.Region;
using GalriRex.Services;
using GalriRex.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalriRex.ViewModels
{
    /// <summary>
    /// Drives the register page: loads the regions, checks the fields and sends the new account.
    /// </summary>
    public class RegisterViewModel : BaseVM
    {
        private string _firstName;
        private string _lastName;
        private string _email;
        private string _password;
        private string _confirmPassword;
        private string _firstNameError;
        private string _lastNameError;
        private string _emailError;
        private string _passwordError;
        private string _regionError;
        /// <summary>
        /// -1 means no region is picked, which validation reports as RegionError.
        /// </summary>
        private int _regionsSelectedIndex = -1;

        ApiServices _apiServices = new ApiServices();

        public RegisterViewModel()
        {
            RegisterUserCommand = new AsyncCommand(ExecuteRegisterUserCommand);
            CancelCommand = new AsyncCommand(ExecuteCancelCommand);
        }

        /// <summary>
        /// A failed table read is only logged and leaves Regions empty. Names are sorted with the
        /// default string comparer, so indices follow the sorted order.
        /// </summary>
        public async Task GetData()
        {
            List<Region> regionList = new List<Region>();
            try
            {
                regionList = await App.MobileService.GetTable<Region>().ToListAsync();
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
            }

            List<string> regionNamesList = new List<string>();
            foreach (Region region in regionList)
            {
                regionNamesList.Add(region.RegionName);
            }
            regionNamesList.Sort();
            Regions = new ObservableCollection<string>(regionNamesList);
        }

        private async Task ExecuteRegisterUserCommand()
        {
            // Each field is checked on every run, so all errors show at once and fixed ones clear.
            FirstNameError = string.IsNullOrEmpty(FirstName) ? "First name cannot be empty!" : string.Empty;
            LastNameError = string.IsNullOrEmpty(LastName) ? "Last name cannot be empty!" : string.Empty;
            EmailError = string.IsNullOrEmpty(Email) ? "Email cannot be empty!" : string.Empty;
            // A mismatch is checked only when Password is non-empty, so an empty confirmation then
            // counts as a mismatch.
            if (string.IsNullOrEmpty(Password))
                PasswordError = "Password cannot be empty!";
            else
                PasswordError = Password != ConfirmPassword ? "Passwords do not match!" : string.Empty;
            RegionError = RegionsSelectedIndex < 0 ? "Please select a region!" : string.Empty;

            // Any message stops the command here, before anything is sent or shown.
            if (FirstNameError != string.Empty || LastNameError != string.Empty || EmailError != string.Empty
                || PasswordError != string.Empty || RegionError != string.Empty)
            {
                return;
            }

            // A picked "New York" is sent as "NewYork"; StringModifiers.SeparateDoubleWordRegion
            // turns it back.
            var request = new RegisterRequest
            {
                FirstName = FirstName,
                LastName = LastName,
                Email = Email,
                Password = Password,
                // Saved without spaces, the same compact form RegionSettingsViewModel stores.
                Region = Regions[RegionsSelectedIndex].Replace(" ", string.Empty),
                IsMobileUser = true
            };

            // The overlay is queued on the main thread, so it may appear after the request has
            // started.
            ShowProgress();
            ApiResponse response = null;
            try
            {
                response = await _apiServices.RegisterUserAsync(request);
            }
            catch (Exception exc)
            {
                // A request that throws, such as one with no network, hides the overlay, shows the
                // exception text and leaves the user on the page.
                HideProgress();
                UserDialogs.Instance.Alert(exc.Message);
                return;
            }
            HideProgress();

            // A null response, which comes from an empty body, also fails this check and shows the
            // fallback text.
            if (response?.StatusCode != 200)
            {
                UserDialogs.Instance.Alert(response?.Message ?? "Registration failed");
                return;
            }

            UserDialogs.Instance.Alert("Your account has been created. Please sign in.");
            // Pops back to the page below the register page.
            await Application.Current.MainPage.Navigation.PopAsync();
        }

        private async Task ExecuteCancelCommand()
        {
            // Leaves without validating or sending anything.
            await Application.Current.MainPage.Navigation.PopAsync();
        }

        private void ShowProgress()
        {
            // Runs both calls on the main thread in order. The Android implementation builds its
            // dialog in InitActivityPage, so ShowActivityPage must follow it. Each call builds a
            // new page and a new dialog.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<ICustomActivityIndicatorPage>().InitActivityPage(new Views.CustomActivityIndicatorPage2());
                DependencyService.Get<ICustomActivityIndicatorPage>().ShowActivityPage();
            });
        }

        private void HideProgress()
        {
            // Queued after the work of ShowProgress, so it hides the dialog that call built.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<ICustomActivityIndicatorPage>().HideActivityPage();
            });
        }

        /// <summary>
        /// Holds the names with their spaces; RegionsSelectedIndex indexes into this list.
        /// </summary>
        public ObservableCollection<string> Regions { get; set; }

        public int RegionsSelectedIndex
        {
            get => _regionsSelectedIndex;
            set => SetProperty(ref _regionsSelectedIndex, value);
        }

        public string FirstName { get => _firstName; set => SetProperty(ref _firstName, value); }
        public string LastName { get => _lastName; set => SetProperty(ref _lastName, value); }
        public string Email { get => _email; set => SetProperty(ref _email, value); }
        public string Password { get => _password; set => SetProperty(ref _password, value); }
        public string ConfirmPassword { get => _confirmPassword; set => SetProperty(ref _confirmPassword, value); }
        /// <summary>
        /// Error texts for the view; an empty string means the field passed.
        /// </summary>
        public string FirstNameError { get => _firstNameError; set => SetProperty(ref _firstNameError, value); }
        public string LastNameError { get => _lastNameError; set => SetProperty(ref _lastNameError, value); }
        public string EmailError { get => _emailError; set => SetProperty(ref _emailError, value); }
        public string PasswordError { get => _passwordError; set => SetProperty(ref _passwordError, value); }
        public string RegionError { get => _regionError; set => SetProperty(ref _regionError, value); }

        public AsyncCommand RegisterUserCommand { get; }
        public AsyncCommand CancelCommand { get; }
    }
}
