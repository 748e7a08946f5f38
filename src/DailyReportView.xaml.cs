/*
 * Tabbed daily report page that loads its XAML, gives four list views their item templates, and
 * holds a view model subscription only while visible.
 */
using CMSMobile.Helpers.Tools;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyReportView : TabbedPage
    {
        public DailyReportView()
        {
            try
            {
                // This must run first, because it creates the list view fields used below.
                InitializeComponent();
                listViewWorkers.ItemTemplate = new DataTemplate(new WorkerTemplate().CreateWorkerCell);
                listViewWorkItems.ItemTemplate = CreateWorkItemTemplate();
                listViewMachineOperations.ItemTemplate = CreateMachineOperationTemplate();
                listViewMaterialDeliveries.ItemTemplate = MaterialDeliveryTemplate;
            }
            catch (Exception ex)
            {
                // A failure shows its message in an alert instead of escaping the constructor.
                DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            this.Subscribe<DailyReportViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Pairs with the subscription made in OnAppearing.
            this.Unsubscribe<DailyReportViewModel>();
            base.OnDisappearing();
        }
    }
}
