/*
 * Base for every piece placed on an artboard. It holds the id plus the stacking order, rotation,
 * scale and position that ArtboardViewModel writes to XML and reads back.
 */
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using BelbeVik.Common;

namespace BelbeVik.Collage
{
    public class CollageItem : ModelItem
    {
		public CollageItem(string id)
        {
            this.Id = id;
        }

		/// <summary>
		/// Overridden by Note. ArtboardViewModel uses it to choose the element type on load and to
		/// decide whether to write Text.
		/// </summary>
		public virtual bool IsNote { get { return false; } }

		private int zIndex;
		public int ZIndex
		{
			get { return this.zIndex; }
            set
            {
				this.zIndex = value;
				this.RaisePropertyChanged("ZIndex");
            }
		}

		private double rotation;
		public double Rotation
		{
			get { return this.rotation; }
            set
            {
                this.rotation = value;
				this.RaisePropertyChanged("Rotation");
            }
		}

        /// <summary>
        /// Scale starts at 1 and position at -1 on each axis, while ZIndex and Rotation start at 0.
        /// Load overwrites all of them from the saved attributes.
        /// </summary>
        private double scaleX = 1;
		public double ScaleX
		{
			get { return this.scaleX; }
            set
            {
				this.scaleX = value;
				this.RaisePropertyChanged("ScaleX");
            }
		}

		private double scaleY = 1;
		public double ScaleY
		{
			get { return this.scaleY; }
            set
            {
				this.scaleY = value;
				this.RaisePropertyChanged("ScaleY");
            }
		}

		private double x = -1;
		public double X
		{
			get { return this.x; }
            set
            {
				this.x = value;
				this.RaisePropertyChanged("X");
            }
		}

		private double y = -1;
		public double Y
		{
			get { return this.y; }
            set
            {
				this.y = value;
				this.RaisePropertyChanged("Y");
            }
		}
    }
}
