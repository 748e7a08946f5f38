/*
 * Builds the list cell for one material delivery: a two-row grid with company name, material,
 * quantity and unit in the first row and a comment spanning all columns in the second. Each label
 * binds by path to the cell's binding context and takes its font size from the "SmallFontSize"
 * resource.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    public partial class DailyReportView : TabbedPage
    {
        /// <summary>
        /// Expression-bodied property: each read builds a new DataTemplate, and the template calls
        /// CreateMaterialDeliveryCell once per cell it realizes, so no views are shared between rows.
        /// </summary>
        private static DataTemplate MaterialDeliveryTemplate => new DataTemplate(CreateMaterialDeliveryCell);

        private static ViewCell CreateMaterialDeliveryCell()
        {
            // Star widths split the space 2:2:1:1, so on a 300-unit row the name and material
            // columns get 100 each and quantity and unit get 50 each.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            grid.Children.Add(CreateSmallLabel("Company.Name"), 0, 0);
            grid.Children.Add(CreateSmallLabel("Material"), 1, 0);
            grid.Children.Add(CreateSmallLabel("Quantity"), 2, 0);
            grid.Children.Add(CreateSmallLabel("Unit"), 3, 0);

            var comment = CreateSmallLabel("Comment");
            // Without row 1 and a span of 4, the comment would land in cell (0,0) on top of the
            // company name.
            Grid.SetRow(comment, 1);
            Grid.SetColumnSpan(comment, 4);
            grid.Children.Add(comment);

            return new ViewCell { View = grid };
        }

        private static Label CreateSmallLabel(string bindingPath)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, bindingPath);
            // A dynamic resource re-reads the size whenever that resource entry is replaced at
            // runtime.
            label.SetDynamicResource(Label.FontSizeProperty, "SmallFontSize");
            return label;
        }
    }
}
