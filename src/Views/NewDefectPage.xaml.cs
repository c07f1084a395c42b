/*
 * Lets the user save the Defect of the Inspection bound as this page's BindingContext, from the
 * toolbar Save item or the Save_Clicked handler. A defect whose Id is 0 is created: the device
 * location is captured when permission allows, the defect is POSTed, and the returned defect is
 * linked into the inspection, which is then PUT. An existing defect is PUT on its own. The IsBusy
 * indicator runs during the save, and the page is popped only after the server calls finish
 * without an early return.
 */
using System;
using System.Globalization;
using BelnoLin.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Geolocator;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using BelnoLin.ViewModels;
using Plugin.Media.Abstractions;
using Plugin.Geolocator.Abstractions;

namespace BelnoLin.Views
{
    public partial class NewDefectPage : ContentPage
    {
		public NewDefectPage ()
		{
			InitializeComponent ();
            ToolbarItems.Add(new ToolbarItem("Save", "", () => { Save(); }));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            IsBusy.IsRunning = true;

            IsBusy.IsRunning = false;
        }

        void Save_Clicked(System.Object sender, System.EventArgs e)
        {
            Save();
        }

        async void Save()
        {
            IsBusy.IsRunning = true;

            var inspection = BindingContext as Models.Inspection;
            // An Id of 0 marks a defect not yet created on the server.
            if (inspection.Defect.Id == 0)
            {
                // Vehicle and User are cleared so the Inspection sent by the PUT below does not carry
                // these objects; an update of the defect alone keeps them for the inspection page
                // it returns to.
                inspection.Vehicle = null;
                inspection.User = null;
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                    {
                        await DisplayAlert("Turn on GPS", "Please turn on your GPS to proceed!", "OK");
                    }

                    // If the request result has no Location entry, status keeps the value from the
                    // earlier check.
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                    if (results.ContainsKey(Permission.Location))
                    {
                        status = results[Permission.Location];
                    }
                }

                // A Granted status with no position shows the alert but still saves the defect
                // without a location; an Unknown status also skips the location and continues.
                if (status == PermissionStatus.Granted)
                {
                    // The position request is limited to 10 seconds.
                    var position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));
                    if (position == null)
                    {
                        await DisplayAlert("Turn on GPS", "Please turn on your GPS to proceed!", "OK");
                    }
                    else
                    {
                        // Location is stored as "latitude, longitude" text with a decimal point,
                        // whatever the device's culture.
                        inspection.Defect.Location = position.Latitude.ToString(CultureInfo.InvariantCulture) + ", " + position.Longitude.ToString(CultureInfo.InvariantCulture);
                    }
                }
                else if (status != PermissionStatus.Unknown)
                {
                    await DisplayAlert("Location Denied", "Can not continue, try again.", "OK");
                    IsBusy.IsRunning = false;
                    return;
                }

                var defectResult = await App.RESTService.Post<Defect>("api/Defects/", JsonConvert.SerializeObject(inspection.Defect));
                // A null result means the POST failed; the indicator stops and the page stays open
                // so the user can retry.
                if (defectResult == null)
                {
                    IsBusy.IsRunning = false;
                    return;
                }
                // The returned defect's User is cleared before it is embedded in the inspection
                // sent in the PUT.
                defectResult.User = null;
                inspection.Defect_Id = defectResult.Id;
                inspection.Defect = defectResult;
                // The result of this PUT is not checked, so the page is popped whether or not the
                // inspection update succeeded.
                await App.RESTService.Put<Inspection>("api/Inspections/" + inspection.Id, JsonConvert.SerializeObject(inspection));
            }
            else if (await App.RESTService.Put<Defect>("api/Defects/" + inspection.Defect.Id, JsonConvert.SerializeObject(inspection.Defect)) == null)
            {
                IsBusy.IsRunning = false;
                return;
            }

            // The busy indicator is reset and the page popped only when no step above has thrown
            // or returned early.
            IsBusy.IsRunning = false;

            await Navigation.PopAsync();
        }
    }
}
