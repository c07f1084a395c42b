using BelnoLin.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelnoLin.Views.Reports
{
    public partial class ReportsPage : ContentPage
    {
        public ReportsPage()
        {
            // Creates the named pickers from the XAML; they are null before this call.
            InitializeComponent();
        }

        /// <summary>
        /// This function generates a report for the selected dates and report type.
        /// </summary>
        private async void Generate_Clicked(object sender, EventArgs e)
        {
            // The picked item's ToString() text is sent as the report type; with no selection only
            // the warning shows.
            if (ReportType_Picker.SelectedItem != null) App.RESTService.GenerateReport(ReportType_Picker.SelectedItem.ToString(), From_DatePicker.Date, To_DatePicker.Date);
            else await DisplayAlert("Error", "Please select a report type!", "OK");
        }
    }
}
