/*
 * Ties a page to its view model while the page is shown. Subscribe needs the page's BindingContext
 * to be set already. It gives a ViewModelBase the page's navigation and listens for the view
 * model's alerts, and, with a ListView, for its scroll requests. Unsubscribe drops the same
 * subscriptions, keyed by the page as subscriber, so each Subscribe needs a matching Unsubscribe
 * or the page keeps reacting. Each subscription accepts messages only from that one view model as
 * sender.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace CMSMobile.Helpers.Tools
{
    /// <summary>
    /// Attaches a page's view model while the page is shown: its navigation, its alerts and the
    /// scrolling of the page's list.
    /// </summary>
    public static class PageExtensions
    {
        public static void Subscribe<TViewModel>(this Page page) where TViewModel : ViewModel
        {
            if (!(page.BindingContext is TViewModel viewModel))
            {
                // A page bound to another type of view model gets no navigation, alerts or
                // scrolling.
                return;
            }
            if (viewModel is ViewModelBase viewModelBase)
            {
                viewModelBase.Navigation = new ViewModelNavigation(page.Navigation);
            }
            // The base class sends as ViewModel; a view model may also send under its own type.
            MessagingCenter.Subscribe<ViewModel, DisplayAlertArgs>(page, ViewModel.MessageKey, (sender, args) => ShowAlert(page, args), viewModel);
            MessagingCenter.Subscribe<TViewModel, DisplayAlertArgs>(page, ViewModel.MessageKey, (sender, args) => ShowAlert(page, args), viewModel);
        }

        public static void Subscribe<TViewModel, TItem>(this Page page, ListView listView) where TViewModel : ViewModel
        {
            page.Subscribe<TViewModel>();
            if (page.BindingContext is TViewModel viewModel)
            {
                // The message can arrive off the main thread, so the scroll is posted to it; false
                // turns off the scroll animation.
                MessagingCenter.Subscribe<ViewModel, TItem>(page, ViewModel.ScrollToItemKey,
                    (sender, item) => Device.BeginInvokeOnMainThread(() => listView.ScrollTo(item, ScrollToPosition.MakeVisible, false)), viewModel);
            }
        }

        public static void Unsubscribe<TViewModel>(this Page page) where TViewModel : ViewModel
        {
            MessagingCenter.Unsubscribe<ViewModel, DisplayAlertArgs>(page, ViewModel.MessageKey);
            MessagingCenter.Unsubscribe<TViewModel, DisplayAlertArgs>(page, ViewModel.MessageKey);
        }

        public static void Unsubscribe<TViewModel, TItem>(this Page page) where TViewModel : ViewModel
        {
            page.Unsubscribe<TViewModel>();
            // Pairs with the three-argument Subscribe; call this one when the page subscribed with
            // a ListView.
            MessagingCenter.Unsubscribe<ViewModel, TItem>(page, ViewModel.ScrollToItemKey);
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Posted to the main thread, since alerts may be sent from background work.
        /// </summary>
        private static void ShowAlert(Page page, DisplayAlertArgs args)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A one-button alert gives only a Task, so ContinueWith turns it into false and
                // both branches yield a bool.
                bool answer = args.Accept == null
                    ? await page.DisplayAlert(args.Title, args.Message, args.Cancel).ContinueWith(t => false)
                    : await page.DisplayAlert(args.Title, args.Message, args.Accept, args.Cancel);
                args.Answer?.Invoke(answer);
            });
        }
    }
}
