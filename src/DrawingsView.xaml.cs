/*
 * Code-behind for a page that fills two pickers from the bound view model's DrawingKinds and
 * DrawingTypes, selecting the first entry of each. When the view model reports a change to
 * "Drawings", the page sets its binding context to null and back to re-evaluate its bindings. The
 * canRefreshContext flag keeps that rebind from refilling the pickers or attaching another
 * handler.
 */
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;

namespace CMSMobile
{
    public partial class DrawingsView : ContentPage
    {
        bool canRefreshContext = true;

        public DrawingsView()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                // Errors from loading the XAML are shown in an alert rather than thrown from the
                // constructor.
                DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // False only while the handler below rebinds, so that pass skips the picker fill and
            // handler attachment.
            if (canRefreshContext)
            {
                var vm = BindingContext as DrawingsViewModel;
                if (vm != null)
                {
                    if (vm.DrawingKinds != null)
                    {
                        // Items are cleared first so that a new view model does not add duplicate
                        // entries.
                        PickerDrawingKinds.Items.Clear();
                        if (vm.DrawingKinds != null)
                        {
                            foreach (var item in vm.DrawingKinds)
                            {
                                PickerDrawingKinds.Items.Add(item.ToString());
                            }
                            PickerDrawingKinds.SelectedIndex = 0;
                        }
                    }

                    if (vm.DrawingTypes != null)
                    {
                        PickerDrawingTypes.Items.Clear();
                        foreach (var item in vm.DrawingTypes)
                        {
                            PickerDrawingTypes.Items.Add(item.ToString());
                        }
                        PickerDrawingTypes.SelectedIndex = 0;
                    }

                    // A handler is attached on each unblocked context change, including repeated
                    // changes to the same view model.
                    vm.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == "Drawings")
                        {
                            canRefreshContext = false;
                            // Going through null forces a real context change, which assigning the
                            // same instance alone would not produce.
                            this.BindingContext = null;
                            this.BindingContext = vm;
                            canRefreshContext = true;
                        }
                    };
                }
            }
        }

        protected override void OnAppearing()
        {
            // Paired with Unsubscribe in OnDisappearing.
            this.Subscribe<DrawingsViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            this.Unsubscribe<DrawingsViewModel>();
            base.OnDisappearing();
        }

    }
}
