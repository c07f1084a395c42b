/*
 * Shows inspections fetched from the REST service one page at a time, with search, paging and
 * navigation to an editor page. Every load goes through GetInspections, which reads the shared
 * offset, limit and search fields, converts the dates to local time and sets the paging buttons.
 * Its result becomes the page's BindingContext. Handlers change those fields before calling it:
 * searching and clearing the search reset offset to zero, while Next and Previous move it by
 * limit.
 */
using BelnoLin.Models;
using BelnoLin.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BelnoLin.Views.Inspections
{
    public partial class InspectionsPage : ContentPage
    {
        /// <summary>
        /// Row index of the first inspection on the current page. It stays a multiple of limit
        /// because the handlers only move it by limit, reset it to zero or clamp it at zero.
        /// </summary>
        private int offset = 0;
        private int limit = 25;
        private string search = "";

        public InspectionsPage()
        {
            InitializeComponent();

            this.ToolbarItems.Add(new ToolbarItem("New Inspection", "", async () =>
            {
                //new inspection
                if(Application.Current.Properties.ContainsKey("LastVehicle"))
                {
                    // A new inspection needs a vehicle chosen earlier and stored under the
                    // LastVehicle application property. The editor gets an empty Inspection as its
                    // binding context.
                    var newInspectionPage = new NewInspectionPage();
                    newInspectionPage.BindingContext = new Inspection();
                    IsBusy.IsRunning = false;
                    await this.Navigation.PushAsync(newInspectionPage);
                } else
                {
                    await DisplayAlert("Select a vehicle", "You must select a vehicle to add a new inspection.", "OK");
                }

            }));
        }

        /// <summary>
        /// Runs on each appearance, including the return from the editor page, so the list reloads
        /// with the current offset and search kept.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            IsBusy.IsRunning = true;
            BindingContext = await GetInspections();
            IsBusy.IsRunning = false;
        }

        private async Task<List<Inspection>> GetInspections()
        {
            // The offset, limit and URL-encoded search text go into the query string; the server
            // returns one page of at most limit rows.
            var inspections = await App.RESTService.Get<List<Inspection>>("api/Inspections/Limited/?offset=" + offset + "&limit=" + limit + "&search=" + WebUtility.UrlEncode(search));

            // A null result leaves the paging buttons as they were, and the callers then set the
            // page's BindingContext to null.
            if (inspections == null)
            {
                IsBusy.IsRunning = false;
                return null;
            }

            foreach (var inspection in inspections)
            {
                // Dates are taken as UTC and shown in the device's local time zone.
                inspection.DateAdded = TimeZoneInfo.ConvertTimeFromUtc(inspection.DateAdded, TimeZoneInfo.Local);
                inspection.DateSigned = TimeZoneInfo.ConvertTimeFromUtc(inspection.DateSigned, TimeZoneInfo.Local);
            }

            //turn off next page button when on the last page
            if (inspections.Count % limit != 0 || inspections.Count == 0)
            {
                // A page shorter than 25 rows, or an empty one, is taken as the last page, for
                // example 13 rows at offset 50.
                NextPage_Button.IsEnabled = false;
            } else
            {
                // When the last page holds exactly 25 rows, Next stays enabled; the following
                // request returns an empty list, which then turns it off.
                NextPage_Button.IsEnabled = true;
            }

            //turn off prev button when on the first page
            if (offset > 0)
            {
                PreviousPage_Button.IsEnabled = true;
            } else
            {
                PreviousPage_Button.IsEnabled = false;
            }

            return inspections;
        }

        private async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var inspection = e.SelectedItem as Inspection;
            if (inspection == null)
                return;

            IsBusy.IsRunning = true;
            var newInspectionPage = new NewInspectionPage();
            newInspectionPage.BindingContext = inspection;
            IsBusy.IsRunning = false;
            await this.Navigation.PushAsync(newInspectionPage);
        }

        private async void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
            IsBusy.IsRunning = true;
            // The search text is applied only here, so typing alone does not reload the list.
            search = SearchBar_Entry.Text;
            offset = 0;
            BindingContext = await GetInspections();
            IsBusy.IsRunning = false;
        }

        private async void NextPage_Clicked(object sender, EventArgs e)
        {
            IsBusy.IsRunning = true;
            offset += limit;
            BindingContext = await GetInspections();
            var list = BindingContext as List<Inspection>;
            if (list != null && list.Count > 0)
            {
                // Brings the first row of the new page into view without animation.
                InspectionsList.ScrollTo(list[0], ScrollToPosition.End, false);
            }
            IsBusy.IsRunning = false;
        }

        private async void PreviousPage_Clicked(object sender, EventArgs e)
        {
            IsBusy.IsRunning = true;
            offset -= limit;
            // The clamp keeps offset from going negative: pressing Previous at offset 0 just
            // reloads the first page.
            if (offset < 0) offset = 0;
            BindingContext = await GetInspections();
            var list = BindingContext as List<Inspection>;
            if (list != null && list.Count > 0)
            {
                InspectionsList.ScrollTo(list[0], ScrollToPosition.End, false);
            }
            IsBusy.IsRunning = false;
        }

        private async void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            IsBusy.IsRunning = true;
            // The list reloads only when the box is cleared, which drops the filter and returns to
            // the first page. Other edits just switch the indicator on and off.
            if (string.IsNullOrEmpty(SearchBar_Entry.Text))
            {
                search = "";
                offset = 0;
                BindingContext = await GetInspections();
            }
            IsBusy.IsRunning = false;
        }

        private async void Directions_Clicked(object sender, EventArgs e)
        {
            var gotoDirections = (Button)sender;
            if (gotoDirections.CommandParameter != null)
            {
                // The button's CommandParameter holds the saved location, which is passed on as
                // text to get directions.
                Services.GetDirections(gotoDirections.CommandParameter.ToString());
            }
            else
            {
                await DisplayAlert("No Location", "No location has been saved for this work order!", "OK");
            }
        }
    }
}
