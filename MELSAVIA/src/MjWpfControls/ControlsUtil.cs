using System.Windows;
using System.Windows.Controls;

namespace MjWpfControls
{
	public static class ControlsUtil
	{
		/// <summary>
		/// 메뉴를 누른 것처럼 Click 이벤트를 발생시킨다.
		/// </summary>
		public static void PerformClick(MenuItem _mnu)
		{
			// Only handlers attached to the Click routed event run.
			_mnu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
		}
	}
}
