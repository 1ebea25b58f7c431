/*
 * Grid that each view derives from, painted with a white background.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Garlatix.AmpManager.Views
{
	public class BaseView : Grid
	{
		public BaseView() : base()
		{
			base.Background = new SolidColorBrush(Colors.White);
		}
	}
}
