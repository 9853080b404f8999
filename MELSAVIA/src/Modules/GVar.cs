using System.Reflection;
using MjLib;
using MjLib.DB;

namespace MELSAVIA.Modules
{
	/// <summary>
	/// 프로그램 전역 변수
	/// </summary>
	public static class GVar
	{
		/// <summary>설정에 저장된 암호문(AES128)을 푸는 키</summary>
		public const string CRYPT_KEY = "MjMelsaviaKey128";

		public static string AppVer = Assembly.GetExecutingAssembly().GetName().Version.ToString();

		/// <summary>메인 DB 연결 (App 시작 시 연다)</summary>
		public static Database Db;

		public static MyPC MyPC = new MyPC();

		public static LicenseInfo License;

		/// <summary>
		/// Null until login; GMod.GetUserConfig falls back to "_" while it is null.
		/// </summary>
		public static LoginUserInfo LoginUser;

		public static AuthManager Auth;
	}

	/// <summary>
	/// 라이선스 확인 결과
	/// </summary>
	public class LicenseInfo
	{
		/// <summary>PDA 사용 인원 (0 = 없음)</summary>
		public int PdaLicenseNum { get; private set; }

		/// <summary>체험판 여부 (라이선스가 승인되지 않음)</summary>
		public bool IsDemoUser { get; private set; }

		public static LicenseInfo Check(LoginUserInfo _user)
		{
			int pdaNum;
			// A failed request always counts as demo with no PDA seats, whatever pdaNum holds.
			bool bOk = LicenseServer.Request(_user.OfficeName, _user.UserID, out pdaNum);

			return new LicenseInfo
			{
				IsDemoUser = !bOk,
				PdaLicenseNum = bOk ? pdaNum : 0,
			};
		}
	}

	public enum AuthorityType
	{
		/// <summary>조회 또는 사용</summary>
		VIEW_OR_USE = 0,
	}
}
