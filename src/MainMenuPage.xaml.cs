/*
 * Shows or hides admin-only buttons from the stored IsAdmin flag and, each time the page appears,
 * checks whether a vehicle was chosen today. If one was, it loads that vehicle and this user's
 * inspection for today from the REST service and fills the vehicle labels. It then steers the user
 * to a new inspection or a defect page when one is needed. For non-admins, work orders are enabled
 * only once an inspection passes or already has a defect attached. Otherwise it offers to scan a
 * vehicle, and a Logout toolbar item clears the stored session and returns to a login page.
 */
using BelnoLin.Models;
using BelnoLin.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ZXing.Net.Mobile.Forms;
using BelnoLin.Views.Users;
using BelnoLin.Views.Inspections;
using BelnoLin.Views.WorkOrder;
using BelnoLin.Views.Vehicle;
using BelnoLin.Views.Reports;

namespace BelnoLin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuPage : ContentPage
    {
        public MainMenuPage()
        {
            InitializeComponent();

            this.ToolbarItems.Add(new ToolbarItem("Logout", "", async () =>
            {
                // The login page goes in beneath this one first, so the pop at the end lands on it
                // instead of on whatever page was under the menu.
                Navigation.InsertPageBefore(new LoginPage(), this);
                // OnAppearing reads IsAdmin through the indexer, so these keys must be stored
                // again by a new login before this page appears again.
                Application.Current.Properties.Remove("Token");
                Application.Current.Properties.Remove("TokenExpires");
                Application.Current.Properties.Remove("UserId");
                Application.Current.Properties.Remove("UserName");
                Application.Current.Properties.Remove("UserEmail");
                Application.Current.Properties.Remove("IsAdmin");
                Application.Current.Properties.Remove("LastVehicle");
                Application.Current.Properties.Remove("LastVehicleDate");

                // Saving the removals stops a restart from bringing the old session back.
                await Application.Current.SavePropertiesAsync();

                await Navigation.PopAsync();
            }));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            IsBusy.IsRunning = true;

            // The stored value must parse as a boolean, such as "True" or "false", or bool.Parse
            // throws before any button is set.
            var isAdmin = bool.Parse(Application.Current.Properties["IsAdmin"].ToString());

            Inspections_Button.IsVisible = isAdmin;
            Inspections_Button.IsEnabled = isAdmin;

            Vehicles_Button.IsVisible = isAdmin;
            Vehicles_Button.IsEnabled = isAdmin;

            Users_Button.IsVisible = isAdmin;
            Users_Button.IsEnabled = isAdmin;

            Reports_Button.IsVisible = isAdmin;
            Reports_Button.IsEnabled = isAdmin;

            // Work Orders stays visible for everyone but starts enabled only for admins; a
            // non-admin gains it further down once today's inspection allows it.
            WorkOrders_Button.IsEnabled = isAdmin;

            // Both keys must exist and the vehicle id must be non-null before the date check, or
            // the user is offered a scan instead.
            if (Application.Current.Properties.ContainsKey("LastVehicleDate") &&
                Application.Current.Properties.ContainsKey("LastVehicle") &&
                Application.Current.Properties["LastVehicle"] != null)
            {
                // Today's short date parses back to midnight, and both sides go through the same
                // conversion. A match therefore needs the stored date to parse to exactly today's
                // midnight; any other time of day falls to the scan prompt.
                if (TimeZoneInfo.ConvertTimeFromUtc(DateTime.Parse(Application.Current.Properties["LastVehicleDate"] as string), TimeZoneInfo.Local) == TimeZoneInfo.ConvertTimeFromUtc(DateTime.Parse(DateTime.Now.ToShortDateString()), TimeZoneInfo.Local))
                {
                    // Inspection
                    var TodayInspection = await App.RESTService.Get<Inspection>("api/Inspections/TodayInspection?vehicleId=" + Application.Current.Properties["LastVehicle"].ToString() + "&userId=" + Application.Current.Properties["UserId"].ToString());

                    // Vehicle Detail
                    var Vehicle = await App.RESTService.Get<Vehicle>("api/Vehicles/" + Application.Current.Properties["LastVehicle"].ToString());
                    // A vehicle that can't be loaded, such as one deleted since it was scanned,
                    // changes no label and leaves work orders as set above.
                    if (Vehicle == null)
                    {
                        // The spinner is stopped here because the early return skips the later
                        // reset.
                        IsBusy.IsRunning = false;
                        return;
                    }
                    Make_Label.Text = Vehicle.Make;
                    Model_Label.Text = Vehicle.Model;
                    Year_Label.Text = Vehicle.Year.ToString();
                    Color_Label.Text = Vehicle.Color;
                    Plate_Label.Text = Vehicle.Plate;

                    // If no inspection yet: bring user to inspect vehicle page
                    if (TodayInspection == null || TodayInspection.Id == 0)
                    {
                        // An admin keeps Work Orders enabled even without an inspection for today.
                        if (!isAdmin)
                        {
                            WorkOrders_Button.IsEnabled = false;
                        }

                        // DisplayAlert returns true only for the "Yes" button; "No" leaves the
                        // user on the menu.
                        if (await DisplayAlert("Inspection Needed!", "Will you like to inspect your vehicle now?", "Yes", "No"))
                        {
                            // Navigate to inspection
                            var newInspectionPage = new NewInspectionPage();
                            // A blank Inspection gives the new page a fresh object to fill.
                            newInspectionPage.BindingContext = new Inspection();
                            IsBusy.IsRunning = false;
                            await Navigation.PushAsync(newInspectionPage);
                        }
                    }
                    // If inspection exist
                    else
                    {
                        // But has a failed item
                        if (!TodayInspection.Luces || !TodayInspection.Gomas || !TodayInspection.Aros || !TodayInspection.Enganche || !TodayInspection.Bocina || !TodayInspection.Frenos || !TodayInspection.FrenoMano || !TodayInspection.Whiper || !TodayInspection.Steering || !TodayInspection.Emergencias || !TodayInspection.Retrovisores)
                        {
                            // A failed inspection without a recorded defect must get one before
                            // work orders open, so the return skips the enabling step below.
                            if (!TodayInspection.Defect_Id.HasValue)
                            {
                                // Go to attach defect
                                var newDefectPage = new NewDefectPage();
                                // The whole inspection is bound with an empty Defect so the defect
                                // page edits it as part of that inspection.
                                TodayInspection.Defect = new Defect();
                                newDefectPage.BindingContext = TodayInspection;
                                IsBusy.IsRunning = false;
                                await Navigation.PushAsync(newDefectPage);
                                return;
                            }
                        }
                        // Reached when every checked item passed or a failed inspection already
                        // has a defect.
                        WorkOrders_Button.IsEnabled = true;
                    }
                    IsBusy.IsRunning = false;
                }
                else
                {
                    // The stored vehicle belongs to an earlier day, so the user is asked to scan
                    // again.
                    if (await DisplayAlert("No vehicle selected", "Do you want to scan your vehicle now?", "Yes", "No"))
                    {
                        BelnoLin.Services.SelectVehicle();
                    }
                    IsBusy.IsRunning = false;
                }
            }
            else
            {
                if (await DisplayAlert("No vehicle selected", "Do you want to scan your vehicle now?", "Yes", "No"))
                {
                    BelnoLin.Services.SelectVehicle();
                }
                IsBusy.IsRunning = false;
            }
        }

        async void Vehicles_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new VehiclesPage());
        }

        async void Users_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new UsersPage());
        }

        async void Inspections_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new InspectionsPage());
        }

        async void WorkOrders_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new WorkOrdersPage());
        }

        async void Reports_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ReportsPage());
        }

        async void SelectVehicle_Clicked(object sender, EventArgs e)
        {
            // This page is popped before selection starts, and Work Orders is disabled until
            // OnAppearing checks the new vehicle.
            await Navigation.PopAsync();
            BelnoLin.Services.SelectVehicle();
            WorkOrders_Button.IsEnabled = false;
        }
    }
}
