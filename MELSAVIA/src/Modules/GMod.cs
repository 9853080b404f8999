using System;
using System.Globalization;
using System.IO;
using System.Windows;

namespace MELSAVIA.Modules
{
	/// <summary>
	/// 프로그램 공통 함수
	/// </summary>
	public static class GMod
	{
		/// <summary>사용자별 설정, 오류 기록을 두는 폴더 (%LOCALAPPDATA%\MELSAVIA)</summary>
		public static string AppDataFolder
		{
			// Under LocalApplicationData, so settings and the log are kept per Windows user on
			// this machine.
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MELSAVIA"); }
		}

		/// <summary>
		/// 로그인 사용자의 창별 설정 (실행이 바뀌어도 남는다)
		/// </summary>
		/// <param name="_formName">창 이름</param>
		/// <param name="_no">설정 번호 (같은 창의 설정을 나눌 때)</param>
		public static IConfigManager GetUserConfig(string _formName, int _no)
		{
			// Before anyone logs in, settings go under the folder "_".
			string userID = GVar.LoginUser == null ? "_" : GVar.LoginUser.UserID;
			string fileName = string.Format("{0}_{1}.xml", _formName, _no);

			// Invalid characters become '_' so an ID or form name containing ':' or '/' still
			// forms one valid file name; "a/b" and "a_b" then share a file.
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				userID = userID.Replace(c, '_');
				fileName = fileName.Replace(c, '_');
			}

			return new UserConfigFile(Path.Combine(AppDataFolder, "UserConfig", userID, fileName));
		}

		/// <summary>
		/// 예외 처리: 오류 기록 파일에 남기고 알림창을 띄운다.
		/// </summary>
		public static void ExceptionCommon(Exception _ex, bool _isShowMsgBox = true, string _msg = "")
		{
			// Failure to write the log is ignored so the error box below still appears.
			try
			{
				Directory.CreateDirectory(AppDataFolder);
				File.AppendAllText(Path.Combine(AppDataFolder, "error.log"),
					string.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}{2}{3}{2}", DateTime.Now, _msg, Environment.NewLine, _ex));
			}
			catch (Exception)
			{
			}

			if (_isShowMsgBox)
			{
				// With no _msg only the exception message is shown; otherwise _msg, a blank line,
				// then the exception message.
				string text = _msg == string.Empty ? _ex.Message : _msg + "\n\n" + _ex.Message;
				MessageBox.Show(text, "오류", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// 숫자로 바꾼다. 바꿀 수 없으면 0.
		/// </summary>
		public static double ConvertToDouble(string _value)
		{
			double dValue;
			// Current culture first, then invariant, so "1.5" still parses where ',' is the
			// decimal mark. NumberStyles.Any allows group separators and currency symbols; null or
			// empty text gives 0.
			if (double.TryParse(_value, NumberStyles.Any, CultureInfo.CurrentCulture, out dValue))
				return dValue;
			if (double.TryParse(_value, NumberStyles.Any, CultureInfo.InvariantCulture, out dValue))
				return dValue;
			return 0;
		}
	}
}
