// Stand-in for Silverlight for Windows Phone: the small structs, enums and event arguments of System.Windows.
using System;
using System.Globalization;

namespace System.Windows
{
    /// <summary>
    /// A width and a height.
    /// </summary>
    public struct Size
    {
        public Size(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }

        public double Width;

        public double Height;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", this.Width, this.Height);
        }
    }

    /// <summary>
    /// A point.
    /// </summary>
    public struct Point
    {
        public Point(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public double X;

        public double Y;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", this.X, this.Y);
        }
    }

    /// <summary>
    /// A rectangle.
    /// </summary>
    public struct Rect
    {
        public Rect(double x, double y, double width, double height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public double X;

        public double Y;

        public double Width;

        public double Height;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", this.X, this.Y, this.Width, this.Height);
        }
    }

    /// <summary>
    /// Whether an element is shown and takes part in layout.
    /// </summary>
    public enum Visibility
    {
        Visible,
        Collapsed,
    }

    /// <summary>
    /// Arguments of a routed event.
    /// </summary>
    public class RoutedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Handler of a routed event.
    /// </summary>
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    /// <summary>
    /// The new size of an element whose size changed in layout.
    /// </summary>
    public class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs(Size newSize)
        {
            this.NewSize = newSize;
        }

        public Size NewSize { get; private set; }
    }

    /// <summary>
    /// Handler of SizeChanged.
    /// </summary>
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);
}
