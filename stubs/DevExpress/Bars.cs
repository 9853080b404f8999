// Stand-in for DevExpress.Xpf.Bars (DevExpress WPF can't be had here): only the members MELSAVIA's MainWindow calls.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace DevExpress.Xpf.Bars
{
	public interface IControllerAction
	{
		void Execute(ContextMenu menu);
	}

	/// <summary>
	/// 문서 탭 메뉴에서 ItemName 항목을 없앤다.
	/// </summary>
	public class RemoveBarItemAndLinkAction : IControllerAction
	{
		public string ItemName { get; set; }

		public void Execute(ContextMenu menu)
		{
			for (int i = menu.Items.Count - 1; i >= 0; i--)
			{
				var item = menu.Items[i] as MenuItem;
				if (item != null && item.Name == ItemName)
					menu.Items.RemoveAt(i);
			}
		}
	}

	public class BarManagerActionCollection : Collection<IControllerAction>
	{
	}
}
