using System;
using Xamarin.Forms;

namespace CMSMobile.Helpers.Controls
{
    /// <summary>
    /// Lays its children out left to right and starts a new row when the next child does not
    /// fit into the width, e.g. the main page's buttons, two or more in a row by screen width.
    /// Each row is as high as its highest child.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        /// <summary>
        /// The size of all rows: the widest row's width and the rows' heights added up.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            double width = 0, height = 0, rowWidth = 0, rowHeight = 0;

            foreach (var child in Children)
            {
                if (!child.IsVisible)
                    continue;

                var size = child.Measure(widthConstraint, heightConstraint, MeasureFlags.IncludeMargins).Request;
                if (rowWidth > 0 && rowWidth + size.Width > widthConstraint)
                {
                    width = Math.Max(width, rowWidth);
                    height += rowHeight;
                    rowWidth = 0;
                    rowHeight = 0;
                }
                rowWidth += size.Width;
                rowHeight = Math.Max(rowHeight, size.Height);
            }
            width = Math.Max(width, rowWidth);
            height += rowHeight;

            return new SizeRequest(new Size(width, height));
        }

        /// <summary>
        /// Places the children row by row into the given area, each child at its requested size.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            double left = x, top = y, rowHeight = 0;

            foreach (var child in Children)
            {
                if (!child.IsVisible)
                    continue;

                var size = child.Measure(width, height, MeasureFlags.IncludeMargins).Request;
                if (left > x && left + size.Width > x + width)
                {
                    left = x;
                    top += rowHeight;
                    rowHeight = 0;
                }
                LayoutChildIntoBoundingRegion(child, new Rectangle(left, top, size.Width, size.Height));
                left += size.Width;
                rowHeight = Math.Max(rowHeight, size.Height);
            }
        }
    }
}
