/*
 * Builds the row template for machine operation entries in the daily report. Each row is a
 * four-column grid of labels bound to the item's company name, machine name, number and hours.
 * Font sizes follow the "SmallFontSize" dynamic resource, so they update if that resource changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    public partial class DailyReportView : TabbedPage
    {


        #region Machine Operation Item Template
        private static DataTemplate CreateMachineOperationTemplate()
        {
            // The lambda runs once for each row created, so each row gets its own grid and labels.
            return new DataTemplate(() =>
            {
                Grid grid = new Grid();
                // Star widths of 2:2:1:1 give each name column a third of the row and the number
                // and hours columns a sixth each.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Label companyLabel = new Label();
                companyLabel.SetBinding(Label.TextProperty, "Company.Name");
                companyLabel.SetDynamicResource(Label.FontSizeProperty, "SmallFontSize");
                // No column is set, so this label stays in the default column 0.
                grid.Children.Add(companyLabel);

                Label machineLabel = new Label();
                machineLabel.SetBinding(Label.TextProperty, "Machine.Name");
                Grid.SetColumn(machineLabel, 1);
                machineLabel.SetDynamicResource(Label.FontSizeProperty, "SmallFontSize");
                grid.Children.Add(machineLabel);

                Label numberLabel = new Label();
                numberLabel.SetBinding(Label.TextProperty, "Number");
                Grid.SetColumn(numberLabel, 2);
                numberLabel.SetDynamicResource(Label.FontSizeProperty, "SmallFontSize");
                grid.Children.Add(numberLabel);

                Label hoursLabel = new Label();
                hoursLabel.SetBinding(Label.TextProperty, "Hours");
                Grid.SetColumn(hoursLabel, 3);
                hoursLabel.SetDynamicResource(Label.FontSizeProperty, "SmallFontSize");
                grid.Children.Add(hoursLabel);

                // The grid is wrapped in a ViewCell so the template yields a Cell, which
                // cell-based lists such as ListView expect.
                return new ViewCell { View = grid };
            });
        }
        #endregion

    }
}
