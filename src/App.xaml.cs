using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BelnoLin.HTTPClient;

namespace BelnoLin
{
    public partial class App : Application
    {

        //declare the service object
        private static RESTService RestService;

        /// <summary>
        /// The root page is wrapped in a NavigationPage so sign-in can push and pop pages; the
        /// casts below rely on MainPage being that NavigationPage.
        /// </summary>
        public App()
        {
            InitializeComponent();

            // make a navigation page for navigation bar items
            MainPage = new NavigationPage(new LoginPage());

            // setup navigation bar look
            ((NavigationPage)App.Current.MainPage).BarBackgroundColor = Color.FromHex("3499db");
            ((NavigationPage)App.Current.MainPage).BarTextColor = Color.White;
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        /// <summary>
        /// Created on first use, then the same instance is returned to every caller.
        /// </summary>
        public static RESTService RESTService
        {
            get
            {
                if (RestService == null)
                {
                    //set rest service up
                    RestService = new RESTService();
                }
                return RestService;
            }
        }
    }
}
