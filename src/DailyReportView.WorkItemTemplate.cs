/*
 * Builds the list-cell template for work items on the daily report page, binding each label to a
 * property of the row's item. Colours are looked up once, page resources first and then
 * application resources, while font sizes stay linked to their resource.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    public partial class DailyReportView : TabbedPage
    {
        /// <summary>
        /// Builds the cell template for one work item: row 0 holds company, WBS item and
        /// location in three equal columns, row 1 holds the description spanning all three.
        /// </summary>
        private DataTemplate CreateWorkItemTemplate()
        {
            // The factory lambda runs for each new cell, so every cell gets its own grid and
            // labels rather than sharing them.
            return new DataTemplate(() =>
            {
                // Column definitions with no width default to star sizing, so the three columns
                // split the width equally.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(),
                        new ColumnDefinition(),
                        new ColumnDefinition()
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                // With no row or column set, the label defaults to row 0, column 0.
                var companyLabel = new Label();
                companyLabel.SetBinding(Label.TextProperty, "Company.Name");
                grid.Children.Add(companyLabel);

                // The colour is fetched and cast once per cell, so a later change to the resource
                // does not reach existing cells.
                var wbsItemLabel = new Label
                {
                    TextColor = (Color)FindStaticResource("HighlightTextColor")
                };
                wbsItemLabel.SetBinding(Label.TextProperty, "WBSItem.FullName");
                Grid.SetColumn(wbsItemLabel, 1);
                // Unlike the colour, the font size stays linked to the resource, so replacing it
                // updates existing cells.
                wbsItemLabel.SetDynamicResource(Label.FontSizeProperty, "SmallFontSize");
                grid.Children.Add(wbsItemLabel);

                var locationLabel = new Label
                {
                    TextColor = (Color)FindStaticResource("HighlightTextColor")
                };
                locationLabel.SetBinding(Label.TextProperty, "Location");
                Grid.SetColumn(locationLabel, 2);
                locationLabel.SetDynamicResource(Label.FontSizeProperty, "SmallFontSize");
                grid.Children.Add(locationLabel);

                var descriptionLabel = new Label();
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                Grid.SetRow(descriptionLabel, 1);
                Grid.SetColumnSpan(descriptionLabel, 3);
                descriptionLabel.SetDynamicResource(Label.FontSizeProperty, "SmallFontSize");
                grid.Children.Add(descriptionLabel);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Resolves a resource key, letting a page-level entry override an application-level one
        /// with the same key.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // When neither dictionary has the key, this indexer throws KeyNotFoundException.
            return Application.Current.Resources[key];
        }
    }
}
