using CMSMobile.Helpers;
using CMSMobile.Helpers.Settings;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class DailyReportView : TabbedPage
    {


        #region Page Constructor Meniu
        public DailyReportView()
        {
            InitializeComponent();

            // The report must be initialized before the checks below, because they read
            // DailyReportViewModel.DailyReport.Id and the two lists.
            DailyReportViewModel.InitializeReport();

            DailyReportViewModel.ProgressSave = new ProgressHUD();

            try
            {
                DailyReportViewModel.ProgressSave.Hud.Text = AppResources.MsgLocationLoading;

                DailyReportViewModel.ProgressSave.Show();

                // The HUD stays visible while the location check runs, and the Yes and No handlers
                // decide how the page continues. Any exception from the HUD or the location
                // control is swallowed so the page still finishes building.
                DailyReportViewModel.LocationControl = new LocationControl(true);
                // Yes cancels the location step and No finishes the report location, so keep the
                // handlers wired this way round.
                DailyReportViewModel.LocationControl.ClickedButtonYes += (Sender, down) => CancelLocation();
                DailyReportViewModel.LocationControl.ClickedButtonNo += (Sender, down) => FinishReportLocation();
                DailyReportViewModel.LocationControl.Open();

            }
            catch { }


            // A null list is replaced with an empty one so the ListView always gets a source. Rows
            // that already exist are locked against editing when the page opens.
            if (DailyReportViewModel.PersonnelList == null)
            {
                DailyReportViewModel.PersonnelList = new List<Personnel>();
            }
            else
            {
                foreach (Personnel Item in DailyReportViewModel.PersonnelList)
                {
                    Item.IsEditable = false;
                }
            }
            if (DailyReportViewModel.EquipmentList == null)
            {
                DailyReportViewModel.EquipmentList = new List<Equipment>();
            }
            else
            {
                foreach (Equipment Item in DailyReportViewModel.EquipmentList)
                {
                    Item.IsEditable = false;
                }
            }
            // Only a report that has not been saved yet (Id is 0) opens as editable, and a stored
            // report opens read-only.
            if (DailyReportViewModel.DailyReport.Id == 0)
            {
                DailyReportViewModel.IsEditable = true;
            }
            else
            {
                DailyReportViewModel.IsEditable = false;
            }

            ListPersonnel.ItemsSource = DailyReportViewModel.PersonnelList;
            ListPersonnel.SeparatorVisibility = SeparatorVisibility.None;
            ListEquipment.ItemsSource = DailyReportViewModel.EquipmentList;
            ListEquipment.SeparatorVisibility = SeparatorVisibility.None;

            // The context is assigned last so bindings see the lists and flags already set.
            Context = DailyReportViewModel;
        }
        #endregion

        #region Equipment Item Template
        /// <summary>
        /// Builds four columns with widths in the ratio 2:2:1:1, so on a 300-unit row the company
        /// and machine get 100 each and the number and hours get 50 each.
        /// </summary>
        private static DataTemplate CreateEquipmentItemTemplate()
        {
            return new DataTemplate(() =>
            {
                Grid ItemGrid = new Grid();
                ItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                ItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                ItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                ItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Label CompanyLabel = new Label();
                // The company label stays in column 0 because no column is set for it.
                CompanyLabel.SetBinding(Label.TextProperty, "Company.Name");
                CompanyLabel.SetDynamicResource(Label.FontSizeProperty, "SmallFontSize");
                ItemGrid.Children.Add(CompanyLabel);

                Label MachineLabel = new Label();
                MachineLabel.SetBinding(Label.TextProperty, "Machine.Name");
                Grid.SetColumn(MachineLabel, 1);
                MachineLabel.SetDynamicResource(Label.FontSizeProperty, "SmallFontSize");
                ItemGrid.Children.Add(MachineLabel);

                Label NumberLabel = new Label();
                NumberLabel.SetBinding(Label.TextProperty, "Number");
                Grid.SetColumn(NumberLabel, 2);
                NumberLabel.SetDynamicResource(Label.FontSizeProperty, "SmallFontSize");
                ItemGrid.Children.Add(NumberLabel);

                Label HoursLabel = new Label();
                HoursLabel.SetBinding(Label.TextProperty, "Hours");
                Grid.SetColumn(HoursLabel, 3);
                HoursLabel.SetDynamicResource(Label.FontSizeProperty, "SmallFontSize");
                ItemGrid.Children.Add(HoursLabel);

                return new ViewCell { View = ItemGrid };
            });
        }
        #endregion

    }
}
