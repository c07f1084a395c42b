using BelnoLin.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelnoLin.Views.Vehicle
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditVehiclePage : ContentPage
	{
		public EditVehiclePage ()
		{
			InitializeComponent ();

			// The toolbar Save does the same work as the Save Vehicle button.
			ToolbarItems.Add(new ToolbarItem("Save", "", () =>
			{
				Save();
			}));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Start IsBusy
			IsBusy.IsRunning = true;

			// Stop isBusy
			IsBusy.IsRunning = false;
		}

		void Save_Clicked(object sender, System.EventArgs e)
		{
			Save();
		}

		async void Delete_Clicked(object sender, System.EventArgs e)
		{
			// Start IsBusy
			IsBusy.IsRunning = true;

			var item = BindingContext as Models.Vehicle;

			var result = await App.RESTService.Delete<object>("api/Vehicles/" + item.Id);

			// A null result keeps the user on the page so the delete can be retried.
			if (result == null)
			{
				// Stop IsBusy
				IsBusy.IsRunning = false;
				return;
			}

			// Stop IsBusy
			IsBusy.IsRunning = false;

			await Navigation.PopAsync();
		}

		async void QR_Clicked(object sender, System.EventArgs e)
		{
			// Create our scanner page
			var scanPage = new ZXing.Net.Mobile.Forms.ZXingScannerPage();

			// Hook into our call back for the scan result
			scanPage.OnScanResult += (result) =>
			{
				// Stops scanning on the first result so later frames don't raise more callbacks
				// and pop the page again.
				scanPage.IsScanning = false;

				// The scan callback can arrive off the UI thread, so the Entry update and the pop
				// are marshalled to the main thread.
				Device.BeginInvokeOnMainThread(() =>
				{
					// Set the edit text to our result
					QR_Entry.Text = result.Text;

					// Pop the page
					Application.Current.MainPage.Navigation.PopAsync();
				});
			};

			await Application.Current.MainPage.Navigation.PushAsync(scanPage);
		}

		async void Save()
		{
			// Start IsBusy
			IsBusy.IsRunning = true;

			var item = BindingContext as Models.Vehicle;

			var result = await App.RESTService.Put<Models.Vehicle>("api/Vehicles/" + item.Id.ToString(), Newtonsoft.Json.JsonConvert.SerializeObject(item));

			// Stop IsBusy
			IsBusy.IsRunning = false;

			// A null result keeps the user on the page with the edits, so the save can be retried.
			if (result == null)
				return;

			await Navigation.PopAsync();
		}
	}
}
