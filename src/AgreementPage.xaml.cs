using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelnoLin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgreementPage : ContentPage
    {
        public AgreementPage()
        {
            InitializeComponent();
            // The text is read once here, so later changes to Constants.Agreement do not reach a
            // page already shown.
            Agreement_Label.Text = Constants.Agreement;
        }
        async void Agree_Clicked(object sender, EventArgs e)
        {
            // The screen closes only after the post completes, so a failed post throws out of this
            // async void handler and the page stays open. Offline the post is not sent (it alerts
            // instead), and the page stays open too.
            await App.RESTService.Post<object>("api/account/AgreementAccepted", "");
            if (Services.DoIHaveInternet() == false)
                return;
            await Navigation.PopModalAsync();
        }
    }
}
