/*
 * A page that only loads its XAML markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace BelbeVik.Collage.Views
{
	public partial class Page1 : PhoneApplicationPage
	{
		public Page1()
		{
			InitializeComponent();
		}
	}
}
