using CMSMobile.Helpers.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // The settings are loaded before the first page, whose view model reads them.
            Globals.Instance.Settings = SettingsManager.LoadSettings();

            MainPage = new NavigationPage(new MainView());
        }
    }
}
