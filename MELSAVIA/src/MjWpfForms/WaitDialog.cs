/*
 * Shows a small modeless tool window with a message as soon as it is constructed, and closes it on
 * Close().
 */
using System.Windows;
using System.Windows.Controls;

namespace MjWpfForms
{
	/// <summary>
	/// 작업 중 알림창. 만들면 바로 (모달리스로) 보이고, Close() 로 닫는다.
	/// </summary>
	public class WaitDialog
	{
		private Window m_window;

		public WaitDialog(Window _owner, string _message)
		{
			m_window = new Window
			{
				Content = new TextBlock { Text = _message, Margin = new Thickness(30, 20, 30, 20), FontSize = 14 },
				SizeToContent = SizeToContent.WidthAndHeight,
				WindowStyle = WindowStyle.ToolWindow,
				ResizeMode = ResizeMode.NoResize,
				ShowInTaskbar = false,
				WindowStartupLocation = WindowStartupLocation.CenterScreen,
			};

			// A hidden owner is not used, so the window stays centred on the screen.
			if (_owner != null && _owner.IsVisible)
			{
				m_window.Owner = _owner;
				m_window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}

			// Clearing the field makes Close() do nothing after the user has already closed the
			// window, or on a second call.
			m_window.Closed += (s, e) => m_window = null;
			m_window.Show();
		}

		public void Close()
		{
			if (m_window != null)
				m_window.Close();
		}
	}
}
