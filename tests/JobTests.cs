using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace Tests
{
    /// <summary>One test a job, driving the app through the phone against the server.</summary>
    public class JobTests
    {
        /// <summary>
        /// Plate and Vin are built from the QR code, so vehicles with different codes stay
        /// distinct; "QR-1" gives Plate "P-QR-1" and Vin "V-QR-1". Model, year and colour are
        /// fixed, so searches tell vehicles apart by make or code.
        /// </summary>
        static object Vehicle(string make, string qr) =>
            new { Make = make, Model = "Hilux", Year = 2020, Color = "Red", Plate = "P-" + qr, Vin = "V-" + qr, QRCode = qr };

        /// <summary>
        /// Keeps only the lines that Screen.Print writes for list items. A page with 25 list rows
        /// therefore gives 25, whatever else the page prints.
        /// </summary>
        internal static string[] Rows(string output) => output.Split('\n').Where(l => l.StartsWith("ROW ")).ToArray();

        /// <summary>
        /// Reads the server directly, bypassing the app. The search text is appended as it is, and
        /// a limit of 100 covers the 27 inspections that InspectionsAdmin posts.
        /// </summary>
        static JsonArray Inspections(Session s, string search = "") => s.Get("api/Inspections/Limited/?offset=0&limit=100&search=" + search).AsArray();

        /// <summary>
        /// Reads the work orders straight from the server, with no search, so the tests can check
        /// what the app saved.
        /// </summary>
        static JsonArray WorkOrders(Session s) => s.Get("api/WorkOrders/Limited/?offset=0&limit=100&search=").AsArray();

        [Fact]
        public void SignIn()
        {
            using var s = new Session();
            // A wrong password has to raise the Login Failed alert. Each alert must then be
            // answered before the next command, as the answer OK lines show.
            Assert.Contains("ALERT Login Failed", s.Run("type UserNm_Entry admin", "type Password_Entry wrong", "tap SignIn_Button"));
            s.Run("answer OK", "offline", "type Password_Entry admin123");
            // With the connectivity stub set offline, signing in has to stop with the no-internet
            // alert.
            Assert.Contains("ALERT Error: No internet connection available!", s.Run("tap SignIn_Button"));
            s.Run("answer OK", "online");
            // A first successful sign-in as admin lands on the agreement page, not the main menu.
            Assert.Contains("PAGE AgreementPage", s.Run("tap SignIn_Button", "screen"));
            // Signing in has to leave a non-empty Token in the phone's saved properties JSON.
            Assert.False(string.IsNullOrEmpty(JsonNode.Parse(File.ReadAllText(s.Properties))["Token"]?.ToString()));
        }

        [Fact]
        public void ResumeSavedSignIn()
        {
            using var s = new Session();
            s.SignIn();
            // Restart keeps the properties file, so the saved token alone must bring the app to
            // the main menu. Started holds the output printed while the app starts.
            s.Restart();
            Assert.Contains("ALERT No vehicle selected", s.Started);
            Assert.Contains("PAGE MainMenuPage", s.Run("screen"));

            var properties = JsonNode.Parse(File.ReadAllText(s.Properties));
            // Moves TokenExpires one minute into the past, written in the RFC 1123 "R" form. The
            // next start must then treat the saved sign-in as expired and show the login page.
            properties["TokenExpires"] = DateTime.UtcNow.AddMinutes(-1).ToString("R");
            File.WriteAllText(s.Properties, properties.ToJsonString());
            s.Restart();
            Assert.Contains("PAGE LoginPage", s.Run("screen"));
        }

        [Fact]
        public void AcceptAgreement()
        {
            using var s = new Session();
            // Registers a second user through the API, so this account has no recorded agreement
            // yet.
            s.Post("api/Account/Register", new { UserName = "driver1", Password = "secret1", Enabled = true });
            s.Run("type UserNm_Entry driver1", "type Password_Entry secret1", "tap SignIn_Button");
            Assert.Contains("PAGE AgreementPage", s.Run("screen"));
            // Agreeing while offline has to leave the app on the agreement page once the alert is
            // answered.
            Assert.Contains("PAGE AgreementPage", s.Run("offline", "tap Agree_Button", "answer OK", "online", "screen"));
            Assert.Contains("ALERT No vehicle selected", s.Run("tap Agree_Button"));
            Assert.Contains("PAGE MainMenuPage", s.Run("screen"));
            // The server has to record LastAgreeDate for the user. It is read with driver1's own
            // credentials.
            Assert.NotNull(s.Api(HttpMethod.Get, "api/account/userinfo", user: "driver1", password: "secret1")["LastAgreeDate"]);

            // The pending vehicle alert is answered No before Logout. Signing in again must skip
            // the agreement because one is now on record.
            s.Run("answer No", "tap Logout", "type UserNm_Entry driver1", "type Password_Entry secret1", "tap SignIn_Button");
            Assert.Contains("PAGE MainMenuPage", s.Run("screen"));
        }

        [Fact]
        public void LogOut()
        {
            using var s = new Session();
            s.SignIn();
            // The menu's pending alert is answered No, and then Logout must return to the login
            // page.
            Assert.Contains("PAGE LoginPage", s.Run("answer No", "tap Logout", "screen"));
            var properties = JsonNode.Parse(File.ReadAllText(s.Properties)).AsObject();
            // Each session key has to be removed from the properties file, not just emptied, since
            // ContainsKey is checked.
            foreach (var key in new[] { "Token", "TokenExpires", "UserId", "UserName", "UserEmail", "IsAdmin" })
                Assert.False(properties.ContainsKey(key), key);
        }

        [Fact]
        public void SelectVehicleByQrCode()
        {
            using var s = new Session();
            // The code holds a space, an '&' and a '#', which carry meaning in a URL. The match
            // below succeeds only if the app sends the code to the server intact.
            var vehicle = s.Post("api/Vehicles", Vehicle("Toyota", "QR 1&A#2"));
            s.SignIn();
            // An unknown code raises the Invalid Barcode alert, which quotes the scanned text.
            // After the alert is answered, back is needed before another scan.
            Assert.Contains("ALERT Invalid Barcode: Barcode # QR-9 is not valid.", s.SelectVehicle("QR-9"));
            s.Run("answer OK", "back");
            // Selecting a vehicle that has no inspection prompts Inspection Needed.
            Assert.Contains("ALERT Inspection Needed!", s.SelectVehicle("QR 1&A#2"));
            var screen = s.Run("screen");
            Assert.Contains("PAGE MainMenuPage", screen);
            // The labels must show the vehicle's fields in layout order, each on its own line,
            // with the plate keeping the special characters.
            Assert.Contains("Make_Label = Toyota\nModel_Label = Hilux\nYear_Label = 2020\nColor_Label = Red\nPlate_Label = P-QR 1&A#2", screen);

            // A vehicle deleted since it was scanned: the menu appears again without it.
            s.Api(HttpMethod.Delete, "api/Vehicles/" + vehicle["Id"]);
            Assert.Contains("PAGE MainMenuPage", s.Run("answer No", "tap Reports", "back", "screen"));
        }

        [Fact]
        public void DriverMainMenu()
        {
            using var s = new Session();
            s.Post("api/Vehicles", Vehicle("Toyota", "QR-1"));
            s.Post("api/Account/Register", new { UserName = "driver1", Password = "secret1", Enabled = true });
            s.SignIn("driver1", "secret1");
            Assert.Contains("ALERT Inspection Needed!", s.SelectVehicle("QR-1"));
            var screen = s.Run("screen");
            // For a non-admin the Work Orders button is shown but disabled until an inspection is
            // saved.
            Assert.Contains("WorkOrders_Button = Work Orders [disabled]", screen);
            // Views that the app hides never appear, because Screen.Views skips invisible elements
            // and everything under them.
            Assert.DoesNotContain("Inspections_Button", screen);
            Assert.DoesNotContain("Users_Button", screen);

            // Answering Yes opens the new inspection form. The shared Session.PassAll commands run
            // between entering miles and saving.
            s.Run(new[] { "answer Yes", "gps 18.2, -66.4", "type Miles_Entry 500" }.Concat(Session.PassAll).Append("tap Save").ToArray());
            screen = s.Run("screen");
            Assert.Contains("PAGE MainMenuPage", screen);
            // The trailing newline proves no " [disabled]" suffix follows: "Work Orders
            // [disabled]" would fail this check.
            Assert.Contains("WorkOrders_Button = Work Orders\n", screen);
        }

        [Fact]
        public void NewInspection()
        {
            using var s = new Session();
            var vehicle = s.Post("api/Vehicles", Vehicle("Toyota", "QR-1"));
            s.SignIn();
            s.SelectVehicle("QR-1");
            Assert.Contains("PAGE NewInspectionPage", s.Run("answer Yes", "screen"));
            // Miles must parse as a number, so "12a" raises Error Miles.
            Assert.Contains("ALERT Error Miles", s.Run("type Miles_Entry 12a", "tap Save"));
            // With the permission stub set to denied, saving must fail with Location Denied, as
            // the next line checks.
            s.Run(new[] { "answer OK", "type Miles_Entry 1200", "permission denied" }.Concat(Session.PassAll).ToArray());
            Assert.Contains("ALERT Location Denied", s.Run("tap Save"));
            // The save runs through RunWithDecimalComma. The server must still receive miles 1200
            // and the Location "18.2, -66.4" exactly as checked below.
            var output = s.RunWithDecimalComma("answer OK", "permission granted", "gps 18.2, -66.4", "tap Save", "screen");
            Assert.Contains("PAGE MainMenuPage", output);
            Assert.DoesNotContain("Inspection Needed!", output);

            // Only one inspection may exist, which shows that the earlier failed saves stored
            // nothing.
            var inspection = Assert.Single(Inspections(s));
            Assert.Equal(1200, (int)inspection["Miles"]);
            Assert.Equal("18.2, -66.4", (string)inspection["Location"]);
            Assert.Equal((int)vehicle["Id"], (int)inspection["Vehicle"]["Id"]);
        }

        [Fact]
        public void DefectReport()
        {
            using var s = new Session();
            s.Post("api/Vehicles", Vehicle("Toyota", "QR-1"));
            s.SignIn();
            s.SelectVehicle("QR-1");
            // Session.PassAll without its last command leaves one item unpassed. The save is tried
            // offline first.
            s.Run(new[] { "answer Yes", "gps 18.2, -66.4", "type Miles_Entry 1200" }.Concat(Session.PassAll.SkipLast(1)).Append("offline").Append("tap Save").ToArray());
            Assert.Contains("PAGE NewInspectionPage", s.Run("answer OK", "online", "screen"));
            // With an item unpassed, a successful save opens the defect form instead of going back
            // to the menu.
            Assert.Contains("PAGE NewDefectPage", s.Run("tap Save", "screen"));
            Assert.Contains("PAGE NewDefectPage", s.Run("toggle Ruidos_Switch on", "type Notes_Entry mirror broken", "offline", "tap Save_Button", "answer OK", "online", "screen"));
            // Saving the defect online returns to the main menu.
            Assert.Contains("PAGE MainMenuPage", s.RunWithDecimalComma("tap Save_Button", "screen"));

            var inspection = Assert.Single(Inspections(s));
            // The inspection must point at the saved defect, both by Defect_Id and by the nested
            // Defect.
            var defectId = (int)inspection["Defect_Id"];
            Assert.Equal(defectId, (int)inspection["Defect"]["Id"]);
            Assert.True((bool)inspection["Defect"]["Ruidos"]);
            Assert.Equal("mirror broken", (string)inspection["Defect"]["Notes"]);
            // The defect's Location has to match the GPS fix set for the inspection.
            Assert.Equal("18.2, -66.4", (string)inspection["Defect"]["Location"]);

            // Reopening the inspection from the admin list has to show the saved defect, switch
            // state included.
            s.Run("tap Inspections", "row 1", "tap See Defects");
            Assert.Contains("Ruidos_Switch = on", s.Run("screen"));
            Assert.Contains("PAGE NewDefectPage", s.Run("toggle Humeando_Switch on", "offline", "tap Save_Button", "answer OK", "online", "screen"));
            // Editing the defect returns to the inspection form instead of the main menu.
            Assert.Contains("PAGE NewInspectionPage", s.Run("tap Save_Button", "screen"));
            inspection = Assert.Single(Inspections(s));
            // The Defect_Id is unchanged, so the edit updated the existing defect instead of
            // adding a second one.
            Assert.Equal(defectId, (int)inspection["Defect_Id"]);
            Assert.True((bool)inspection["Defect"]["Humeando"]);
        }

        [Fact]
        public void InspectionsAdmin()
        {
            using var s = new Session();
            var paged = (int)s.Post("api/Vehicles", Vehicle("Pagemake", "QR-1"))["Id"];
            var other = (int)s.Post("api/Vehicles", Vehicle("Othermake", "QR-2"))["Id"];
            // Posts 26 inspections for one vehicle and one for another, 27 in all, so the list
            // needs a second page.
            for (int i = 0; i < 26; i++)
                s.Post($"api/Inspections?vehicleId={paged}&userId={s.AdminId}", new { Miles = i, Luces = true });
            s.Post($"api/Inspections?vehicleId={other}&userId={s.AdminId}", new { Miles = 5, Luces = true });
            s.SignIn();

            var page = s.Run("answer No", "tap Inspections", "screen");
            // The first page holds 25 rows, with Next enabled and Previous disabled. The second
            // page holds the remaining 2 (27 - 25).
            Assert.Equal(25, Rows(page).Length);
            Assert.Contains("NextPage_Button = Next\n", page);
            Assert.Contains("PreviousPage_Button = Previous [disabled]", page);
            page = s.Run("tap Next", "screen");
            Assert.Equal(2, Rows(page).Length);
            Assert.Contains("NextPage_Button = Next [disabled]", page);
            Assert.Equal(25, Rows(s.Run("tap Previous", "screen")).Length);

            // The lowercase search "othermake" has to find the vehicle made "Othermake", matching
            // only its single inspection.
            page = s.Run("type SearchBar_Entry othermake", "search SearchBar_Entry", "screen");
            Assert.Contains("ROW 1: Admin", Assert.Single(Rows(page)));
            Assert.Contains("Miles_Entry = 5", s.Run("row 1", "screen"));
            // Editing the found inspection: the offline save keeps the form, and the online save
            // returns to the filtered list.
            Assert.Contains("PAGE NewInspectionPage", s.Run("type Miles_Entry 777", "offline", "tap Save", "answer OK", "online", "screen"));
            Assert.Contains("PAGE InspectionsPage", s.Run("tap Save", "screen"));
            Assert.Equal(777, (int)Assert.Single(Inspections(s, "othermake"))["Miles"]);

            // Deleting has to remove only the edited inspection, leaving the 26 for the other
            // vehicle.
            s.Run("row 1", "tap Delete Inspection", "answer Yes");
            Assert.Empty(Inspections(s, "othermake"));
            Assert.Equal(26, Inspections(s).Count);
        }

        [Fact]
        public void WorkOrdersList()
        {
            using var s = new Session();
            var vehicle = (int)s.Post("api/Vehicles", Vehicle("Toyota", "QR-1"))["Id"];
            // 25 plus one more work order gives 26, one more than fits on the first page.
            for (int i = 1; i <= 25; i++)
                s.Post($"api/WorkOrders?VehicleId={vehicle}&userId={s.AdminId}", new { Number = "WO-" + i });
            s.Post($"api/WorkOrders?VehicleId={vehicle}&userId={s.AdminId}", new { Number = "WO-99", Notes = "fragile load, O&M" });
            s.SignIn();

            var page = s.Run("answer No", "tap Work Orders", "screen");
            Assert.Equal(25, Rows(page).Length);
            page = s.Run("tap Next", "screen");
            // The second page shows only the single leftover order, with Next disabled and
            // Previous enabled.
            Assert.Single(Rows(page));
            Assert.Contains("NextPage_Button = Next [disabled]", page);
            Assert.Contains("PreviousPage_Button = Previous\n", page);
            Assert.Equal(25, Rows(s.Run("tap Previous", "screen")).Length);

            // The search has to match notes text, not only the order number. "O&M" also checks
            // that the '&' reaches the server inside the search term.
            page = s.Run("type SearchBar_Entry fragile", "search SearchBar_Entry", "screen");
            Assert.Contains("WO#: WO-99", Assert.Single(Rows(page)));
            Assert.Contains("WO#: WO-99", Assert.Single(Rows(s.Run("type SearchBar_Entry O&M", "search SearchBar_Entry", "screen"))));
            page = s.Run("row 1", "screen");
            Assert.Contains("PAGE EditWorkOrderPage", page);
            Assert.Contains("WorkOrderNum_Entry = WO-99", page);
        }

        [Fact]
        public void EditWorkOrder()
        {
            using var s = new Session();
            var vehicle = (int)s.Post("api/Vehicles", Vehicle("Toyota", "QR-1"))["Id"];
            s.SignIn();
            s.SelectVehicle("QR-1");
            s.Run("answer No", "tap Work Orders", "tap New Work Order", "type WorkOrderNum_Entry WO-500");
            var photo = Path.GetTempFileName();
            // Latitude 91 is out of range. Asking to attach a photo to the unsaved order has to
            // raise the Location alert, and the typed number must survive it.
            Assert.Contains("ALERT Location", s.Run("type Location_Entry 91, 0", "photo " + photo, "tap Add Attachment", "answer Take Photo"));
            Assert.Contains("WorkOrderNum_Entry = WO-500", s.Run("answer OK", "screen"));
            // The temporary photo file is removed here; the Location alert stops the attachment
            // before any upload.
            File.Delete(photo);
            Assert.Contains("ALERT Location", s.Run("tap Save Work Order"));
            s.Run("answer OK", "type Location_Entry 18.2, -66.4", "toggle Delivery_Switch on", "toggle Pickup_Switch on");
            // Delivery and Pickup both on is refused, so an order needs exactly one type.
            Assert.Contains("ALERT Work Order Type", s.Run("tap Save Work Order"));
            // With Pickup off, the save returns to the list, and the row names the order and its
            // type.
            Assert.Contains("ROW 1: WO#: WO-500 - Delivery", s.Run("answer OK", "toggle Pickup_Switch off", "tap Save Work Order", "screen"));
            var order = Assert.Single(WorkOrders(s));
            // The new order is tied to the vehicle chosen by scanning at the start.
            Assert.Equal(vehicle, (int)order["Vehicle"]["Id"]);
            Assert.Equal("18.2, -66.4", (string)order["Location"]);

            s.Run("row 1", "type Notes_Entry gate code", "tap Save Work Order");
            Assert.Equal("gate code", (string)Assert.Single(WorkOrders(s))["Notes"]);
            // Time Out, confirmed with Yes, has to set the order's TimeOut on the server.
            s.Run("row 1", "tap Time Out", "answer Yes");
            Assert.NotNull(Assert.Single(WorkOrders(s))["TimeOut"]);
            Assert.Contains("PAGE WorkOrdersPage", s.Run("row 1", "tap Delete Work Order", "answer Yes", "screen"));
            Assert.Empty(WorkOrders(s));
        }

        [Fact]
        public void WorkOrderAttachments()
        {
            using var s = new Session();
            var vehicle = (int)s.Post("api/Vehicles", Vehicle("Toyota", "QR-1"))["Id"];
            s.Post($"api/WorkOrders?VehicleId={vehicle}&userId={s.AdminId}", new { Number = "WO-1" });
            var photo = Path.GetTempFileName();
            // The photo stub opens this file as the camera picture, so the upload carries exactly
            // these five bytes.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 1, 2, 3 });
            s.SignIn();
            // Add Attachment offers a sheet with three choices, and Take Photo returns the file
            // named by the photo command.
            Assert.Contains("SHEET : [Take Photo | Browse | Cancel]", s.Run("answer No", "tap Work Orders", "row 1", "tap Add Attachment"));
            s.Run("photo " + photo, "answer Take Photo");
            var name = (string)Assert.Single(Assert.Single(WorkOrders(s))["Attachments"].AsArray())["Name"];
            // The server keeps the attachment under the name it returns. Fetching documents/ plus
            // that name must give back the same bytes.
            Assert.Equal(File.ReadAllBytes(photo), new HttpClient().GetByteArrayAsync(s.Url + "documents/" + name).Result);

            // Going back and reopening the order lists the attachment as a row. Tapping that row
            // opens its documents URL.
            Assert.Contains("ROW 1: Added:", s.Run("back", "row 1", "screen"));
            Assert.Contains($"OPEN {s.Url}documents/{name}", s.Run("row 1"));
            // The row's Delete action, confirmed with Yes, has to remove the attachment on the
            // server.
            s.Run("row 1 Delete", "answer Yes");
            Assert.Empty(Assert.Single(WorkOrders(s))["Attachments"].AsArray());
            File.Delete(photo);
        }

        [Fact]
        public void VehiclesAdmin()
        {
            using var s = new Session();
            s.Post("api/Vehicles", Vehicle("Ford", "QR-F"));
            s.SignIn();
            s.Run("answer No", "tap Vehicles", "search SearchBar_Entry", "tap New Vehicle", "type Make_Entry Toyota", "type Model_Entry Hilux");
            Assert.Contains("ALERT Error Year", s.Run("tap Save Vehicle"));
            // Scan QR Code opens the scanner page, and "scan QR-T" hands that text to
            // ZXingScannerPage.RaiseScanResult, which must fill QR_Entry.
            s.Run("answer OK", "type Year_Entry 2020", "type Color_Entry Red", "type Plate_Entry XYZ789", "tap Scan QR Code", "scan QR-T");
            Assert.Contains("QR_Entry = QR-T", s.Run("screen"));
            Assert.Contains("PAGE NewVehiclePage", s.Run("offline", "tap Save Vehicle", "answer OK", "online", "screen"));
            // After the online save the list shows two rows, the posted Ford and the new vehicle.
            Assert.Equal(2, Rows(s.Run("tap Save Vehicle", "screen")).Length);
            Assert.Contains(s.Get("api/Vehicles").AsArray(), v => (string)v["QRCode"] == "QR-T" && (int)v["Year"] == 2020);

            // The search "toy" has to match the make Toyota regardless of case. The row shows
            // make, model, year and colour.
            var page = s.Run("type SearchBar_Entry toy", "search SearchBar_Entry", "screen");
            Assert.Contains("ROW 1: Toyota Hilux 2020 Red", Assert.Single(Rows(page)));
            // Scanning from the list page filters it to the vehicle with that QR code.
            page = s.Run("tap Scan QR Code", "scan QR-F", "screen");
            Assert.Contains("ROW 1: Ford", Assert.Single(Rows(page)));

            Assert.Contains("PAGE EditVehiclePage", s.Run("row 1", "type Color_Entry Blue", "offline", "tap Save Vehicle", "answer OK", "online", "screen"));
            s.Run("tap Save Vehicle");
            Assert.Contains(s.Get("api/Vehicles").AsArray(), v => (string)v["Make"] == "Ford" && (string)v["Color"] == "Blue");
            // Delete Vehicle goes back to the list without any answer command, and only the Toyota
            // is left on the server.
            Assert.Contains("PAGE VehiclesPage", s.Run("row 1", "tap Delete Vehicle", "screen"));
            Assert.Equal("Toyota", (string)Assert.Single(s.Get("api/Vehicles").AsArray())["Make"]);
        }

        [Fact]
        public void UsersAdmin()
        {
            using var s = new Session();
            s.SignIn();
            s.Run("answer No", "tap Users", "tap Add new user");
            // The short user name "abc" and, after it, the short password "abc" are each refused
            // with their own alert.
            Assert.Contains("ALERT Error in user name!", s.Run("type UserName_Entry abc", "tap Save User"));
            Assert.Contains("ALERT Error in password!", s.Run("answer OK", "type UserName_Entry driver1", "type Password_Entry abc", "tap Save User"));
            s.Run("answer OK", "type Password_Entry secret1", "type Name_Entry Dan", "type LastName_Entry Driver", "toggle Enabled_Switch on");
            Assert.Contains("PAGE NewUserPage", s.Run("offline", "tap Save User", "answer OK", "online", "screen"));
            var page = s.Run("tap Save User", "screen");
            // The new user appears as the second row, after the admin account.
            Assert.Contains("ROW 2: Dan Driver", page);

            page = s.Run("type SearchBar_Entry dan", "search SearchBar_Entry", "screen");
            Assert.Contains("ROW 1: Dan Driver", Assert.Single(Rows(page)));
            Assert.Contains("UserName_Entry = driver1", s.Run("row 1", "screen"));
            // Editing the email of an existing user has to reach the server's user list.
            s.Run("type Email_Entry dan@example.com", "tap Save User");
            Assert.Contains(s.Get("api/Account/AllUsers").AsArray(), u => (string)u["UserName"] == "driver1" && (string)u["Email"] == "dan@example.com");

            s.Run("back", "answer No", "tap Logout");
            // The new, enabled user can sign in and is sent to the agreement page.
            Assert.Contains("PAGE AgreementPage", s.Run("type UserNm_Entry driver1", "type Password_Entry secret1", "tap SignIn_Button", "screen"));
        }

        [Fact]
        public void Reports()
        {
            using var s = new Session();
            s.SignIn();
            // Generating a report with no type chosen has to raise an alert.
            Assert.Contains("ALERT Error: Please select a report type!", s.Run("answer No", "tap Reports", "tap Generate Report"));
            var output = s.Run("answer OK", "pick ReportType_Picker Timesheet", "date From_DatePicker 2026-12-01", "date To_DatePicker 2026-12-31", "tap Generate Report");
            // The expected URL carries the dates in the short date form of the culture running the
            // test, so the app must format them the same way.
            Assert.Contains($"OPEN {s.Url}Reports/TimesheetGeneratePdf?from={new DateTime(2026, 12, 1).ToShortDateString()}&to={new DateTime(2026, 12, 31).ToShortDateString()}", output);
        }

        [Fact]
        public void Directions()
        {
            using var s = new Session();
            var vehicle = (int)s.Post("api/Vehicles", Vehicle("Toyota", "QR-1"))["Id"];
            s.Post($"api/WorkOrders?VehicleId={vehicle}&userId={s.AdminId}", new { Number = "WO-1", Location = "18.2, -66.4" });
            s.SignIn();
            // The work order's location goes into a geo URI with form encoding, so ", " becomes
            // "%2C+". The list row's Get Directions action has to give the same URI as the button
            // on the edit page.
            Assert.Contains("OPEN geo:0,0?q=18.2%2C+-66.4", s.Run("answer No", "tap Work Orders", "row 1 Get Directions"));
            Assert.Contains("OPEN geo:0,0?q=18.2%2C+-66.4", s.Run("row 1", "tap Get Directions"));
            // Typing with no text clears the location, and Get Directions then raises No Location
            // instead of opening a URI.
            Assert.Contains("ALERT No Location", s.Run("type Location_Entry", "tap Get Directions"));
        }
    }
}
