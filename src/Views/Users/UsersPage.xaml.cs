/*
 * Shows the list of users fetched from the api/Account/AllUsers endpoint, lets the user search it,
 * and opens a user for editing. Every load goes through App.RESTService and replaces the page's
 * BindingContext with a List<User>, which the XAML binds to. The IsBusy element's IsRunning flag
 * is switched on around each load. The search button filters a freshly fetched list, and clearing
 * the search text restores the full list. Selecting an item, or pressing the toolbar button,
 * pushes NewUserPage with a User as its context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelnoLin.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelnoLin.Views.Users
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersPage : ContentPage
    {
        public UsersPage()
        {
            InitializeComponent();

            ToolbarItems.Add
            (
                new ToolbarItem
                (
                    "Add new user",
                    "",
                    async () =>
                    {
                        // The new page gets a fresh User, so it starts empty, unlike selection,
                        // which passes an existing user.
                        var newUserPage = new NewUserPage();
                        newUserPage.BindingContext = new User();
                        await Navigation.PushAsync(newUserPage);
                    },
                    ToolbarItemOrder.Default,
                    0
                )
            );
        }

        private async void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
            IsBusy.IsRunning = true;

            // The full list is fetched again on every search instead of filtering what is shown. A
            // null result returns early and leaves the current list in place.
            var users = await App.RESTService.Get<List<User>>($"api/Account/AllUsers");

            if (users == null)
            {
                IsBusy.IsRunning = false;
                return;
            }

            if (!string.IsNullOrEmpty(SearchBar_Entry.Text))
            {
                List<User> FilteredList = new List<User>();

                // Because && binds tighter than ||, each null check guards only its own field.
                // Matching is a case-insensitive substring test, so "ann" matches a Name of
                // "Joanne".
                foreach (var item in users.Where(t =>

                            t.UserName != null && t.UserName.ToUpper().Contains(SearchBar_Entry.Text.ToUpper()) ||
                            t.Email != null && t.Email.ToUpper().Contains(SearchBar_Entry.Text.ToUpper()) ||
                            t.Phone != null && t.Phone.ToUpper().Contains(SearchBar_Entry.Text.ToUpper()) ||
                            t.Name != null && t.Name.ToUpper().Contains(SearchBar_Entry.Text.ToUpper()) ||
                            t.LastName != null && t.LastName.ToUpper().Contains(SearchBar_Entry.Text.ToUpper()) ||
                            t.License != null && t.License.ToUpper().Contains(SearchBar_Entry.Text.ToUpper())

                ).ToList())
                    FilteredList.Add(item);

                BindingContext = FilteredList;
            }
            else
                BindingContext = users;

            IsBusy.IsRunning = false;
        }

        private async void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            IsBusy.IsRunning = true;

            // Non-empty text only toggles the flag. Filtering waits for the search button.
            if (string.IsNullOrEmpty(SearchBar_Entry.Text))
            {
                var users = await App.RESTService.Get<List<User>>($"api/Account/AllUsers");

                if (users == null)
                {
                    IsBusy.IsRunning = false;
                    return;
                }

                BindingContext = users;
            }

            IsBusy.IsRunning = false;
        }

        private async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            IsBusy.IsRunning = true;

            // SelectedItem is null when the selection is cleared, and the cast also gives null for
            // items that are not User.
            var user = e.SelectedItem as User;
            if (user == null)
            {
                IsBusy.IsRunning = false;
                return;
            }
            var newUserPage = new NewUserPage();
            newUserPage.BindingContext = user;

            IsBusy.IsRunning = false;

            await Navigation.PushAsync(newUserPage);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            IsBusy.IsRunning = true;

            // This runs on each appearance, including when NewUserPage is popped, so the list is
            // fetched again every time.
            var users = await App.RESTService.Get<List<User>>($"api/Account/AllUsers");

            if (users == null)
            {
                IsBusy.IsRunning = false;
                return;
            }

            BindingContext = users;

            IsBusy.IsRunning = false;
        }
    }
}
