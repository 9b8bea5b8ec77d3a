/*
 * Drives the sign-in, password reset, registration and region settings screens through TestPhone
 * against the in-process backend, asserting on the screen text each command returns and on values
 * saved in Preferences. Each test builds its own phone and so gets a new data folder, while the
 * backend's accounts and reset requests and Preferences are shared statics that tests add to.
 * OnLoginPage and SignIn supply the common start and sign-in steps. Tests that swap
 * App.MobileService or set TestBackend.LoginAnswer rely on the assembly-wide setting that runs
 * tests one at a time, and restore those values afterwards.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Backend;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xunit;

namespace GalriRex.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Grants the three location permissions before launch so start-up skips the permissions
        /// page; the assertion fails the test early if launch lands anywhere else.
        /// </summary>
        static TestPhone OnLoginPage()
        {
            var phone = new TestPhone();
            phone.Grant(TestPhone.Location);
            Assert.Contains("==== LoginPage", phone.Launch());
            return phone;
        }

        static string SignIn(TestPhone phone, string email, string password)
        {
            // Each field is found by its hint text, and that line's screen number becomes the type
            // target; the tap returns the screen after the attempt, including any alert.
            phone.Do("type", "hint: Enter your email address", email);
            phone.Do("type", "hint: Enter your password", password);
            return phone.Do("tap", "Button \"Sign in\"");
        }

        [Fact]
        public void SignInSavesTheUserAndShowsTheDetectionPage()
        {
            // Seeds the shared backend account list before signing in; the account's role is what
            // lets it into the mobile app.
            TestBackend.Data.Accounts.Add(new Account("mia@example.com", "Quake1!", "Mia", "Lopez", "NewYork", "MobileUser"));
            string dataDir;
            using (var phone = OnLoginPage())
            {
                dataDir = phone.DataDir;
                // Each refusal opens an alert, which is dismissed with ok before the next attempt.
                Assert.Contains("Username and Password cannot be empty,", phone.Do("tap", "Button \"Sign in\""));
                phone.Do("ok");
                Assert.Contains("The email or password is incorrect.", SignIn(phone, "mia@example.com", "wrong"));
                phone.Do("ok");
                // This refusal comes from the account's role rather than its password, so it gets
                // its own message.
                Assert.Contains("Your account is not authorized to use the mobile app.", SignIn(phone, "dispatch@example.com", "Dispatch1!"));
                phone.Do("ok");

                var screen = SignIn(phone, "mia@example.com", "Quake1!");
                // The busy dialog shows up in the returned screen, yet the final screen holds no
                // open dialog, so it was closed before the page changed.
                Assert.Contains(">> dialog shown: ActivityIndicator (running) Label \"Signing in...\"", screen);
                Assert.Contains("==== QuakeDetectionPage", screen);
                Assert.DoesNotContain("---- dialog", screen);
                // The region is saved in its stored form without a space, as the backend account
                // holds it.
                Assert.Equal("NewYork", Preferences.Get("region_key", null));
                Assert.Equal("Mia", Preferences.Get("firstname_key", null));
                Assert.Equal("Lopez", Preferences.Get("lastname_key", null));
                Assert.True(Preferences.Get("registration_key", false));
            }
            // A second phone on the same data folder acts as a restart: the saved registration and
            // the permissions file written by the first Grant send it straight to the detection
            // page.
            using var again = new TestPhone(dataDir: dataDir);
            Assert.Contains("==== QuakeDetectionPage", again.Launch());
        }

        /// <summary>
        /// Builds an unsigned token that carries only the given claims, so each case controls
        /// exactly what the app finds in it.
        /// </summary>
        static string Token(params Claim[] claims) => new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: claims));

        [Theory]
        [InlineData(null, "Login failed")]
        [InlineData("noRole", "Login failed")]
        [InlineData("nameWithoutBar", "Index was outside the bounds of the array.")]
        public void TokensWithoutWhatLoginNeedsAreRefused(string token, string message)
        {
            using var phone = OnLoginPage();
            var name = new Claim(ClaimTypes.Name, "Mia|Lopez");
            var role = new Claim(ClaimTypes.Role, "MobileUser");
            // Maps the case name to a token: null stays null, noRole carries only the name, and
            // nameWithoutBar has a role but a name with no bar, for which the expected text is the
            // runtime's index-out-of-range message.
            token = token == "noRole" ? Token(name) : token == "nameWithoutBar" ? Token(role, new Claim(ClaimTypes.Name, "Mia")) : null;
            // Must be set after OnLoginPage, because the TestPhone constructor resets LoginAnswer
            // to null; the backend then answers every login with this status-200 body, whatever
            // the credentials.
            TestBackend.LoginAnswer = JsonConvert.SerializeObject(new { statusCode = 200, message = "", token });

            var screen = SignIn(phone, "mia@example.com", "Quake1!");
            Assert.Contains(message, screen);
            Assert.Contains("==== LoginPage", screen);
            // Reading false with a default of false shows that the key was never set to true, so
            // no sign-in was recorded.
            Assert.False(Preferences.Get("registration_key", false));
        }

        [Fact]
        public void UnreachableServerShowsItsMessageAndThePageStaysUsable()
        {
            var backend = App.MobileService;
            // Points the app at a loopback address that refuses connections, as the expected alert
            // shows; the finally block restores the shared client so later tests reach the
            // backend.
            App.MobileService = new MobileServiceClient("http://127.0.0.1:9");
            try
            {
                using var phone = OnLoginPage();
                var screen = SignIn(phone, "mia@example.com", "Quake1!");
                Assert.Contains("---- alert\n  Connection refused", screen);
                // No busy dialog may remain after the failure; the empty sign-in that follows
                // proves the page still responds.
                Assert.DoesNotContain("---- dialog", screen);
                phone.Do("ok");
                Assert.Contains("Username and Password cannot be empty,", SignIn(phone, "", ""));
                phone.Do("ok");

                phone.Do("tap", "Forgot password?");
                // nth 1 picks the second line with this hint, the reset field, because the sign-in
                // email entry above it has the same hint.
                phone.Do("type", "hint: Enter your email address", "leo@example.com", nth: 1);
                screen = phone.Do("tap", "Button \"Send\"");
                Assert.Contains("---- alert\n  Connection refused", screen);
                Assert.DoesNotContain("---- dialog", screen);
                // After a failed send the button stays, unlike the successful case, where it is
                // hidden.
                Assert.Contains("Button \"Send\"", screen);
            }
            finally
            {
                App.MobileService = backend;
            }
        }

        [Fact]
        public void ForgotPasswordSendsTheRequestAndHidesTheField()
        {
            TestBackend.Data.Accounts.Add(new Account("leo@example.com", "Quake1!", "Leo", "Kim", "Seattle", "MobileUser"));
            using var phone = OnLoginPage();
            var screen = phone.Do("tap", "Forgot password?");
            Assert.Contains("Button \"Send\"", screen);
            Assert.Contains("Email cannot be empty!", phone.Do("tap", "Button \"Send\""));
            phone.Do("ok");

            phone.Do("type", "hint: Enter your email address", "leo@example.com", nth: 1);
            screen = phone.Do("tap", "Button \"Send\"");
            Assert.Contains("Label \"Please wait...\"", screen);
            Assert.Contains("Please check your email for a password reset link", screen);
            Assert.DoesNotContain("Button \"Send\"", screen);
            // The backend records each reset request by email, which confirms that the request
            // reached the server and did not only change the page.
            Assert.Contains("leo@example.com", TestBackend.Data.ResetRequests);
            phone.Do("ok");
            // Splitting on the link text keeps only the screen after it, so the check finds the
            // reset entry, now emptied, and not the sign-in field with the same hint.
            Assert.Contains("Entry \"\" (hint: Enter your email address)", phone.Do("tap", "Forgot password?").Split("Forgot password?")[1]);
        }

        [Fact]
        public void RegisterChecksTheFieldsAndMakesAnAccountThatCanSignIn()
        {
            using var phone = OnLoginPage();
            var screen = phone.Do("tap", "Button \"Register\"");
            Assert.Contains("Label \"Getting regions...\"", screen);
            // The picker lists display names with spaces, indexed from 0, and the pick commands
            // below use these indexes.
            Assert.Contains("[0:Los Angeles, 1:New York, 2:San Francisco, 3:Seattle, 4:Vancouver]", screen);

            screen = phone.Do("tap", "Button \"Register\"");
            // Tapping with every field empty reports all five errors at once.
            foreach (var error in new[] { "First name cannot be empty!", "Last name cannot be empty!", "Email cannot be empty!", "Password cannot be empty!", "Please select a region!" })
                Assert.Contains(error, screen);

            phone.Do("type", "hint: First name", "Ana");
            phone.Do("type", "hint: Last name", "Diaz");
            // This email already has an account, as the refused dispatch sign-in shows, so once
            // the local checks pass the registration is refused.
            phone.Do("type", "hint: Email address", "dispatch@example.com");
            phone.Do("type", "hint: Password", "pw1");
            phone.Do("type", "hint: Confirm password", "pw2");
            // Index 1 picks New York, which is saved below as NewYork.
            phone.Do("pick", "Picker", "1");
            screen = phone.Do("tap", "Button \"Register\"");
            Assert.Contains("Passwords do not match!", screen);
            // Validation runs again on each tap, so the errors for fields now filled are gone and
            // only the mismatch remains.
            Assert.DoesNotContain("First name cannot be empty!", screen);

            phone.Do("type", "hint: Confirm password", "pw1");
            screen = phone.Do("tap", "Button \"Register\"");
            Assert.Contains("An account with this email already exists.", screen);
            Assert.Contains("==== RegisterPage", screen);
            phone.Do("ok");

            phone.Do("type", "hint: Email address", "ana@example.com");
            screen = phone.Do("tap", "Button \"Register\"");
            Assert.Contains("Label \"Registering...\"", screen);
            Assert.Contains("==== LoginPage", screen);
            phone.Do("ok");
            // Single also asserts that the registration made exactly one account with this email.
            var account = TestBackend.Data.Accounts.Single(a => a.Email == "ana@example.com");
            // The space is removed from the picked name, and the new account gets the mobile role
            // that the sign-in below needs.
            Assert.Equal(("NewYork", "MobileUser"), (account.Region, account.Role));

            Assert.Contains("==== QuakeDetectionPage", SignIn(phone, "ana@example.com", "pw1"));
            Assert.Equal("NewYork", Preferences.Get("region_key", null));
        }

        [Fact]
        public void RegisterCancelReturnsToSignIn()
        {
            using var phone = OnLoginPage();
            phone.Do("tap", "Button \"Register\"");
            Assert.Contains("==== LoginPage", phone.Do("tap", "Button \"Cancel\""));
        }

        [Fact]
        public void RegionSettingsSavesThePickedRegionWithoutSpaces()
        {
            // SignedIn stores NewYork as the region, which the label below shows with its space.
            using var phone = TestPhone.SignedIn("NewYork");
            phone.Do("tap", "Image settings.png");
            var backend = App.MobileService;
            // Region loading fails while the client points at a refused address, which leaves the
            // picker empty with nothing selected.
            App.MobileService = new MobileServiceClient("http://127.0.0.1:9");
            try
            {
                Assert.Contains("Picker \"Select a region or node\" selected: none []", phone.Do("tab 3"));
            }
            finally
            {
                App.MobileService = backend;
            }
            // Leaving the tab and coming back loads the regions again, now from the restored
            // backend.
            phone.Do("tab 1");
            var screen = phone.Do("tab 3");
            Assert.Contains("[0:Los Angeles, 1:New York, 2:San Francisco, 3:Seattle, 4:Vancouver]", screen);
            Assert.Contains("Label \"Current region: New York\"", screen);
            // Save stays disabled until a region is picked.
            Assert.Contains("Button \"Save Region\" (disabled)", screen);

            phone.Do("pick", "Picker", "2");
            // Index 2 is San Francisco; after saving, the label updates, the button shows Saved!
            // and the stored value drops the space.
            screen = phone.Do("tap", "Button \"Save Region\"");
            Assert.Contains("Label \"Current region: San Francisco\"", screen);
            Assert.Contains("Button \"Saved!\" (disabled)", screen);
            Assert.Equal("SanFrancisco", Preferences.Get("region_key", null));
        }
    }
}
