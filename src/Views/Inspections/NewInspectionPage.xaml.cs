/*
 * A Xamarin.Forms page for an Inspection bound as its BindingContext: it either creates a new
 * inspection for the vehicle whose id is stored under "LastVehicle" in
 * Application.Current.Properties, or updates an existing one. OnAppearing shows or hides the
 * Delete and See Defects buttons and fills the vehicle labels, fetching the vehicle over REST when
 * the inspection is new. Save checks the miles, and for a new inspection it also needs location
 * permission and a GPS fix before it posts. If any checklist item is false after a successful
 * post, this page is replaced with NewDefectPage. EnablePage locks the inputs and runs the spinner
 * while each async step is in progress.
 */
using BelnoLin.Models;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelnoLin.Views.Inspections
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewInspectionPage : ContentPage
    {
        public NewInspectionPage()
        {
            InitializeComponent();



            // The toolbar item and Continue_Clicked both call Save, so both apply the same
            // validation and navigation.
            ToolbarItems.Add(new ToolbarItem("Save", "", async () =>
            {
                Save();
            }));


        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();


            var inspection = BindingContext as Inspection;


            // Delete stays visible only if an "IsAdmin" property exists and parses to true, and
            // only for an inspection already saved (Id not 0, checked below).
            if (!Application.Current.Properties.ContainsKey("IsAdmin") || !bool.Parse(Application.Current.Properties["IsAdmin"].ToString()))
            {

                Delete_Button.IsVisible = false;

            }

            if (inspection.Id == 0)
            {

                Delete_Button.IsVisible = false;
            }

            // See Defects appears only when the inspection already carries a Defect.
            if(inspection.Defect == null)
            {
                SeeDefects_Button.IsVisible = false;
            }

            Models.Vehicle vehicle = null;
            // An Id of 0 marks an inspection not yet stored. Its vehicle is loaded by the id kept
            // under "LastVehicle"; a saved inspection uses its embedded Vehicle instead.
            if (inspection.Id == 0)
            {
                vehicle = await App.RESTService.Get<Models.Vehicle>("api/Vehicles/" + Application.Current.Properties["LastVehicle"].ToString());

                

                // If the fetch returns null, the spinner is stopped and the labels stay empty.
                if (vehicle == null)
                {
                    IsBusy.IsRunning = false;
                    return;
                }
            }
            else
            {
                vehicle = inspection.Vehicle;

               
            }


            Make_Label.Text = vehicle.Make;
            Model_Label.Text = vehicle.Model;
            Year_Label.Text = vehicle.Year.ToString();
            Color_Label.Text = vehicle.Color;
            Plate_Label.Text = vehicle.Plate;

            
            IsBusy.IsRunning = false;
        }


        private void Continue_Clicked(object sender, EventArgs e)
        {
            Save();
        }

        private async void Save()
        {
            EnablePage(false);

            
            var inspection = this.BindingContext as Inspection;


            // Only one or more ASCII digits pass. For example, "123456" is accepted, while
            // "12,345", "12.5" and "" are rejected.
            if (!Regex.IsMatch(Miles_Entry.Text, @"^[0-9]+$"))
            {
                await DisplayAlert("Error Miles", "The miles has incorrect format. Ex. 123456789", "OK");

                EnablePage(true);
                return;
            }

            // The location is captured only when creating. On an update the stored Location and
            // Miles are sent unchanged, because the miles text is validated but never parsed on
            // that path.
            if(inspection.Id == 0)
            {

                // If permission is not granted and the platform wants a rationale, the page stops
                // with an alert. Otherwise it requests permission and takes the new status only if
                // the result contains the Location key.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                    {
                        await DisplayAlert("Turn on GPS", "Please turn on your GPS to proceed!", "OK");
                        EnablePage(true);
                        return;
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Location });
                    //Best practice to always check that the key exists
                    if (results.ContainsKey(Permission.Location))
                        status = results[Permission.Location];

                    
                }

                if (status == PermissionStatus.Granted)
                {
                    // Waits up to ten seconds for a fix; a null position is treated like GPS being
                    // off.
                    var position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));
                    if (position == null)
                    {
                        await DisplayAlert("Turn on GPS", "Please turn on your GPS to proceed!", "OK");
                        EnablePage(true);
                        return;
                    }

                    // Stored as "latitude, longitude" text with a decimal point, whatever the
                    // device's culture, so directions can read it back.
                    inspection.Location = position.Latitude.ToString(CultureInfo.InvariantCulture) + ", " + position.Longitude.ToString(CultureInfo.InvariantCulture);

                }
                else
                {

                    await DisplayAlert("Location Denied", "Can not continue, try again.", "OK");
                    EnablePage(true);
                    return;

                }



                inspection.Miles = int.Parse(Miles_Entry.Text);
                // Signed is set only on creation, just before the POST.
                inspection.Signed = true;

                // The vehicle and user ids go in the query string from the stored properties, and
                // the serialized inspection is the body.
                var inspectionResult = await App.RESTService.Post<Inspection>("api/Inspections?vehicleId=" + Application.Current.Properties["LastVehicle"].ToString() + "&userId=" + Application.Current.Properties["UserId"].ToString(), JsonConvert.SerializeObject(inspection));
                // Nothing was saved, so the page stays open for another try.
                if (inspectionResult == null)
                {
                    EnablePage(true);
                    return;
                }


                // A single false item sends the user to the defect form. For example, Frenos false
                // with all ten others true still opens NewDefectPage.
                if (!inspection.Luces || !inspection.Gomas || !inspection.Aros || !inspection.Enganche || !inspection.Bocina || !inspection.Frenos || !inspection.FrenoMano || !inspection.Whiper || !inspection.Steering || !inspection.Emergencias || !inspection.Retrovisores)
                {

                    NewDefectPage newDefectPage = new NewDefectPage();

                    // The server's returned inspection gets an empty Defect, so the defect page
                    // binds to the saved record rather than the local copy.
                    inspectionResult.Defect = new Defect();

                    newDefectPage.BindingContext = inspectionResult;
                    Navigation.InsertPageBefore(newDefectPage, this);
                    Navigation.RemovePage(this);
                    // This path never calls EnablePage(true), so the spinner is stopped here
                    // directly.
                    IsBusy.IsRunning = false;
                    await Navigation.PopAsync();
                }
                else
                {

                    await Navigation.PopAsync();
                    
                }

            }
            else
            {
                // With the navigation properties nulled, the PUT body carries them as null rather
                // than as nested objects.
                inspection.Vehicle = null;
                inspection.User = null;
                inspection.Defect = null;

               
                // A null result means the update failed, so the page stays open and editable.
                if (await App.RESTService.Put<Inspection>("api/Inspections/" + inspection.Id, JsonConvert.SerializeObject(inspection)) == null)
                {
                    EnablePage(true);
                    return;
                }

                await Navigation.PopAsync();
                
            }
        }

        private async void Delete_Clicked(object sender, EventArgs e)
        {
            EnablePage(false);

            var result = await DisplayAlert("Are you sure?", "Are you sure you want to delete this inspection?", "Yes", "No");

            if (!result)
            {
                EnablePage(true);
                return;
            }

            var inspection = this.BindingContext as Inspection;

            // The page closes after this call whatever the delete returns.
            await App.RESTService.Delete<object>("api/Inspections/" + inspection.Id);

           

            EnablePage(true);

            await Navigation.PopAsync();
        }

        private async void SeeDefects_Clicked(object sender, EventArgs e)
        {
            EnablePage(false);

            var inspection = this.BindingContext as Inspection;

            NewDefectPage newDefectPage = new NewDefectPage();
            // The defect page binds to this same Inspection object, so both pages work on one
            // instance.
            newDefectPage.BindingContext = inspection;


            EnablePage(true);

            await Navigation.PushAsync(newDefectPage);

            
        }

        /// <summary>
        /// Toggles every entry, switch and both buttons together. The spinner runs exactly while
        /// the page is disabled.
        /// </summary>
        private void EnablePage(bool value)
        {
            Miles_Entry.IsEnabled = value;
            Luces_Switch.IsEnabled = value;
            Gomas_Switch.IsEnabled = value;
            Aros_Switch.IsEnabled = value;
            Enganche_Switch.IsEnabled = value;
            Bocina_Switch.IsEnabled = value;
            Frenos_Switch.IsEnabled = value;
            FrenoMano_Switch.IsEnabled = value;
            Whiper_Switch.IsEnabled = value;
            Steering_Switch.IsEnabled = value;
            Emergencias_Switch.IsEnabled = value;
            Retrovisores_Switch.IsEnabled = value;
            Continue_Button.IsEnabled = value;
            Delete_Button.IsEnabled = value;

            if (value)
            {
                IsBusy.IsRunning = false;
            }
            else
            {
                IsBusy.IsRunning = true;
            }

        }

    }
}
