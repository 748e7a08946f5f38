using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CMSMobile.Helpers.Tools;

namespace CMSMobile
{
    public partial class MachineOperationView : ContentPage
    {
        public MachineOperationView()
        {
            // A failure in InitializeComponent is shown as an alert instead of being thrown, so
            // the page is still created; the alert is not awaited.
            try
            {
                // XAML화면을 생성하는 컴포넌트를 초기 작업합니다.
                InitializeComponent();
            }
            catch (Exception ex) { DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK")); }
        }

        protected override void OnAppearing()
        {
            // MessagingCenter.Subscribe 함수를 호출해서, 차후에 Post 된 메시지를 처리하도록 합니다.
            this.Subscribe<MachineOperationViewModel>();

            base.OnAppearing();
        }

        /// <summary>
        /// This pairs with the Subscribe in OnAppearing, so messages are handled only while the
        /// page is visible.
        /// </summary>
        protected override void OnDisappearing()
        {
            // MessagingCenter.Unsubscribe 함수를 호출해서, 차후에 Post 된 메시지를 처리하지 않도록 합니다.
            this.Unsubscribe<MachineOperationViewModel>();

            base.OnDisappearing();
        }

    }
}
