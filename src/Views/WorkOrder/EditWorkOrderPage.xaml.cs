/*
 * Edits a work order that the caller places in BindingContext before the page appears, with
 * controls shown, hidden or locked by whether the order is stored, closed, and whether the user is
 * an admin. Save checks the location format and the type switches, then posts a new order or puts
 * an existing one and returns the server's copy, or null when refused or failed. Adding a photo
 * first saves an unstored order so the upload can reference it. Each action locks the page through
 * EnablePage while it awaits, and most unlock it when done.
 */
using BelnoLin.Models;
using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelnoLin.Views.WorkOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditWorkOrderPage : ContentPage
    {
        public EditWorkOrderPage()
        {
            InitializeComponent();

            // The admin flag is read from stored app properties as text, so Boolean.Parse expects
            // "True" or "False" there; only admins get the toolbar Save item.
            if (Application.Current.Properties.ContainsKey("IsAdmin") && Boolean.Parse(Application.Current.Properties["IsAdmin"].ToString()))
            {
                ToolbarItems.Add(new ToolbarItem("Save", "", async () =>
                {
                    // The page stays open when Save was refused, so the entries can be corrected.
                    if (await Save() != null)
                        await Navigation.PopAsync();
                }, ToolbarItemOrder.Default));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // BindingContext must already hold a WorkOrder here; each check below reads it.
            var workOrder = this.BindingContext as Models.WorkOrder;
            // Id 0 marks an order not yet stored, so it cannot be closed or deleted.
            if (workOrder.Id == 0)
            {
                TimeOut_Button.IsVisible = false;
                Delete_Button.IsVisible = false;
            }

            // A non-null TimeOut means the order is already closed, so closing it again is hidden.
            if (workOrder.TimeOut != null)
            {
                TimeOut_Button.IsVisible = false;
            }

            // For non-admins, Delete is always hidden, and a closed order is locked read-only by
            // leaving the page disabled.
            if (!Application.Current.Properties.ContainsKey("IsAdmin") || !Boolean.Parse(Application.Current.Properties["IsAdmin"].ToString()))
            {
                Delete_Button.IsVisible = false;
                if (workOrder.TimeOut != null)
                {
                    EnablePage(false);
                }
            }

            // Hides the busy indicator without touching control state, so a lock set above stays
            // in place.
            IsBusy.IsRunning = false;
        }

        private async void AddAttachment_Clicked(object sender, EventArgs e)
        {
            // Locked before the action sheet so nothing else can be started while the choice and
            // upload run.
            EnablePage(false);

            var workorder = this.BindingContext as Models.WorkOrder;
            // Any answer other than the two options, such as Cancel, skips both branches and only
            // re-enables the page.
            var action = await DisplayActionSheet("", "Cancel", null, "Take Photo", "Browse");
            if (action == "Take Photo") // Take photo button
            {
                // The media plugin is initialised before its capability flags are read.
                await Plugin.Media.CrossMedia.Current.Initialize();

                if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No Camera", ":( No camera available.", "OK");
                    EnablePage(true);
                    return;
                }

                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    CompressionQuality = 75
                });

                if (file != null)
                {
                    // An attachment must reference a stored order, so an unsaved order (Id 0) is
                    // posted first. The page is then rebound to the server's copy so later saves
                    // use its Id; a refused or failed save keeps the entries and uploads nothing.
                    if (workorder.Id == 0)
                    {
                        var newworkorder = await Save();
                        if (newworkorder == null)
                        {
                            EnablePage(true);
                            return;
                        }
                        this.BindingContext = newworkorder;
                        workorder = newworkorder;
                    }

                    // A fresh GUID gives each uploaded photo a distinct file name, which
                    // Handle_ItemTapped later uses to build its URL.
                    var attachment = new Attachment() { Name = Guid.NewGuid().ToString() + ".jpg", WorkOrder = workorder };

                    // The photo stream is posted together with the attachment's JSON, and the
                    // using block disposes it after the upload.
                    using (var stream = file.GetStream())
                    {
                        await App.RESTService.PostFile<Attachment>(stream, JsonConvert.SerializeObject(attachment));
                    }
                }
            }

            else if (action == "Browse") // Select photo button
            {
                await Plugin.Media.CrossMedia.Current.Initialize();

                if (!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Pick Photo", "Picking photo's is not supported", "OK");
                    EnablePage(true);
                    return;
                }

                var file = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                {
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    CompressionQuality = 75
                });

                // Upload photo after pick
                if (file != null)
                {
                    // Same save-first step as the camera branch, so picked photos also attach to a
                    // stored order.
                    if (workorder.Id == 0)
                    {
                        var newworkorder = await Save();
                        if (newworkorder == null)
                        {
                            EnablePage(true);
                            return;
                        }
                        this.BindingContext = newworkorder;
                        workorder = newworkorder;
                    }

                    var attachment = new Attachment() { Name = Guid.NewGuid().ToString() + ".jpg", WorkOrder = workorder };

                    using (var stream = file.GetStream())
                    {
                        await App.RESTService.PostFile<Attachment>(stream, JsonConvert.SerializeObject(attachment));
                    }
                }
            }

            // Reached after a finished upload, a missing file or Cancel.
            EnablePage(true);
        }

        private async void TimeOut_Clicked(object sender, EventArgs e)
        {
            EnablePage(false);

            // Closing asks first; answering No restores the page and changes nothing.
            var confirmation = await DisplayAlert("Are you sure?", "Are you sure you want to close this work order?", "Yes", "No");
            if (!confirmation)
            {
                EnablePage(true);
                return;
            }

            var workorder = this.BindingContext as Models.WorkOrder;
            // Related objects are cleared so the JSON body carries only the order's own fields.
            workorder.User = null;
            workorder.Vehicle = null;
            workorder.Company = null;

            // The timeOut=true query marks this put as the close request; the page is left
            // afterwards.
            await App.RESTService.Put<Models.WorkOrder>("api/WorkOrders/" + workorder.Id.ToString() + "?timeOut=true", JsonConvert.SerializeObject(workorder));

            EnablePage(true);
            await Navigation.PopAsync();
        }

        /// <summary>
        /// With a location entered it is passed to Services.GetDirections; an empty field only
        /// shows an alert.
        /// </summary>
        private async void Directions_Clicked(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(Location_Entry.Text))
            {
                Services.GetDirections(Location_Entry.Text);
            }
            else
            {
                await DisplayAlert("No Location", "No location has been saved for this work order!", "OK");
            }
        }

        /// <summary>
        /// Returns the server's copy of the order, or null when validation refuses it or the post
        /// or put returns nothing. On refusal the page is unlocked for correction.
        /// </summary>
        private async Task<Models.WorkOrder> Save()
        {
            EnablePage(false);

            var workorder = this.BindingContext as Models.WorkOrder;
            // Attachments and related objects are cleared before serialising; a new order's
            // vehicle and user go in the query string instead.
            workorder.Attachments = null;
            workorder.Company = null;
            workorder.User = null;
            workorder.Vehicle = null;

            // An empty location is allowed. Otherwise it must read "latitude, longitude" with
            // latitude up to 90 and longitude up to 180, signs and decimals optional. The example
            // 18.20683, -66.43679 passes, while 91, 0 fails because 91 matches neither the
            // [1-8]?\d form nor 90.
            if (!String.IsNullOrEmpty(Location_Entry.Text) && !Regex.IsMatch(Location_Entry.Text, @"^[-+]?([1-8]?\d(\.\d+)?|90(\.0+)?)\s*,\s*[-+]?(180(\.0+)?|((1[0-7]\d)|([1-9]?\d))(\.\d+)?)$"))
            {
                await DisplayAlert("Location", "The location has incorrect format. Ex. 18.20683, -66.43679", "OK");
                EnablePage(true);
                return null;
            }

            // Each set switch counts 1. Delivery plus Pickup gives 2 and is refused, while none
            // set gives 0 and is accepted.
            if ((workorder.Delivery ? 1 : 0) + (workorder.Pickup ? 1 : 0) + (workorder.Exchange ? 1 : 0) > 1) // Only one type of work order at a time
            {
                await DisplayAlert("Work Order Type", "You can select only one type of work order.", "OK");
                EnablePage(true);
                return null;
            }

            if (workorder.Id == 0) // New workorder
            {
                // The vehicle comes from the LastVehicle property and the user from UserId; both
                // must be stored before a new order is saved.
                var post = await App.RESTService.Post<Models.WorkOrder>("api/WorkOrders?VehicleId=" + Application.Current.Properties["LastVehicle"] + "&userId=" + Application.Current.Properties["UserId"].ToString(), JsonConvert.SerializeObject(workorder));
                if (post != null) // Successfull post
                {
                    return post;
                }
            }
            else
            {
                var update = await App.RESTService.Put<Models.WorkOrder>("api/WorkOrders/" + workorder.Id.ToString(), JsonConvert.SerializeObject(workorder));
                if (update != null) // Succesfull put
                {
                    return update;
                }
            }
            // Reached only when the post or put returned null.
            return null;
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            if (await Save() != null)
                await Navigation.PopAsync();
        }

        /// <summary>
        /// Asks for confirmation, deletes the order by Id and leaves the page.
        /// </summary>
        private async void Delete_Clicked(object sender, EventArgs e)
        {
            EnablePage(false);

            var confirmation = await DisplayAlert("Are you sure?", "Are you sure you want to delete this work order?", "Yes", "No");
            if (!confirmation)
            {
                EnablePage(true);
                return;
            }

            var workorder = this.BindingContext as Models.WorkOrder;

            await App.RESTService.Delete<object>("api/WorkOrders/" + workorder.Id);

            EnablePage(true);
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Opens the attachment in the device's handler, using the same name given when it was
        /// uploaded.
        /// </summary>
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            IsBusy.IsRunning = true;
            var attachment = e.Item as Attachment;
            Device.OpenUri(new Uri(Constants.apiUrl + "documents/" + attachment.Name));
            IsBusy.IsRunning = false;
        }

        async void AttachmentDelete_Clicked(System.Object sender, System.EventArgs e)
        {
            EnablePage(false);

            var confirmation = await DisplayAlert("Are you sure?", "Are you sure you want to delete this attachment?", "Yes", "No");
            if (!confirmation)
            {
                EnablePage(true);
                return;
            }

            // The tapped button's CommandParameter, as text, becomes the attachment path segment
            // of the delete request.
            var button = (Button)sender;

            await App.RESTService.Delete<object>("api/Attachments/" + button.CommandParameter.ToString());

            // The page is left after deleting instead of being unlocked.
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Locks or unlocks every input and button together, and runs the busy indicator only while
        /// locked.
        /// </summary>
        private void EnablePage(bool value)
        {
            WorkOrderNum_Entry.IsEnabled = value;
            Location_Entry.IsEnabled = value;
            Directions_Button.IsEnabled = value;
            Delivery_Switch.IsEnabled = value;
            Exchange_Switch.IsEnabled = value;
            Pickup_Switch.IsEnabled = value;
            Unsuccesfull_Switch.IsEnabled = value;
            Mission_Entry.IsEnabled = value;
            Notes_Entry.IsEnabled = value;
            AttachmentsList.IsEnabled = value;
            AddAttachment_Button.IsEnabled = value;
            TimeOut_Button.IsEnabled = value;
            Save_Button.IsEnabled = value;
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
