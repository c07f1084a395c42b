/*
 * Static helpers shared by the app's pages, all working through Application.Current. SelectVehicle
 * opens a barcode scanner, looks the scanned text up on the server and records the matching
 * vehicle's Id and the day in the app properties. GetUserInfo fetches the signed-in user's account
 * details into those properties, including LastAgreeDate, which AgreementUpToDate later compares
 * with Constants.LastAgreement. DoIHaveInternet reports connectivity, and GetDirections hands
 * coordinates to the platform's map app.
 */
using BelnoLin.Models;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace BelnoLin
{
    class Services
    {
        public static async void SelectVehicle()
        {
            var scanPage = new ZXingScannerPage();   
            scanPage.OnScanResult += async (result) =>
            {
                // Scanning stops while the lookup runs, so further reads of the same code do not
                // start parallel requests.
                scanPage.IsScanning = false;

                // The scanned text goes into the query string URL-encoded.
                Vehicle vehicle = await App.RESTService.Get<Vehicle>("api/Vehicles/GetVehicleByQR?id=" + WebUtility.UrlEncode(result.Text));
                if (vehicle != null)
                {
                    Application.Current.Properties["LastVehicle"] = vehicle.Id;
                    // The date is kept as culture-formatted short-date text, not as a DateTime.
                    Application.Current.Properties["LastVehicleDate"] = DateTime.Now.ToShortDateString();
                    await Application.Current.SavePropertiesAsync();
                    

                    // Navigation is marshalled to the UI thread because the scan handler is not
                    // guaranteed to run there.
                    Device.BeginInvokeOnMainThread(() => {
                        Application.Current.MainPage.Navigation.PopAsync();
                    });                    
                }
                else
                {
                    // Scanning starts again once the alert is closed, so another code can be read.
                    Device.BeginInvokeOnMainThread(async () => {
                        await Application.Current.MainPage.DisplayAlert("Invalid Barcode", "Barcode # " + result.Text + " is not valid.", "OK");
                        scanPage.IsScanning = true;
                    });
                }
            };
            // The scanner page is pushed, so a valid code pops it and returns to the caller; an
            // invalid code keeps it open.
            await Application.Current.MainPage.Navigation.PushAsync(scanPage);
        }
        public static bool AgreementUpToDate()
        {
            if (Application.Current.Properties.ContainsKey("LastAgreeDate"))
            {
                // The "as DateTime?" casts give null for any value that is not a DateTime, so a
                // stored string or other type makes the method return false.
                if ((Application.Current.Properties["LastAgreeDate"] as DateTime?) != null)
                {
                    // The comparison is strict: an agreement dated exactly at
                    // Constants.LastAgreement is not up to date.
                    if ((Application.Current.Properties["LastAgreeDate"] as DateTime?) > Constants.LastAgreement)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        public static async Task<bool> GetUserInfo()
        {
            UserInfo result = await App.RESTService.Get<UserInfo>("api/account/userinfo/");
            // A null response leaves every stored user property unchanged.
            if (result == null)
            {
                return false;
            }
            Application.Current.Properties["LastAgreeDate"] = result.LastAgreeDate;
            Application.Current.Properties["UserId"] = result.Id;
            Application.Current.Properties["UserName"] = result.UserName;
            Application.Current.Properties["UserEmail"] = result.Email;
            Application.Current.Properties["IsAdmin"] = result.Admin;
            await Application.Current.SavePropertiesAsync();
            return true;
        }
        public static bool DoIHaveInternet()
        {
            if (CrossConnectivity.IsSupported)
            {
                return CrossConnectivity.Current.IsConnected;
            }
            // Where the connectivity plugin is unsupported, the device is assumed to be online.
            return true;
        }
        public static void GetDirections(string coordinates)
        {
            // Only iOS and Android open anything; on any other platform the call does nothing.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    // For example, "51.5, -0.1" is encoded as "51.5%2C+-0.1" before being appended
                    // to the query.
                    Device.OpenUri(new Uri(string.Format("http://maps.apple.com/?q={0}", WebUtility.UrlEncode(coordinates))));
                    break;
                case Device.Android:
                    Device.OpenUri(new Uri(string.Format("geo:0,0?q={0}", WebUtility.UrlEncode(coordinates))));
                    break;
            }
        }
    }
}
