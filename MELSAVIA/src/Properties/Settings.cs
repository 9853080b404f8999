using System.Configuration;

namespace MELSAVIA.Properties
{
	/// <summary>
	/// 프로그램 설정 (MELSAVIA.exe.config).
	/// 접속 설정은 프로그램 설정(applicationSettings), 메인창 배경/원격CID 는 사용자 설정(userSettings, Save() 로 저장).
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		/// <summary>
		/// Synchronized returns a wrapper that locks around each setting access.
		/// </summary>
		private static Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		#region 접속 (프로그램 설정)
		/// <summary>DB 서버 주소</summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("127.0.0.1")]
		public string DbHost
		{
			// Application-scoped settings have no setter; values come from the .config file or
			// these defaults.
			get { return (string)this["DbHost"]; }
		}

		/// <summary>DB 이름</summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("melsavia")]
		public string DbName
		{
			get { return (string)this["DbName"]; }
		}

		/// <summary>메인 프로그램 DB 계정 (이름_m1)</summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("melsavia_m1")]
		public string DbUser
		{
			get { return (string)this["DbUser"]; }
		}

		/// <summary>메인 프로그램 DB 계정 비밀번호</summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("melsavia_pw")]
		public string DbPassword
		{
			get { return (string)this["DbPassword"]; }
		}

		/// <summary>수집 프로그램 DB 계정 (이름_m2) 비밀번호. GVar.CRYPT_KEY 로 AES128 암호화한 Base64 문자열</summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("JG1VnM8isiAKXYd60+JB2g==")]
		public string DbPasswordM2
		{
			get { return (string)this["DbPasswordM2"]; }
		}

		/// <summary>로그인 사용자 ID (users.userid)</summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("admin")]
		public string LoginUserID
		{
			get { return (string)this["LoginUserID"]; }
		}
		#endregion

		#region 메인창 (사용자 설정)
		/// <summary>true = 로고 보이기, false = 로고 없앰</summary>
		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool MainWindowBackgroundImgClear
		{
			// True shows the logo, as the summary states, whatever the name suggests.
			get { return (bool)this["MainWindowBackgroundImgClear"]; }
			// User-scoped values persist only after Settings.Default.Save() is called.
			set { this["MainWindowBackgroundImgClear"] = value; }
		}

		/// <summary>로고 이미지 파일 경로 ("" = 기본 로고)</summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string MainWindowBackgroundImg
		{
			get { return (string)this["MainWindowBackgroundImg"]; }
			set { this["MainWindowBackgroundImg"] = value; }
		}

		/// <summary>(int)TileMode: 4 = 타일형, 0 = 가운데</summary>
		[UserScopedSetting]
		[DefaultSettingValue("4")]
		public int MainWindowBackgroundTileMode
		{
			// Cast to TileMode when applied: TileMode.Tile is 4 and TileMode.None is 0.
			get { return (int)this["MainWindowBackgroundTileMode"]; }
			set { this["MainWindowBackgroundTileMode"] = value; }
		}

		/// <summary>배경색 (색 이름 또는 #AARRGGBB, "" = 기본)</summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string MainWindowBackgroundColor
		{
			get { return (string)this["MainWindowBackgroundColor"]; }
			set { this["MainWindowBackgroundColor"] = value; }
		}

		/// <summary>원격 CID 사용</summary>
		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool OpenSeeIDUse
		{
			get { return (bool)this["OpenSeeIDUse"]; }
			set { this["OpenSeeIDUse"] = value; }
		}

		/// <summary>원격 CID 종류: 1 = 서버, 그 외 = 클라이언트</summary>
		[UserScopedSetting]
		[DefaultSettingValue("0")]
		public int OpenSeeIDType
		{
			// Any value other than 1, including the default 0, means client.
			get { return (int)this["OpenSeeIDType"]; }
			set { this["OpenSeeIDType"] = value; }
		}
		#endregion
	}
}
