// Stand-in for DevExpress.Xpf.Docking (DevExpress WPF can't be had here): only the members MELSAVIA's MainWindow calls,
// done in plain WPF. DocumentGroup shows its DocumentPanels as tabs of a TabControl; DockController activates and closes them.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.Docking
{
	public enum ClosePageButtonShowMode
	{
		Default,
		InAllTabPageHeaders,
		InActiveTabPageHeader,
		InAllTabPagesAndTabControlHeader,
		InActiveTabPageAndTabControlHeader,	// 이 대체본은 탭 머리글의 닫기 버튼만 그린다
		InTabControlHeader,
		NoWhere,
	}

	/// <summary>
	/// 배치 항목의 공통 부분
	/// </summary>
	public abstract class BaseLayoutItem : ContentControl
	{
		public object Caption { get; set; }

		public bool IsActive { get; internal set; }

		/// <summary>
		/// 이 항목을 담고 있는 그룹 (최상위 그룹은 null)
		/// </summary>
		public new LayoutGroup Parent { get; internal set; }

		internal DockLayoutManager Manager
		{
			get
			{
				BaseLayoutItem item = this;
				while (item.Parent != null)
					item = item.Parent;
				return (item as LayoutGroup)?.Owner;
			}
		}
	}

	/// <summary>
	/// 다른 항목을 담는 그룹. 자식들을 가로로 나란히 놓는다.
	/// </summary>
	public class LayoutGroup : BaseLayoutItem
	{
		// 빈 자리에서도 마우스 이벤트가 DockLayoutManager 까지 오도록 투명 배경
		private readonly UniformGrid m_host = new UniformGrid { Rows = 1, Background = Brushes.Transparent };
		private readonly ObservableCollection<BaseLayoutItem> m_items = new ObservableCollection<BaseLayoutItem>();

		internal DockLayoutManager Owner { get; set; }

		public ReadOnlyObservableCollection<BaseLayoutItem> Items { get; }

		public LayoutGroup()
		{
			Items = new ReadOnlyObservableCollection<BaseLayoutItem>(m_items);
			Content = m_host;
		}

		public bool HasVisibleItems
		{
			get { return Items.Any(i => i.Visibility == Visibility.Visible); }
		}

		public int GetChildrenCount()
		{
			return Items.Count;
		}

		public void Add(BaseLayoutItem item)
		{
			Insert(Items.Count, item);
		}

		public virtual void Insert(int index, BaseLayoutItem item)
		{
			if (index < 0 || index > Items.Count)
				index = Items.Count;
			item.Parent = this;
			m_items.Insert(index, item);
			OnItemAdded(index, item);
		}

		internal virtual void Remove(BaseLayoutItem item)
		{
			OnItemRemoved(item);
			m_items.Remove(item);
			item.Parent = null;
		}

		protected virtual void OnItemAdded(int index, BaseLayoutItem item)
		{
			m_host.Children.Insert(index, item);
		}

		protected virtual void OnItemRemoved(BaseLayoutItem item)
		{
			m_host.Children.Remove(item);
		}

		internal IEnumerable<BaseLayoutItem> Flatten()
		{
			yield return this;
			foreach (var child in Items.ToList())
			{
				var group = child as LayoutGroup;
				if (group != null)
				{
					foreach (var sub in group.Flatten())
						yield return sub;
				}
				else
				{
					yield return child;
				}
			}
		}
	}

	/// <summary>
	/// 문서(DocumentPanel)들을 탭으로 보여주는 그룹
	/// </summary>
	public class DocumentGroup : LayoutGroup
	{
		private readonly TabControl m_tab = new TabControl();
		private bool m_isSelecting;

		/// <summary>
		/// Stored but never read in this stub, so it has no effect on how tab contents are kept,
		/// unlike DevExpress, where this mode controls caching of tab content.
		/// </summary>
		public TabContentCacheMode TabContentCacheMode { get; set; }

		public ClosePageButtonShowMode ClosePageButtonShowMode { get; set; }

		public DocumentGroup()
		{
			Content = m_tab;
			m_tab.SelectionChanged += Tab_SelectionChanged;
		}

		public int SelectedTabIndex
		{
			get { return m_tab.SelectedIndex; }
			set { m_tab.SelectedIndex = value; }
		}

		internal void Select(BaseLayoutItem item)
		{
			m_isSelecting = true;
			m_tab.SelectedIndex = Items.IndexOf(item);
			m_isSelecting = false;
			RefreshCloseButtons();
		}

		protected override void OnItemAdded(int index, BaseLayoutItem item)
		{
			var tabItem = new TabItem { Header = MakeHeader(item), Content = item };
			tabItem.ContextMenu = MakeTabMenu(item);
			m_tab.Items.Insert(index, tabItem);
		}

		protected override void OnItemRemoved(BaseLayoutItem item)
		{
			var tabItem = m_tab.Items.OfType<TabItem>().FirstOrDefault(t => t.Content == item);
			if (tabItem != null)
			{
				tabItem.Content = null;
				m_isSelecting = true;
				m_tab.Items.Remove(tabItem);
				m_isSelecting = false;
			}
		}

		private object MakeHeader(BaseLayoutItem item)
		{
			var panel = new StackPanel { Orientation = Orientation.Horizontal };
			panel.Children.Add(new TextBlock { Text = item.Caption?.ToString() ?? string.Empty, VerticalAlignment = VerticalAlignment.Center });

			// InTabControlHeader and NoWhere both leave tab headers without a close button. In
			// DevExpress, InTabControlHeader places a single close button in the tab control
			// header, which this stub never draws.
			if (ClosePageButtonShowMode != ClosePageButtonShowMode.NoWhere
				&& ClosePageButtonShowMode != ClosePageButtonShowMode.InTabControlHeader)
			{
				var btnClose = new Button { Content = "×", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0), Tag = item };
				btnClose.Click += (s, e) => item.Manager?.DockController.Close(item);
				panel.Children.Add(btnClose);
			}
			return panel;
		}

		private ContextMenu MakeTabMenu(BaseLayoutItem item)
		{
			var menu = new ContextMenu();
			var mnuClose = new MenuItem { Name = "MenuItemClose", Header = "닫기" };
			mnuClose.Click += (s, e) => item.Manager?.DockController.Close(item);
			menu.Items.Add(mnuClose);

			menu.Opened += (s, e) =>
			{
				var manager = item.Manager;
				if (manager == null)
					return;
				foreach (var action in manager.ContextMenuCustomizations)
					action.Execute(menu);
			};
			return menu;
		}

		/// <summary>
		/// InActiveTabPage... 모드는 선택된 탭에만 닫기 버튼을 보인다.
		/// </summary>
		private void RefreshCloseButtons()
		{
			bool activeOnly = ClosePageButtonShowMode == ClosePageButtonShowMode.InActiveTabPageHeader
				|| ClosePageButtonShowMode == ClosePageButtonShowMode.InActiveTabPageAndTabControlHeader;

			foreach (TabItem tabItem in m_tab.Items)
			{
				var panel = tabItem.Header as StackPanel;
				if (panel == null || panel.Children.Count < 2)
					continue;
				panel.Children[1].Visibility = (!activeOnly || tabItem.IsSelected) ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		private void Tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.OriginalSource != m_tab)
				return;

			RefreshCloseButtons();

			if (m_isSelecting)
				return;

			var tabItem = m_tab.SelectedItem as TabItem;
			var item = tabItem?.Content as BaseLayoutItem;
			if (item != null)
				item.Manager?.DockController.Activate(item);
		}
	}

	/// <summary>
	/// 내용(Content)을 갖는 항목
	/// </summary>
	public class ContentItem : BaseLayoutItem
	{
		public UIElement Control
		{
			get { return Content as UIElement; }
		}
	}

	public class DocumentPanel : ContentItem
	{
	}

	public interface IDockController
	{
		BaseLayoutItem ActiveItem { get; }

		void Activate(BaseLayoutItem item);

		bool Close(BaseLayoutItem item);
	}

	/// <summary>
	/// 항목 활성화와 닫기. 활성 문서가 하나도 없으면 최상위 그룹(LayoutRoot)이 활성이 된다.
	/// </summary>
	internal class DockController : IDockController
	{
		private readonly DockLayoutManager m_manager;

		public DockController(DockLayoutManager manager)
		{
			m_manager = manager;
		}

		public BaseLayoutItem ActiveItem { get; private set; }

		public void Activate(BaseLayoutItem item)
		{
			if (item == null || item.Manager != m_manager)
				return;

			if (ActiveItem != null && ActiveItem != item)
				ActiveItem.IsActive = false;

			ActiveItem = item;
			item.IsActive = true;

			var group = item.Parent as DocumentGroup;
			if (group != null)
				group.Select(item);

			if (item is ContentItem)
				(((ContentItem)item).Control as FrameworkElement)?.Focus();
		}

		public bool Close(BaseLayoutItem item)
		{
			var group = item?.Parent;
			if (group == null)
				return false;

			int index = group.Items.IndexOf(item);
			group.Remove(item);
			item.IsActive = false;

			BaseLayoutItem next = null;
			if (group.Items.Count > 0)
			{
				next = group.Items[System.Math.Min(index, group.Items.Count - 1)];
			}
			else if (group is DocumentGroup && group.Parent != null)
			{
				// 마지막 문서가 닫히면 빈 문서 그룹도 없앤다.
				group.Parent.Remove(group);
			}

			if (ActiveItem == item || ActiveItem == group || ActiveItem == null)
			{
				ActiveItem = null;
				Activate(next ?? m_manager.LayoutRoot);
			}
			return true;
		}
	}

	/// <summary>
	/// 도킹 영역. Background 와 ContextMenu 는 WPF 의 것을 그대로 쓰고, XAML 의 내용은 LayoutRoot 가 된다.
	/// </summary>
	[ContentProperty("LayoutRoot")]
	public class DockLayoutManager : Border
	{
		private LayoutGroup m_layoutRoot;

		public DockLayoutManager()
		{
			DockController = new DockController(this);
			LayoutRoot = new LayoutGroup();
		}

		public IDockController DockController { get; }

		public ObservableCollection<BaseLayoutItem> DecomposedItems { get; } = new ObservableCollection<BaseLayoutItem>();

		public BarManagerActionCollection ContextMenuCustomizations { get; } = new BarManagerActionCollection();

		public LayoutGroup LayoutRoot
		{
			get { return m_layoutRoot; }
			set
			{
				if (m_layoutRoot != null)
					m_layoutRoot.Owner = null;
				m_layoutRoot = value;
				m_layoutRoot.Owner = this;
				Child = m_layoutRoot;
				DockController.Activate(m_layoutRoot);
			}
		}

		public BaseLayoutItem[] GetItems()
		{
			return LayoutRoot.Flatten().ToArray();
		}

		public BaseLayoutItem GetItem(string name)
		{
			return LayoutRoot.Flatten().FirstOrDefault(i => i.Name == name);
		}
	}
}
