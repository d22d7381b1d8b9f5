/*
 * Shows only a window of an ItemsControl's items: an item whose position lies between StartIndex
 * and EndIndex, both inclusive, gets normal container preparation. Any other item's container is
 * still generated but skips the base preparation. EndIndex of -1, the default, means there is no
 * upper bound.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelbeVik.Common
{
	public class OffsetItemsControl : ItemsControl
	{
		public OffsetItemsControl()
		{
		}

		#region StartIndex
		public static readonly DependencyProperty StartIndexProperty =
			DependencyProperty.Register("StartIndex"
			, typeof(int)
			, typeof(OffsetItemsControl)
			, new PropertyMetadata(0));

		public int StartIndex
		{
			get { return (int)GetValue(StartIndexProperty); }
			set { SetValue(StartIndexProperty, value); }
		}
		#endregion

		#region EndIndex
		public static readonly DependencyProperty EndIndexProperty =
			DependencyProperty.Register("EndIndex"
			, typeof(int)
			, typeof(OffsetItemsControl)
			, new PropertyMetadata(-1));

		public int EndIndex
		{
			get { return (int)GetValue(EndIndexProperty); }
			set { SetValue(EndIndexProperty, value); }
		}
		#endregion

		#region Overridden Methods
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			// IndexOf returns the first match, so with duplicate items every copy is judged by the
			// first copy's position; with StartIndex 2 and EndIndex 4, only positions 2, 3 and 4
			// are prepared.
			if (this.Items.IndexOf(item) >= this.StartIndex)
			{
				if (this.EndIndex == -1 || this.Items.IndexOf(item) <= this.EndIndex)
				{
					base.PrepareContainerForItemOverride(element, item);
				}
			}
		}
		#endregion
	}
}
