/*
 * Xamarin.Forms page whose layout errors are shown as an alert, and whose QCListViewModel/QCItem
 * subscription on listViewQCItems lasts only while the page is shown.
 */
using CMSMobile.Helpers.Tools;

namespace CMSMobile
{
    public partial class QCListView : global::Xamarin.Forms.ContentPage
    {
        public QCListView ()
        {
            try
            {
                InitializeComponent ();
            }
            catch (global::System.Exception e)
            {
                DisplayAlert(Localize.GetString("Error"), e.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing ()
        {
			// Paired with the Unsubscribe call in OnDisappearing, which uses the same type
			// arguments.
			this.Subscribe<QCListViewModel,QCItem>(listViewQCItems);
			base.OnAppearing();
		}

        protected override void OnDisappearing ()
        {
			this.Unsubscribe<QCListViewModel, QCItem>();
			base.OnDisappearing();
		}
    }
}
