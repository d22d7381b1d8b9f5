/*
 * Describes one artboard background: either a fixed brush or, when PictureId is set, an image
 * brush built from that picture's background file.
 */
using System.Windows.Media;
using BelbeVik.Common;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Resources;

namespace BelbeVik.Collage
{
	public class BackgroundItem : ModelBase
	{
		private string name;
		public string Name
		{
			get { return this.name; }
			set
            {
				this.name = value;
				this.RaisePropertyChanged("Name");
            }
		}

		private Brush brush;
		public Brush Brush
		{
            get
            {
                // A picture id overrides any stored brush. A new UniformToFill ImageBrush is made
                // on each read from Picture.Background, whose image is null when the file is
                // missing.
                if (!string.IsNullOrEmpty(this.PictureId))
                {
					var brush = new ImageBrush();
					brush.Stretch = Stretch.UniformToFill;
					brush.ImageSource = new Picture(this.PictureId).Background;

					return brush;
                }
				return this.brush;
            }
            set
            {
				this.brush = value;
				this.RaisePropertyChanged("Brush");
            }
		}

		private string pictureId;
		public string PictureId
		{
			get { return this.pictureId; }
            set
            {
				this.pictureId = value;
				this.RaisePropertyChanged("PictureId");
                // Raised so bindings re-read Brush, whose value depends on PictureId.
                this.RaisePropertyChanged("Brush");
            }
		}
	}
}
