// Stand-in for Silverlight for Windows Phone: System.Windows.Media basics (brushes, colours, transforms, geometry, projection).
using System;
using System.Globalization;

namespace System.Windows.Media
{
    /// <summary>
    /// An ARGB colour.
    /// </summary>
    public struct Color
    {
        public byte A;

        public byte R;

        public byte G;

        public byte B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            Color color = new Color();
            color.A = a;
            color.R = r;
            color.G = g;
            color.B = b;
            return color;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", this.A, this.R, this.G, this.B);
        }
    }

    /// <summary>
    /// How content is stretched to fill its space.
    /// </summary>
    public enum Stretch
    {
        Fill,
        UniformToFill,
    }

    /// <summary>
    /// Horizontal alignment of a brush's image.
    /// </summary>
    public enum AlignmentX
    {
        Center,
    }

    /// <summary>
    /// Vertical alignment of a brush's image.
    /// </summary>
    public enum AlignmentY
    {
        Top,
    }

    /// <summary>
    /// Paint for an area.
    /// </summary>
    public abstract class Brush : DependencyObject
    {
    }

    /// <summary>
    /// Paint of one colour.
    /// </summary>
    public class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            this.Color = color;
        }

        public Color Color { get; set; }
    }

    /// <summary>
    /// Paint from an image.
    /// </summary>
    public class ImageBrush : Brush
    {
        public ImageBrush()
        {
            this.Stretch = Stretch.Fill;
        }

        public ImageSource ImageSource { get; set; }

        public Stretch Stretch { get; set; }

        public AlignmentX AlignmentX { get; set; }

        public AlignmentY AlignmentY { get; set; }
    }

    /// <summary>
    /// Base of render transforms.
    /// </summary>
    public abstract class Transform : DependencyObject
    {
    }

    /// <summary>
    /// Scale, rotation and vertical translation, in one transform.
    /// </summary>
    public class CompositeTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(CompositeTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(CompositeTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty RotationProperty = DependencyProperty.Register("Rotation", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty TranslateYProperty = DependencyProperty.Register("TranslateY", typeof(double), typeof(CompositeTransform), null);

        public double ScaleX
        {
            get { return (double)this.GetValue(ScaleXProperty); }
            set { this.SetValue(ScaleXProperty, value); }
        }

        public double ScaleY
        {
            get { return (double)this.GetValue(ScaleYProperty); }
            set { this.SetValue(ScaleYProperty, value); }
        }

        public double Rotation
        {
            get { return (double)this.GetValue(RotationProperty); }
            set { this.SetValue(RotationProperty, value); }
        }

        public double TranslateY
        {
            get { return (double)this.GetValue(TranslateYProperty); }
            set { this.SetValue(TranslateYProperty, value); }
        }
    }

    /// <summary>
    /// Base of geometries (used as clips).
    /// </summary>
    public abstract class Geometry : DependencyObject
    {
    }

    /// <summary>
    /// A rectangle geometry.
    /// </summary>
    public class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    /// <summary>
    /// Base of 3-D projections.
    /// </summary>
    public abstract class Projection : DependencyObject
    {
    }

    /// <summary>
    /// Rotates an element's plane in 3-D (nothing is drawn here; the values are kept).
    /// </summary>
    public class PlaneProjection : Projection
    {
        public double CenterOfRotationZ { get; set; }

        public double GlobalOffsetZ { get; set; }

        public double RotationX { get; set; }

        public double RotationY { get; set; }
    }
}
