/*
 * Checks app rules that the job tests could let slip: when an accepted agreement counts as
 * current, what a work order location and its type switches may hold, and when the inspection
 * list's Next button stays enabled. The agreement test builds a bare phone on its own properties
 * file and sets stored values directly. The other tests go through a Session, which starts the
 * stub server and the phone, then drive the app with text commands and search the printed screen.
 */
using System;
using System.IO;
using System.Linq;
using BelnoLin;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    /// <summary>The rules that the jobs rest on, where a fault would hide from the job tests.</summary>
    public class RuleTests
    {
        [Fact]
        public void AgreementMustBeLaterThanLastAgreement()
        {
            // A new temporary file per run means no LastAgreeDate is stored before the first
            // check; it is deleted only after the phone is disposed.
            var properties = Path.Combine(Path.GetTempPath(), "phone-test-" + Guid.NewGuid() + ".json");
            using (new Phone.Phone("http://127.0.0.1:9/", properties))
            {
                // The sequence pins the rule: nothing stored is refused, the exact last agreement
                // date is refused, and so is its string form; only a date one second later passes.
                Assert.False(Services.AgreementUpToDate());
                Application.Current.Properties["LastAgreeDate"] = Constants.LastAgreement;
                Assert.False(Services.AgreementUpToDate());
                Application.Current.Properties["LastAgreeDate"] = Constants.LastAgreement.ToString();
                Assert.False(Services.AgreementUpToDate());
                Application.Current.Properties["LastAgreeDate"] = Constants.LastAgreement.AddSeconds(1);
                Assert.True(Services.AgreementUpToDate());
            }
            File.Delete(properties);
        }

        /// <summary>
        /// Leaves a signed-in session on the New Work Order page with vehicle QR-1 selected; the
        /// order of these steps matters, because each command acts on the screen the previous one
        /// left.
        /// </summary>
        static Session NewWorkOrderPage()
        {
            var s = new Session();
            s.Post("api/Vehicles", new { Make = "Toyota", Year = 2020, QRCode = "QR-1" });
            s.SignIn();
            s.SelectVehicle("QR-1");
            s.Run("answer No", "tap Work Orders", "tap New Work Order");
            return s;
        }

        [Fact]
        public void WorkOrderLocationIsLatitudeCommaLongitude()
        {
            using var s = NewWorkOrderPage();
            // The refused cases are a latitude beyond 90, a longitude beyond 180, a missing comma
            // and trailing text; OK dismisses the alert so the next case starts on the same page.
            foreach (var refused in new[] { "90.1, 0", "-91, 0", "0, 180.5", "0, -181", "18.2 -66.4", "18.2, -66.4x" })
                Assert.Contains("ALERT Location", s.Run("type Location_Entry " + refused, "tap Save Work Order", "answer OK"));
            // The accepted cases show that both bounds are inclusive, the space after the comma is
            // optional, and a plus sign and extra spaces are allowed; each save returns to
            // WorkOrdersPage, so a new page is opened for the next case.
            foreach (var accepted in new[] { "90, 180", "-90.0, -180.0", "18.20683,-66.43679", "+0.5 ,  179.9" })
            {
                var output = s.Run("type Location_Entry " + accepted, "tap Save Work Order", "screen");
                Assert.DoesNotContain("ALERT Location", output);
                Assert.Contains("PAGE WorkOrdersPage", output);
                s.Run("tap New Work Order");
            }
        }

        [Fact]
        public void WorkOrderHasOneTypeAtMost()
        {
            using var s = NewWorkOrderPage();
            foreach (var pair in new[] { "Delivery Exchange", "Exchange Pickup", "Delivery Pickup" })
            {
                var types = pair.Split(' ');
                // Both switches are turned off after the alert is dismissed, so the next pair
                // starts with no type selected.
                var output = s.Run($"toggle {types[0]}_Switch on", $"toggle {types[1]}_Switch on", "tap Save Work Order", "answer OK",
                    $"toggle {types[0]}_Switch off", $"toggle {types[1]}_Switch off");
                Assert.Contains("ALERT Work Order Type", output);
            }
            // An Unsuccesfull flag may go with a single type without an alert; switch names are
            // spelled as the app spells them.
            var saved = s.Run("toggle Exchange_Switch on", "toggle Unsuccesfull_Switch on", "tap Save Work Order", "screen");
            Assert.DoesNotContain("ALERT", saved);
            Assert.Contains("Exchange Unsuccessfull", saved);
        }

        [Fact]
        public void FullPageKeepsNextOpen()
        {
            using var s = new Session();
            var vehicle = (int)s.Post("api/Vehicles", new { Make = "Toyota", Year = 2020, QRCode = "QR-1" })["Id"];
            // With 24 inspections the first page shows Next disabled; one more, posted while the
            // list is open, must leave 25 rows with Next enabled.
            for (int i = 0; i < 24; i++)
                s.Post($"api/Inspections?vehicleId={vehicle}&userId={s.AdminId}", new { Miles = i });
            s.SignIn();
            Assert.Contains("NextPage_Button = Next [disabled]", s.Run("answer No", "tap Inspections", "screen"));
            s.Post($"api/Inspections?vehicleId={vehicle}&userId={s.AdminId}", new { Miles = 24 });
            // Going back and tapping Inspections again reloads the list, so the row posted
            // afterwards is seen.
            var page = s.Run("back", "answer No", "tap Inspections", "screen");
            Assert.Equal(25, JobTests.Rows(page).Length);
            Assert.Contains("NextPage_Button = Next\n", page);
        }
    }
}
