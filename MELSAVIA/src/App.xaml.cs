/*
 * Runs startup in a fixed order: it opens the shared connection in GVar.Db from the settings,
 * loads the configured user, and builds GVar.Auth and GVar.License from that user before it shows
 * the main window. If the connection or the user fails, it shows a message and shuts down with
 * exit code 1 before any window exists. Application_Exit closes the connection whenever GVar.Db
 * was assigned.
 */
using System.Windows;
using MjLib.DB;
using MELSAVIA.Modules;
using MELSAVIA.Properties;

namespace MELSAVIA
{
	/// <summary>
	/// 프로그램 시작: 설정의 DB 에 접속하고, 설정의 사용자로 로그인한 뒤 메인창을 띄운다.
	/// (로그인 화면은 없다)
	/// </summary>
	public partial class App : Application
	{
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			Settings set = Settings.Default;

			GVar.Db = new DbMySQL();
			if (!GVar.Db.OpenDB(set.DbHost, set.DbName, set.DbUser, set.DbPassword, false, ";allow user variables=true;CharSet=utf8;default command timeout=3600;"))
			{
				MessageBox.Show(string.Format("DB 에 접속할 수 없습니다.\n\n{0}@{1}/{2}", set.DbUser, set.DbHost, set.DbName), "MELSAVIA");
				Shutdown(1);
				return;
			}

			// Load returns null both when no row matches and when the query fails, so either case
			// ends the program here.
			GVar.LoginUser = LoginUserInfo.Load(GVar.Db, set.LoginUserID);
			if (GVar.LoginUser == null)
			{
				MessageBox.Show(string.Format("사용자 '{0}' 이(가) 없습니다. (users 테이블)", set.LoginUserID), "MELSAVIA");
				GVar.Db.CloseDB(true);
				Shutdown(1);
				return;
			}

			GVar.Auth = new AuthManager(GVar.Db, GVar.LoginUser.UserCode);
			// Check reads OfficeName and UserID, so it needs the loaded user.
			GVar.License = LicenseInfo.Check(GVar.LoginUser);

			var mainWindow = new MainWindow();
			MainWindow = mainWindow;
			mainWindow.Show();
		}

		private void Application_Exit(object sender, ExitEventArgs e)
		{
			if (GVar.Db != null)
				GVar.Db.CloseDB(true);
		}
	}
}
