using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    public partial class DailyReportView : TabbedPage
    {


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
