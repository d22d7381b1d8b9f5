/*
 * Lays children out left to right in rows of equal-width slots and wraps to a new row when the
 * next slot would pass the panel's width. MeasureOverride and ArrangeOverride share
 * MeasureArrange. The measure pass finds the widest child's desired width and remeasures every
 * child at that width; the arrange pass reuses the desired sizes from it. Each row is as tall as
 * its tallest child.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BelbeVik.Common
{
    public class UniformWrapPanel : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            return MeasureArrange(availableSize, false);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return MeasureArrange(finalSize, true);
        }

        private Size MeasureArrange(Size size, bool arrange)
        {
            double width = 0;

            foreach (UIElement child in this.Children)
            {
                if (!arrange)
                {
                    // An unbounded first measure gives each child's natural width, and the widest
                    // becomes the slot width; the arrange pass skips this and reuses the sizes
                    // measured before.
                    child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                }

                if (child.DesiredSize.Width != 0 && child.DesiredSize.Width > width)
                {
                    width = child.DesiredSize.Width;
                }
            }

            if (!arrange)
            {
                foreach (UIElement child in this.Children)
                {
                    // A second measure at the slot width lets each child fit or wrap within the
                    // slot before its height is read.
                    child.Measure(new Size(width, double.PositiveInfinity));
                }
            }
     
            double x = 0, y = 0, lineHeight = 0, maxX = 0;

            foreach (UIElement child in this.Children)
            {
                // A child that would fit exactly stays on the row: a 300 wide panel holds three
                // 100 wide children. The first child also wraps if the panel is narrower than one
                // slot.
                if (x + width > size.Width)
                {
                    x = 0;
                    y += lineHeight;
                    lineHeight = 0;
                }

                if (arrange)
                {
                    // A child with zero desired width gets a zero-width slot and does not advance
                    // x, though it can still trigger a wrap.
                    child.Arrange(new Rect(x, y, child.DesiredSize.Width > 0 ? width : child.DesiredSize.Width, child.DesiredSize.Height));
                }

                x += child.DesiredSize.Width > 0 ? width : child.DesiredSize.Width;
                maxX = maxX > x ? maxX : x;
                if (child.DesiredSize.Height > lineHeight)
                {
                    lineHeight = child.DesiredSize.Height;
                }
            }

            // With an unbounded width the panel reports x, the end of the last row; otherwise it
            // takes the full available width. The height adds the last row to the rows before: a
            // 120 slot in a 250 wide panel fits two per row, so five children 30 tall give 90.
            return new Size(double.IsPositiveInfinity(size.Width) ? x : size.Width, y + lineHeight);
        }
    }
}
