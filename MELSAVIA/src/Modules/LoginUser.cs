/*
 * Loads the logged-in user and the office name from users and offices by user ID. AuthManager then
 * answers per-window permission questions from user_auth for that user's code. Both build their
 * SQL with Database.InsertAppendA and read a single row through GetDataRow.
 */
using System;
using System.Data;
using System.Text;
using MjLib.DB;

namespace MELSAVIA.Modules
{
	/// <summary>
	/// 로그인 사용자 (users, offices)
	/// </summary>
	public class LoginUserInfo
	{
		public int UserCode { get; private set; }
		public string UserID { get; private set; }
		public string UserName { get; private set; }
		public bool IsAdmin { get; private set; }
		public int OfficeCode { get; private set; }
		public string OfficeName { get; private set; }

		/// <summary>
		/// 사용자 ID 로 읽는다. 없거나 오류이면 null.
		/// </summary>
		public static LoginUserInfo Load(Database _db, string _userID)
		{
			var sbID = new StringBuilder();
			// The builder is empty, so this writes only the quoted, escaped ID with no leading
			// comma.
			_db.InsertAppendA(sbID, _userID);

			string strSQL = "SELECT u.code, u.userid, u.username, u.isadmin, u.ocode, IFNULL(o.name, '') AS office_name"
				+ " FROM users AS u LEFT JOIN offices AS o ON o.code = u.ocode"
				+ " WHERE u.userid = " + sbID.ToString();

			// GetDataRow is silent and returns null both for no matching user and for a query
			// error.
			DataRow row = _db.GetDataRow(strSQL);
			if (row == null)
				return null;

			// Only isadmin = 1 counts as admin, so a value such as 2 gives false.
			return new LoginUserInfo
			{
				UserCode = Convert.ToInt32(row["code"]),
				UserID = row["userid"].ToString(),
				UserName = row["username"].ToString(),
				IsAdmin = Convert.ToInt32(row["isadmin"]) == 1,
				OfficeCode = Convert.ToInt32(row["ocode"]),
				OfficeName = row["office_name"].ToString(),
			};
		}
	}

	/// <summary>
	/// 사용자 권한 (user_auth)
	/// </summary>
	public class AuthManager
	{
		private readonly Database m_db;
		private readonly int m_userCode;

		public AuthManager(Database _db, int _userCode)
		{
			m_db = _db;
			m_userCode = _userCode;
		}

		/// <summary>
		/// 창(폼 이름)에 대한 권한. 기록이 없으면 _defaultValue.
		/// </summary>
		/// <param name="_isShowMessage">권한이 없을 때 알림창을 띄울지</param>
		public bool GetValue(string _formName, AuthorityType _type, bool _isShowMessage, bool _defaultValue)
		{
			// The form name becomes a quoted literal, and the user code and the enum value are
			// inserted as plain numbers.
			var sbName = new StringBuilder();
			m_db.InsertAppendA(sbName, _formName);

			string strSQL = string.Format("SELECT auth_value FROM user_auth WHERE user_code = {0} AND form_name = {1} AND auth_type = {2}",
				m_userCode, sbName.ToString(), (int)_type);

			DataRow row = m_db.GetDataRow(strSQL);
			// A missing row or a failed query gives _defaultValue. A stored auth_value of 1 is
			// true, and any other value is false.
			bool bValue = row == null ? _defaultValue : Convert.ToInt32(row["auth_value"]) == 1;

			// The notice appears only when the result is false.
			if (!bValue && _isShowMessage)
				MjWpfForms.MsgBox.ShowInformation("권한이 없습니다.");

			return bValue;
		}
	}
}
