using Xamarin.Forms;

namespace CylaZo {
    public partial class App : Application {
        public App() {
            InitializeComponent();

            // MainPage sits inside a NavigationPage so further pages can be pushed onto its stack.
            MainPage = new NavigationPage(new MainPage());
        }

        protected override void OnStart() {
            // Handle when your app starts
        }

        protected override void OnSleep() {
            // Handle when your app sleeps
        }

        protected override void OnResume() {
            // Handle when your app resumes
        }
    }
}
