/*
 * Lets the user create or edit the User set as the page's BindingContext and sends it to the REST
 * service as JSON. Both the toolbar item and the button call Save. Save disables the form, checks
 * the name and password lengths, then registers or updates the user. It re-enables the form
 * afterwards and closes the page only when the call returns a result.
 */
using BelnoLin.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelnoLin.Views.Users
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewUserPage : ContentPage
    {
        public NewUserPage()
        {
            InitializeComponent();

            // This is the only toolbar item, so EnablePage can reach it as index 0.
            ToolbarItems.Add(new ToolbarItem("Save", "", () => { Save(); }));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Stops the busy indicator whenever the page reappears.
            IsBusy.IsRunning = false;
        }

        private void Save_Clicked(object sender, EventArgs e)
        {
            Save();
        }

        private async void Save()
        {
            EnablePage(false);

            User user = BindingContext as User;

            // Each failed check re-enables the page before returning, because the form was
            // disabled first; a four-character name such as "abcd" is rejected.
            if (string.IsNullOrEmpty(UserName_Entry.Text) || UserName_Entry.Text.Count() < 5)
            {
                await DisplayAlert("Error in user name!", "The user name must contain 5 characters or more.", "OK");
                EnablePage(true);
                return;
            }

            // An empty password passes, so only a non-empty one under six characters, such as
            // "abc", is rejected.
            if (!string.IsNullOrEmpty(Password_Entry.Text) && Password_Entry.Text.Count() < 6)
            {
                await DisplayAlert("Error in password!", "The password must contain 6 characters or more.", "OK");
                EnablePage(true);
                return;
            }

            User result;
            // A user without an Id is new and is registered; otherwise the update is addressed by
            // Id in the query string.
            if (string.IsNullOrEmpty(user.Id))
                result = await App.RESTService.Post<User>("api/Account/Register", JsonConvert.SerializeObject(user));
            else
                result = await App.RESTService.Put<User>("api/Account/UpdateUser?id=" + user.Id, JsonConvert.SerializeObject(user));

            EnablePage(true);
            // A null result keeps the user on the page so the save can be retried.
            if (result == null)
                return;
            await Navigation.PopAsync();
        }

        void EnablePage(bool value)
        {
            UserName_Entry.IsEnabled = value;
            Email_Entry.IsEnabled = value;
            Password_Entry.IsEnabled = value;

            Name_Entry.IsEnabled = value;
            LastName_Entry.IsEnabled = value;
            Phone_Entry.IsEnabled = value;
            License_Entry.IsEnabled = value;

            Notes_Entry.IsEnabled = value;

            Admin_Switch.IsEnabled = value;

            Save_Button.IsEnabled = value;
            ToolbarItems[0].IsEnabled = value;
            Enabled_Switch.IsEnabled = value;

            // The busy indicator runs exactly while the controls are disabled.
            if (value)
                IsBusy.IsRunning = false;
            else
                IsBusy.IsRunning = true;
        }
    }
}
