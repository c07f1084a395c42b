/*
 * Shows a paged, searchable list of work orders fetched from a REST endpoint and lets the user
 * open, create or get directions for one. The offset, limit and search fields are shared by every
 * loading path: appearing, Next, Previous, search and clearing the search each adjust them and
 * then call GetWorkOrders. GetWorkOrders fetches one page, converts its UTC timestamps to local
 * time, sets the paging buttons, and returns the list, which becomes the page's BindingContext.
 * The IsBusy element's IsRunning flag is raised around each load.
 */
using BelnoLin.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelnoLin.Views.WorkOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkOrdersPage : ContentPage
    {
        /// <summary>
        /// Row offset of the current page, starting at 0 and moving in steps of limit; Previous
        /// clamps it so it never goes below zero.
        /// </summary>
        private int offset;
        /// <summary>
        /// Page size, used both in the request and in deciding whether Next is enabled.
        /// </summary>
        private int limit = 25;
        /// <summary>
        /// Stays null until a search is made; GetWorkOrders sends it as an empty value until then.
        /// </summary>
        private string search;
        public WorkOrdersPage()
        {
            InitializeComponent();

            // A new work order can only be started once the app properties hold a "LastVehicle"
            // entry; otherwise the user is alerted and no page opens.
            ToolbarItems.Add(new ToolbarItem("New Work Order", "", async () =>
            {
                if (Application.Current.Properties.ContainsKey("LastVehicle"))
                {
                    var editPage = new EditWorkOrderPage { BindingContext = new Models.WorkOrder() };
                    IsBusy.IsRunning = false;
                    await Navigation.PushAsync(editPage);
                }
                else
                {
                    await DisplayAlert("Select a vehicle", "You must select a vehicle to add a new work order.", "OK");
                }
            }));
        }

        /// <summary>
        /// Reloads on every appearance, including returning from the edit page, and keeps the
        /// current offset and search so the same page is shown again.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            IsBusy.IsRunning = true;
            this.BindingContext = await GetWorkOrders();
            IsBusy.IsRunning = false;
        }

        private async Task<List<Models.WorkOrder>> GetWorkOrders()
        {
            // Query string is built from the current offset, limit and URL-encoded search; a null
            // search is sent as an empty value.
            var WorkOrders = await App.RESTService.Get<List<Models.WorkOrder>>($"api/WorkOrders/Limited/?offset=" + offset + "&limit=" + limit + "&search=" + WebUtility.UrlEncode(search));

            // When the service returns no list, the BindingContext becomes null and the paging
            // buttons keep their previous state.
            if (WorkOrders == null)
            {
                IsBusy.IsRunning = false;
                return null;
            }
            else
            { 
                foreach (var wo in WorkOrders)
                {
                    wo.DateAdded = TimeZoneInfo.ConvertTimeFromUtc(wo.DateAdded, TimeZoneInfo.Local);
                    wo.TimeIn = TimeZoneInfo.ConvertTimeFromUtc(wo.TimeIn, TimeZoneInfo.Local);

                    // TimeOut can be null, so it round-trips through its string form to get a
                    // plain DateTime before converting; attachment dates below are handled the
                    // same way.
                    if (wo.TimeOut != null)
                    {
                        wo.TimeOut = TimeZoneInfo.ConvertTimeFromUtc(DateTime.Parse(wo.TimeOut.ToString()), TimeZoneInfo.Local);
                    }

                    if (wo.Attachments != null)
                    {
                        foreach (var attachment in wo.Attachments)
                        {
                            attachment.DateAdded = TimeZoneInfo.ConvertTimeFromUtc(DateTime.Parse(attachment.DateAdded.ToString()), TimeZoneInfo.Local);
                        }
                    }
                }

                // A full page of 25 may be followed by more rows, so Next stays enabled; any
                // partial or empty page means the last page was reached. An exact multiple of 25
                // at the end still enables Next, which then loads an empty page.
                if ((WorkOrders.Count % limit) != 0 || WorkOrders.Count == 0)
                {
                    NextPage_Button.IsEnabled = false;
                }
                else
                {
                    NextPage_Button.IsEnabled = true;
                }

                // Previous is only enabled after moving past the first page, for example at offset
                // 25 or more.
                if (offset > 0)
                {
                    PreviousPage_Button.IsEnabled = true;
                }
                else
                {
                    PreviousPage_Button.IsEnabled = false;
                }

                return WorkOrders;
            }
        }

        /// <summary>
        /// For example, offset 25 becomes 50, so the next request asks for rows 50 onward.
        /// </summary>
        private async void NextPage_Clicked(object sender, System.EventArgs e)
        {
            IsBusy.IsRunning = true;
            // The page step is the page size checked against the result count.
            offset += limit;

            this.BindingContext = await GetWorkOrders();

            var workOrders = this.BindingContext as List<Models.WorkOrder>;

            if (workOrders != null && workOrders.Count > 0)
            {
                // Brings the list to the first row of the new page, without animation; an empty or
                // null page skips the scroll.
                WorkOrdersList.ScrollTo(workOrders[0], ScrollToPosition.End, false);
            }

            IsBusy.IsRunning = false;
        }

        private async void PreviousPage_Clicked(object sender, System.EventArgs e)
        {
            IsBusy.IsRunning = true;
            // Keeps the offset from going negative, so Previous on the first page reloads offset
            // 0.
            offset -= limit;

            if (offset < 0)
            {
                offset = 0;
            }

            this.BindingContext = await GetWorkOrders();

            var workOrders = this.BindingContext as List<Models.WorkOrder>;

            if (workOrders != null && workOrders.Count > 0)
            {
                WorkOrdersList.ScrollTo(workOrders[0], ScrollToPosition.End, false);
            }

            IsBusy.IsRunning = false;
        }

        private async void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
            IsBusy.IsRunning = true;
            // A new search always restarts at the first page.
            search = SearchBar_Entry.Text;
            offset = 0;
            
            this.BindingContext = await GetWorkOrders();
            IsBusy.IsRunning = false;
        }

        private async void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            IsBusy.IsRunning = true;
            // Only clearing the text triggers a reload, resetting to an unfiltered first page;
            // typing itself does not query, since searching waits for the search button.
            if (string.IsNullOrEmpty(SearchBar_Entry.Text))
            {
                search = "";
                offset = 0;
                this.BindingContext = await GetWorkOrders();
            }
            IsBusy.IsRunning = false;
        }

        private async void Directions_Clicked(object sender, EventArgs e)
        {
            var button = (Button)sender;

            // A null CommandParameter is treated as a work order with no saved location.
            if (button.CommandParameter != null)
            {
                Services.GetDirections(button.CommandParameter.ToString());
            }
            else
            {
                await DisplayAlert("No Location", "No location has been saved for this work order!", "OK");
            }
        }
        
        private async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            IsBusy.IsRunning = true;
            var WorkOrder = e.SelectedItem as Models.WorkOrder;
            // A null selection is ignored, for example when the selection is cleared.
            if (WorkOrder == null)
            {
                IsBusy.IsRunning = false;
                return;
            }
            // The selected list item itself becomes the edit page's BindingContext.
            var editPage = new EditWorkOrderPage { BindingContext = WorkOrder };
            IsBusy.IsRunning = false;
            await Navigation.PushAsync(editPage);
        }
    }
}
