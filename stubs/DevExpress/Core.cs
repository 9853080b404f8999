// Stand-in for DevExpress.Xpf.Core (DevExpress WPF can't be had here): only the members MELSAVIA's MainWindow calls.
namespace DevExpress.Xpf.Core
{
	/// <summary>
	/// 시작 화면. 이 대체본은 시작 화면을 띄우지 않으므로 IsActive 는 항상 false 이다.
	/// </summary>
	public static class DXSplashScreen
	{
		public static bool IsActive { get; private set; }

		public static void Close()
		{
			IsActive = false;
		}
	}

	public enum TabContentCacheMode
	{
		None,
		CacheAllTabs,
		CacheTabsOnSelecting,
	}
}
