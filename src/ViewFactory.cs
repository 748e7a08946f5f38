using System;
using Xamarin.Forms;

namespace CMSMobile
{
    /// <summary>
    /// Creates the page of a view model: XViewModel is shown by XView of the same namespace.
    /// </summary>
    public static class ViewFactory
    {
        public static Page CreatePage(ViewModel viewModel)
        {
            var viewModelType = viewModel.GetType();
            var viewName = viewModelType.FullName.Substring(0, viewModelType.FullName.Length - "Model".Length);
            var viewType = viewModelType.Assembly.GetType(viewName, true);
            var page = (Page)Activator.CreateInstance(viewType);
            page.BindingContext = viewModel;
            return page;
        }
    }
}
