// MainWindow 가 가져오는(using) 이름공간 중 내용이 없는 것들.
// 백업 화면, 대화상자들은 없다: 이름공간만 있도록 둔다.
namespace MELSAVIA.BackupUI
{
	/// <summary>
	/// Both classes share one name without clashing, because their namespaces differ.
	/// </summary>
	internal static class NamespaceDoc
	{
	}
}

namespace MELSAVIA.Dialogs
{
	internal static class NamespaceDoc
	{
	}
}
