using Xamarin.Forms;

namespace CMSMobile.Helpers.Tools
{
    /// <summary>
    /// Lets a view model open and close pages through the navigation of the page it is attached
    /// to; each call runs on the main thread.
    /// </summary>
    public class ViewModelNavigation
    {
        private readonly INavigation navigation;

        public ViewModelNavigation(INavigation navigation)
        {
            this.navigation = navigation;
        }

        public void Push(Page page) => OnMainThread(() => navigation.PushAsync(page));

        public void Pop() => OnMainThread(() => navigation.PopAsync());

        public void PushModal(Page page) => OnMainThread(() => navigation.PushModalAsync(page));

        public void PopModal() => OnMainThread(() => navigation.PopModalAsync());

        private static void OnMainThread(System.Action action)
        {
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(action);
            }
            else
            {
                action();
            }
        }
    }
}
