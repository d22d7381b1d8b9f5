/*
 * Lays children out in a near-square grid whose first cell stretches along the top row to absorb
 * any empty cells. Measure and arrange both run the same MeasureArrange pass. That pass measures
 * or arranges each child in a cell worked out from the child count and the Orientation. Vertical
 * fixes the column count first, and Horizontal fixes the row count first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BelbeVik.Common
{
    public class AutoGridPanel : Panel
    {
        public AutoGridPanel()
            : base()
        {
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(AutoGridPanel), new PropertyMetadata(Orientation.Vertical));

        protected override Size MeasureOverride(Size availableSize)
        {
            MeasureArrange(false, availableSize);
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            MeasureArrange(true, finalSize);
            return base.ArrangeOverride(finalSize);
        }

        private Size MeasureArrange(bool arrange, Size size)
        {
            int height = 0;
            int width = 0;

            // Vertical uses sqrt(count) rounded as the column count and enough rows to hold
            // everything, so 8 children give 3 columns and 3 rows. Horizontal uses sqrt(count)
            // rounded down as the row count and enough columns, so 5 children give 2 rows and 3
            // columns.
            if (Orientation == Orientation.Vertical)
            {
                width = (int)Math.Round(Math.Sqrt(Children.Count));
                height = (int)Math.Ceiling((double)Children.Count / width);
            }
            else 
            {
                height = (int)Math.Floor(Math.Sqrt(Children.Count));
                width = (int)Math.Ceiling((double)Children.Count / height);
            }

            // With no children there is nothing to place, and the grid sizes above are not used.
            if (this.Children.Count > 0)
            {
                double itemWidth = size.Width / width;
                double itemHeight = size.Height / height;

                // This is the number of top-row cells the first child spans: its own cell plus
                // every empty one. For 8 children in a 3 by 3 grid, 9 + 1 - 8 = 2, so child 0
                // takes two cells and child 1 fills the third.
                int restCount = height * width + 1 - this.Children.Count;

                if (arrange)
                {
                    this.Children[0].Arrange(new Rect(0, 0, restCount * itemWidth, itemHeight));
                }
                else
                {
                    this.Children[0].Measure(new Size(restCount * itemWidth, itemHeight));
                }

                int index = 1;
                // Fills the rest of the top row left to right, after the span taken by the first
                // child.
                for (int x = 0; x < width - restCount; x++)
                {
                    if (arrange)
                    {
                        this.Children[index].Arrange(new Rect(restCount * itemWidth + x * itemWidth, 0, itemWidth, itemHeight));
                    }
                    else
                    {
                        this.Children[index].Measure(new Size(itemWidth, itemHeight));
                    }

                    index++;
                }

                // Fills the remaining rows column by column, with x as the outer loop and y as the
                // inner one. With 3 by 3 and 8 children, child 2 goes to row 1 column 0 and child
                // 3 to row 2 column 0.
                for (int x = 0; x < width; x++)
                {
                    for (int y = 1; y < height; y++)
                    {
                        if (arrange)
                        {
                            this.Children[index].Arrange(new Rect(x * itemWidth, y * itemHeight, itemWidth, itemHeight));
                        }
                        else
                        {
                            this.Children[index].Measure(new Size(itemWidth, itemHeight));
                        }

                        index++;
                    }
                }
            }

            return size;
        }
    }
}
