/*
 * Lists vehicles from the REST service at "api/Vehicles", lets the user filter them by typed or
 * scanned text, and opens an edit page for the vehicle picked. Every list load fetches the whole
 * vehicle collection and filters it on the client, turning each match into a row with only an Id
 * and two display strings. When search text is present, OnAppearing defers to the search handler,
 * so a filter survives coming back from another page. Scanning writes the code into the search
 * bar, filters on QRCode alone, then pops the scanner, and the reappearing page reruns the
 * all-field search.
 */
using System.Collections.Generic;
using System.Linq;
using BelnoLin.Models;
using BelnoLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace BelnoLin.Views.Vehicle
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehiclesPage : ContentPage
    {
        public VehiclesPage()
        {
            InitializeComponent();

            // The item has no icon, and the list is reloaded by OnAppearing after the new-vehicle
            // page is popped.
            ToolbarItems.Add(new ToolbarItem("New Vehicle", "", async () =>
            {
                await Navigation.PushAsync(new NewVehiclePage());
            }));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A search or a scanned code stays applied when the page appears again, as it does
            // when the scanner page closes over the matches.
            if (!string.IsNullOrEmpty(SearchBar_Entry.Text))
            {
                Handle_SearchButtonPressed(this, System.EventArgs.Empty);
                return;
            }

            IsBusy.IsRunning = true;

            var results = await App.RESTService.Get<List<Models.Vehicle>>("api/Vehicles");

            // A null result leaves the previously shown rows in place and only stops the spinner.
            if (results == null)
            {
                IsBusy.IsRunning = false;
                return;
            }

            // Null parts concatenate as empty text, so Make "Ford", Model "Focus", Year 2015 and a
            // null Color give "Ford Focus 2015 " with a trailing space.
            var vehiclesList = new List<VehiclesListViewModel>();
            foreach (var v in results)
            {
                vehiclesList.Add(new VehiclesListViewModel
                {
                    Id = v.Id,
                    Title = v.Make + " " + v.Model + " " + v.Year + " " + v.Color,
                    Detail = "Plate: " + v.Plate + " VIN #: " + v.Vin,
                });
            }
            VehiclesList.ItemsSource = vehiclesList;
            IsBusy.IsRunning = false;

        }

        /// <summary>
        /// Matching is a case-insensitive substring test over Make, Model, Plate, Vin and QRCode,
        /// skipping null fields; "foc" matches Model "Focus" because both become "FOC" and "FOCUS".
        /// </summary>
        async void Handle_SearchButtonPressed(object sender, System.EventArgs e)
        {
            IsBusy.IsRunning = true;
            var results = await App.RESTService.Get<List<Models.Vehicle>>("api/Vehicles");

            if (results == null)
            {
                IsBusy.IsRunning = false;
                return;
            }

            var vehiclesList = new List<VehiclesListViewModel>();
            foreach (var v in results.Where(t => (t.Make != null && t.Make.ToUpper().Contains(SearchBar_Entry.Text.ToUpper())) ||
                                                 (t.Model != null && t.Model.ToUpper().Contains(SearchBar_Entry.Text.ToUpper())) ||
                                                 (t.Plate != null && t.Plate.ToUpper().Contains(SearchBar_Entry.Text.ToUpper())) ||
                                                 (t.Vin != null && t.Vin.ToUpper().Contains(SearchBar_Entry.Text.ToUpper())) ||
                                                 (t.QRCode != null && t.QRCode.ToUpper().Contains(SearchBar_Entry.Text.ToUpper()))).ToList())
            {
                vehiclesList.Add(new VehiclesListViewModel
                {
                    Id = v.Id,
                    Title = v.Make + " " + v.Model + " " + v.Year + " " + v.Color,
                    Detail = "Plate: " + v.Plate + " VIN #: " + v.Vin,
                });
            }
            VehiclesList.ItemsSource = vehiclesList;
            IsBusy.IsRunning = false;

        }

        async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            IsBusy.IsRunning = true;
            // SelectedItem is null when the selection is cleared, and the cast also gives null for
            // any other item type.
            var selected = e.SelectedItem as VehiclesListViewModel;

            if (selected == null)
            {
                IsBusy.IsRunning = false;
                return;
            }

            // The vehicle is fetched again by Id because a row holds only its Id and display
            // strings, not the full record.
            var results = await App.RESTService.Get<Models.Vehicle>("api/Vehicles/" + selected.Id.ToString());

            if (results == null)
            {
                IsBusy.IsRunning = false;
                return;
            }

            // The fetched Models.Vehicle becomes the edit page's binding context, so that page
            // edits the server's current copy.
            var editVehiclePage = new EditVehiclePage();
            editVehiclePage.BindingContext = results;
            IsBusy.IsRunning = false;
            await Navigation.PushAsync(editVehiclePage);
        }

        async void QR_Clicked(object sender, System.EventArgs e)
        {
            var scanPage = new ZXingScannerPage();
            scanPage.OnScanResult += (result) =>
            {
                // Scanning is switched off at the first result so later frames don't raise the
                // handler again while the list is rebuilt.
                scanPage.IsScanning = false;
                // Setting the entry text and ItemsSource touches controls, so the work is
                // marshalled onto the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    SearchBar_Entry.Text = result.Text;
                    var results = await App.RESTService.Get<List<Models.Vehicle>>("api/Vehicles");

                    if (results == null)
                    {
                        IsBusy.IsRunning = false;
                        return;
                    }

                    var vehiclesList = new List<VehiclesListViewModel>();
                    // Only QRCode is compared here, unlike the typed search, which checks five
                    // fields.
                    foreach (var v in results.Where(t => t.QRCode != null && t.QRCode.ToUpper().Contains(SearchBar_Entry.Text.ToUpper())).ToList())
                    {
                        vehiclesList.Add(new VehiclesListViewModel
                        {
                            Id = v.Id,
                            Title = v.Make + " " + v.Model + " " + v.Year + " " + v.Color,
                            Detail = "Plate: " + v.Plate + " VIN #: " + v.Vin,
                        });
                    }
                    VehiclesList.ItemsSource = vehiclesList;
                    IsBusy.IsRunning = false;
                    // Popping the scanner makes this page appear again, so OnAppearing reruns the
                    // broader search with the scanned text.
                    await Application.Current.MainPage.Navigation.PopAsync();
                });
            };
            await Application.Current.MainPage.Navigation.PushAsync(scanPage);
        }
    }
}
