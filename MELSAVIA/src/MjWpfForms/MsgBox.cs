/*
 * Wraps MessageBox.Show with a fixed caption and icon: ShowYesNo asks a Yes/No question and
 * ShowInformation shows an OK-only notice, and each returns the button that was clicked.
 */
using System.Windows;

namespace MjWpfForms
{
	/// <summary>
	/// 알림창
	/// </summary>
	public static class MsgBox
	{
		public static MessageBoxResult ShowYesNo(string _msg)
		{
			return MessageBox.Show(_msg, "확인", MessageBoxButton.YesNo, MessageBoxImage.Question);
		}

		public static MessageBoxResult ShowInformation(string _msg)
		{
			return MessageBox.Show(_msg, "알림", MessageBoxButton.OK, MessageBoxImage.Information);
		}
	}
}
