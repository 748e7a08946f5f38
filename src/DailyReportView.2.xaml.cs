using CMSMobile.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyReportView : TabbedPage
    {
        public DailyReportView()
        {
            // Builds the page from its XAML; named elements are null before this.
            InitializeComponent();
        }
    }
}
