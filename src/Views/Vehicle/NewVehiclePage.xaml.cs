/*
 * A form collects a vehicle's details, can fill its QR field from a camera scan, and posts the
 * vehicle as JSON to the shared REST service. The toolbar Save item and Save_Clicked both run the
 * same Save method, which runs the busy indicator during the request and leaves the page only when
 * the service returns a result.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace BelnoLin.Views.Vehicle
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewVehiclePage : ContentPage
    {
        public NewVehiclePage()
        {
            InitializeComponent();
            ToolbarItems.Add(new ToolbarItem("Save", "", () =>
            {
                Save();
            }));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            IsBusy.IsRunning = true;
            IsBusy.IsRunning = false;
        }

        void Save_Clicked(object sender, EventArgs e)
        {
            Save();
        }

        async void QR_Clicked(object sender, EventArgs e)
        {
            var scanPage = new ZXingScannerPage();
            scanPage.OnScanResult += (result) => {
                // Stopping the scan first keeps further frames from raising OnScanResult again
                // while the scanner closes.
                scanPage.IsScanning = false;

                // The scan result arrives off the UI thread, so the entry update and the modal pop
                // are moved to the main thread.
                Device.BeginInvokeOnMainThread(() => {
					QR_Entry.Text = result.Text;
                    Application.Current.MainPage.Navigation.PopModalAsync();
                });
            };

            // The scanner is pushed modally on the app's main page, so the handler pops it from
            // that same navigation stack.
            await Application.Current.MainPage.Navigation.PushModalAsync(scanPage);
        }

        async void Save()
        {
            IsBusy.IsRunning = true;
            var item = new Models.Vehicle();

            item.Make = Make_Entry.Text;
            item.Model = Model_Entry.Text;
            // An empty or non-numeric year is refused, so the entries stay for a correction.
            if (!int.TryParse(Year_Entry.Text, out int year))
            {
                await DisplayAlert("Error Year", "The year has incorrect format. Ex. 2020", "OK");
                IsBusy.IsRunning = false;
                return;
            }
            item.Year = year;
            item.Color = Color_Entry.Text;
            item.Plate = Plate_Entry.Text;
            item.Vin = Vin_Entry.Text;
            item.QRCode = QR_Entry.Text;

            // Year is already parsed to an int here, so the JSON carries a number rather than the
            // raw entry text.
            var result = await App.RESTService.Post<Models.Vehicle>("api/Vehicles", JsonConvert.SerializeObject(item));

            IsBusy.IsRunning = false;
            // A null result keeps the user on the page so the save can be retried.
            if (result == null)
                return;

            await Navigation.PopAsync();
        }
    }
}
