/*
 * Builds the row cell for a list of worker counts: a nine-column grid with one label per column,
 * each bound to a property of the row's data, wrapped in a ViewCell.
 */
using Xamarin.Forms;

namespace CMSMobile
{
    public partial class DailyReportView : TabbedPage
    {
        private sealed class WorkerTemplate
        {
            internal object CreateWorkerCell()
            {
                Grid grid = new Grid();
                // The first column gets 4 star units and the eight others 1 each, so of 12 units
                // the company name takes a third of the width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
                // Starting at 1 adds columns 1 to 8, giving the nine columns that the labels below
                // fill.
                for (int column = 1; column < 9; column++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                }

                AddLabel(grid, "Company.Name", 0);
                AddLabel(grid, "Supervisors", 1);
                AddLabel(grid, "SiteManagers", 2);
                AddLabel(grid, "Foremen", 3);
                AddLabel(grid, "Craftsmen", 4);
                AddLabel(grid, "Workers", 5);
                AddLabel(grid, "Helpers", 6);
                AddLabel(grid, "Machinists", 7);
                AddLabel(grid, "Others", 8);

                ViewCell viewCell = new ViewCell();
                viewCell.View = grid;
                return viewCell;
            }

            private static void AddLabel(Grid grid, string path, int column)
            {
                Label label = new Label();
                // The path is resolved against the cell's binding context; "Company.Name" follows
                // a nested property.
                label.SetBinding(Label.TextProperty, path);
                // A dynamic resource lets the font size follow later changes to the SmallFontSize
                // resource.
                label.SetDynamicResource(Label.FontSizeProperty, "SmallFontSize");
                Grid.SetColumn(label, column);
                grid.Children.Add(label);
            }
        }
    }
}
