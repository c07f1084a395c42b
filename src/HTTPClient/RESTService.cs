/*
 * Sends API requests through one HttpClient and turns the responses into typed objects. Each
 * public method first checks connectivity. When offline, it queues an error alert on the main
 * thread and returns null, or simply returns for the void method. The authorized calls read a
 * bearer token from Application.Current.Properties["Token"], so the token must be stored there
 * before Get, Post, Put, Delete or PostFile run. Each response is read as text and deserialized by
 * Json.NET into the caller's type T. GenerateReport works differently: it builds a report URL and
 * hands it to the device to open, without using the client.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Net.Http.Headers;
using BelnoLin.Models;

namespace BelnoLin.HTTPClient
{
    /// <summary>
    /// Wraps one shared HttpClient for every API call, so the Authorization default header set in
    /// one call stays on the client for the next. The Accept header is set once, here.
    /// </summary>
    public class RESTService
    {
        HttpClient client;
        public RESTService()
        {
            client = new HttpClient();
            // 300 seconds is five minutes per request. HttpClient cancels a request that runs
            // longer with a TaskCanceledException.
            client.Timeout = TimeSpan.FromSeconds(300);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// Uploads a file as multipart form data. The file name and the owner it is linked to come
        /// from the Attachment described in jsonstring.
        /// </summary>
        public async Task<T> PostFile<T>(System.IO.Stream filedata, string jsonstring) where T : class
        {
            // The alert is queued without awaiting it, so the caller gets null at once and must
            // handle a null result.
            if (Services.DoIHaveInternet() == false)
            {
                Device.BeginInvokeOnMainThread(() => {
                    Application.Current.MainPage.DisplayAlert("Error", "No internet connection available!", "OK");
                });

                return null;
            }

            byte[] buffer;
            // Copies the whole stream into memory, starting from its current position, so it can
            // be sent as one byte array. filedata is not disposed here and stays owned by the
            // caller.
            using (var memoryStream = new MemoryStream())
            {
                filedata.CopyTo(memoryStream);
                buffer = memoryStream.ToArray();
            }

            Attachment attachment = JsonConvert.DeserializeObject<Attachment>(jsonstring);

            // A missing "Token" entry makes the Properties dictionary indexer throw
            // KeyNotFoundException.
            string token = Application.Current.Properties["Token"].ToString();

            var formData = new MultipartFormDataContent();
            // attachment.Name becomes the file name of the "file" form part.
            formData.Add(new ByteArrayContent(buffer), "file", attachment.Name);

            // At most one owner id is sent, checked in the order WorkOrder, Vehicle, User, Defect.
            // For example, JSON with both Vehicle and User set sends only VehicleId. With none of
            // the four set, only the file part goes out.
            if (attachment.WorkOrder != null)
            {
                formData.Add(new StringContent(attachment.WorkOrder.Id.ToString()), "WorkOrderId");
            }
            else if (attachment.Vehicle != null)
            {
                formData.Add(new StringContent(attachment.Vehicle.Id.ToString()), "VehicleId");
            }
            else if (attachment.User != null)
            {
                formData.Add(new StringContent(attachment.User.Id.ToString()), "UserId");
            }
            else if (attachment.Defect != null)
            {
                formData.Add(new StringContent(attachment.Defect.Id.ToString()), "DefectId");
            }

            // The header is set on the shared client, so this token stays on any later request
            // made through this instance.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            HttpResponseMessage response = await client.PostAsync(Constants.apiUrl + "api/Attachments", formData);
            var responseString = response.Content.ReadAsStringAsync().Result;
            return JsonConvert.DeserializeObject<T>(responseString);
        }
        /// <summary>
        /// Opens a server-generated PDF for the given date range through Device.OpenUri. The
        /// request does not go through the HttpClient, so no bearer header is attached.
        /// </summary>
        public void GenerateReport(string type, DateTime from, DateTime to)
        {
            if (Services.DoIHaveInternet() == false)
            {
                Device.BeginInvokeOnMainThread(() => {
                    Application.Current.MainPage.DisplayAlert("Error", "No internet connection available!", "OK");
                });

                return;
            }
            string url = "";
            // type must equal one of three exact, case-sensitive labels. Any other value shows an
            // error alert and opens nothing.
            if (type == "Inspections List")
            {

                // ToShortDateString formats the dates for the query string, so their text follows
                // the current culture.
                url = Constants.apiUrl + "Reports/InspectionsListGeneratePdf?from=" + from.ToShortDateString() + "&to=" + to.ToShortDateString();
            }
            else if (type == "Inspections")
            {
                url = Constants.apiUrl + "Reports/InspectionsGeneratePdf?from=" + from.ToShortDateString() + "&to=" + to.ToShortDateString();
            }
            else if (type == "Timesheet")
            {
                // For example, "Timesheet" yields apiUrl + "Reports/TimesheetGeneratePdf?from=" +
                // the short from date + "&to=" + the short to date.
                url = Constants.apiUrl + "Reports/TimesheetGeneratePdf?from=" + from.ToShortDateString() + "&to=" + to.ToShortDateString();
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => {
                    Application.Current.MainPage.DisplayAlert("Error", "Something went wrong generating the report!", "OK");
                });

                return;
            }

            Device.OpenUri(new Uri(url));
        }

        /// <summary>
        /// Requests a token using the password grant. username, password and grant_type are sent as
        /// a URL-encoded form to apiUrl + "token", and the JSON reply is deserialized into T. This
        /// method sets no Authorization header itself.
        /// </summary>
        public async Task<T> PostAuthorize<T>(string username, string password) where T : class
        {
            if (Services.DoIHaveInternet() == false)
            {
                Device.BeginInvokeOnMainThread(() => {
                    Application.Current.MainPage.DisplayAlert("Error", "No internet connection available!", "OK");
                });

                return null;
            }


            List<KeyValuePair<string, string>> lstparms = new List<KeyValuePair<string, string>>();
            lstparms.Add(new KeyValuePair<string, string>("username", username));
            lstparms.Add(new KeyValuePair<string, string>("password", password));
            lstparms.Add(new KeyValuePair<string, string>("grant_type", "password"));
            HttpResponseMessage response = await client.PostAsync(Constants.apiUrl + "token", new FormUrlEncodedContent(lstparms));
            var responseString = response.Content.ReadAsStringAsync().Result;
            return JsonConvert.DeserializeObject<T>(responseString);
        }

        /// <summary>
        /// Sends jsonstring unchanged as a UTF-8 application/json body. url is appended to
        /// Constants.apiUrl with no separator added, so it must already be relative in the form the
        /// server expects.
        /// </summary>
        public async Task<T> Post<T>(string url, string jsonstring) where T : class
        {
            if (Services.DoIHaveInternet() == false)
            {
                Device.BeginInvokeOnMainThread(() => {
                    Application.Current.MainPage.DisplayAlert("Error", "No internet connection available!", "OK");
                });

                return null;
            }

            // Post, Put, Delete and Get all overwrite the shared Authorization header with the
            // stored token before sending.
            string token = Application.Current.Properties["Token"].ToString();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            HttpResponseMessage response = await client.PostAsync(Constants.apiUrl + url, new StringContent(jsonstring, System.Text.Encoding.UTF8, "application/json"));
            var responseString = response.Content.ReadAsStringAsync().Result;
            return JsonConvert.DeserializeObject<T>(responseString);
        }

        /// <summary>
        /// Follows the same flow as Post but uses the PUT verb.
        /// </summary>
        public async Task<T> Put<T>(string url, string jsonstring) where T : class
        {
            if (Services.DoIHaveInternet() == false)
            {
                Device.BeginInvokeOnMainThread(() => {
                    Application.Current.MainPage.DisplayAlert("Error", "No internet connection available!", "OK");
                });

                return null;
            }
            string token = Application.Current.Properties["Token"].ToString();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            HttpResponseMessage response = await client.PutAsync(Constants.apiUrl + url, new StringContent(jsonstring, System.Text.Encoding.UTF8, "application/json"));
            var responseString = response.Content.ReadAsStringAsync().Result;

            return JsonConvert.DeserializeObject<T>(responseString);
        }

        /// <summary>
        /// Sends a DELETE with no request body. The response body is still deserialized into T.
        /// </summary>
        public async Task<T> Delete<T>(string url) where T : class
        {
            if (Services.DoIHaveInternet() == false)
            {
                Device.BeginInvokeOnMainThread(() => {
                    Application.Current.MainPage.DisplayAlert("Error", "No internet connection available!", "OK");
                });

                return null;
            }
            string token = Application.Current.Properties["Token"].ToString();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            HttpResponseMessage response = await client.DeleteAsync(Constants.apiUrl + url);
            var responseString = response.Content.ReadAsStringAsync().Result;

            return JsonConvert.DeserializeObject<T>(responseString);
        }

        /// <summary>
        /// Sends a GET to apiUrl + url and returns the body deserialized into T.
        /// </summary>
        public async Task<T> Get<T>(string url) where T : class
        {
            if (Services.DoIHaveInternet() == false)
            {
                Device.BeginInvokeOnMainThread(() => {
                    Application.Current.MainPage.DisplayAlert("Error", "No internet connection available!", "OK");
                });

                return null;
            }
            string token = Application.Current.Properties["Token"].ToString();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            HttpResponseMessage modelResponse = await client.GetAsync(Constants.apiUrl + url);
            var modelResponseString = modelResponse.Content.ReadAsStringAsync().Result;

            return JsonConvert.DeserializeObject<T>(modelResponseString);
        }
    }
}
