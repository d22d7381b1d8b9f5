/*
 * A collage item carrying text. IsNote returning true makes ArtboardViewModel save its Text and
 * rebuild it as a Note.
 */
using BelbeVik.Common;

namespace BelbeVik.Collage
{
	public class Note : CollageItem
    {
		public Note(string id)
            : base(id)
        {
        }

		private string text;
		public string Text
		{
			get { return this.text; }
            set
            {
				this.text = value;
				this.RaisePropertyChanged("Text");
            }
		}

		public override bool IsNote
		{
			get { return true; }
		}
	}
}
