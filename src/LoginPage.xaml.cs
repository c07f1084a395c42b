/*
 * Runs the login screen: when it appears it requires connectivity, then reuses a stored token
 * whose expiry has not passed, and on sign-in it asks the shared RESTService for a token and
 * persists it. Both paths await Services.GetUserInfo before checking Services.AgreementUpToDate,
 * and that result picks the next screen: a modal AgreementPage or MainMenuPage in place of this
 * page. The "Token" and "TokenExpires" application properties are the state the two methods share.
 * The inputs stay disabled while sign-in waits on the service.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BelnoLin.Models;
using BelnoLin.HTTPClient;

namespace BelnoLin
{
    /// <summary>
    /// Login page
    /// </summary>
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Initialize component
        /// </summary>
        public LoginPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Check for token and AgreementUpToDate if no token is stored then bypass process.
        /// </summary>
        protected override async void OnAppearing()
        {
            IsBusy.IsRunning = true;

            // Empty defaults stand for no stored token, so the reuse branch below is skipped when
            // either key is missing.
            string Token = "";
            string TokenExpires = "";

            if (Services.DoIHaveInternet() == false)
            {
                await DisplayAlert("Error", "No internet connection available!", "OK");
                IsBusy.IsRunning = false;

                // The offline path returns early, so it must enable the inputs itself, as the end
                // of the method does.
                UserNm_Entry.IsEnabled = true;
                Password_Entry.IsEnabled = true;
                SignIn_Button.IsEnabled = true;
                base.OnAppearing();
                return;
            }
            
            //check for token stored
            if (Application.Current.Properties.ContainsKey("Token") && Application.Current.Properties.ContainsKey("TokenExpires"))
            {
                Token = Application.Current.Properties["Token"] as string;
                TokenExpires = Application.Current.Properties["TokenExpires"] as string;
            }

            //if token not null and not expired.
            if (Token != "" && TokenExpires != "" && DateTime.Parse(TokenExpires) > DateTime.Now)
            {
                // Reached only when both values are present and the parsed expiry is later than
                // local time; an expiry an hour ahead reuses the token, while one a minute past
                // falls through to the login form.
                await Services.GetUserInfo();

                //check if AgreementUpToDate
                if (Services.AgreementUpToDate() == false)
                {
                    IsBusy.IsRunning = false;
                    await Navigation.PushModalAsync(new AgreementPage());
                }
                else
                {
                    // Putting MainMenuPage under this page and then removing this page keeps back
                    // navigation from returning to the login screen.
                    Navigation.InsertPageBefore(new MainMenuPage(), this);
                    Navigation.RemovePage(this);
                    IsBusy.IsRunning = false;
                    await Navigation.PopAsync();
                }
            }

            // Also reached after both token branches, so the inputs are enabled even after
            // navigation.
            IsBusy.IsRunning = false;
            UserNm_Entry.IsEnabled = true;
            Password_Entry.IsEnabled = true;
            SignIn_Button.IsEnabled = true;
            base.OnAppearing();
        }

        /// <summary>
        /// SignIn button clicked. Authorize user through services. Save token once authorized.
        /// </summary>
        private async void SignIn_Clicked(object sender, EventArgs e)
        {
            // Checked before the inputs are disabled, so they stay usable after this early return.
            if (Services.DoIHaveInternet() == false)
            {
                await DisplayAlert("Error", "No internet connection available!", "OK");
                return;
            }

            // Disabling the inputs blocks a second sign-in while the request is pending.
            UserNm_Entry.IsEnabled = false;
            Password_Entry.IsEnabled = false;
            SignIn_Button.IsEnabled = false;

            IsBusy.IsRunning = true;

            Token t = await App.RESTService.PostAuthorize<Token>(UserNm_Entry.Text, Password_Entry.Text);
            // A null result ends quietly with the form re-enabled, while a token lacking
            // access_token shows the failure alert below.
            if (t == null)
            {
                IsBusy.IsRunning = false;
                UserNm_Entry.IsEnabled = true;
                Password_Entry.IsEnabled = true;
                SignIn_Button.IsEnabled = true;
                return;
            }

            if (t.access_token != null)
            {
                //save token
                Application.Current.Properties["Token"] = t.access_token;
                // OnAppearing reads this value back on its next run and passes it to
                // DateTime.Parse, so it must be a parseable date string.
                Application.Current.Properties["TokenExpires"] = t.expires;
                // Persisting the properties lets a later launch reuse the token without signing in
                // again.
                await Application.Current.SavePropertiesAsync();
                
                await Services.GetUserInfo();
                //check if AgreementUpToDate
                if (Services.AgreementUpToDate() == false)
                {
                    IsBusy.IsRunning = false;
                    await Navigation.PushModalAsync(new AgreementPage());
                    return;
                }
                else
                {
                    Navigation.InsertPageBefore(new MainMenuPage(), this);
                    Navigation.RemovePage(this);
                    IsBusy.IsRunning = false;
                    await Navigation.PopAsync();
                    return;
                }
            }
            else
            {
                IsBusy.IsRunning = false;
                await DisplayAlert("Login Failed", "Please try again.", "OK");

                UserNm_Entry.IsEnabled = true;
                Password_Entry.IsEnabled = true;
                SignIn_Button.IsEnabled = true;
            }
        }
    }
}
