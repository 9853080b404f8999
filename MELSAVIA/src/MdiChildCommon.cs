using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Docking;

namespace MELSAVIA
{
	/// <summary>
	/// 메인창 탭(DocumentPanel)에 띄우는 창들의 공통 부모
	/// </summary>
	public class MdiChildCommon : UserControl
	{
		private DocumentPanel m_panel;
		private MainWindow m_owner;

		/// <summary>탭 제목</summary>
		public string Title { get; set; } = string.Empty;

		public MdiChildCommon()
		{
			// Closing the loading dialog waits for Loaded, so it stays up until this tab's content
			// has been laid out.
			Loaded += MdiChildCommon_Loaded;
		}

		/// <summary>
		/// 이 창을 담은 탭과 메인창을 알려준다. (MainWindow.MdiChildShow)
		/// </summary>
		public void SetPanel(DocumentPanel _panel, MainWindow _owner)
		{
			m_panel = _panel;
			m_owner = _owner;
		}

		/// <summary>
		/// 이 창의 탭을 닫는다.
		/// </summary>
		public virtual void Close()
		{
			// Close does nothing until SetPanel has supplied both the tab and the main window.
			if (m_panel != null && m_owner != null)
				m_owner.dockManager.DockController.Close(m_panel);
		}

		// 창이 뜨면 MdiChildShow 가 띄운 로딩창을 닫는다.
		private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
		{
			if (MainWindow.LoadingDialog != null)
				MainWindow.LoadingDialog.Close();
		}
	}
}
