// Stand-in for the maker's licence server (it can't be had here). Compiled into MELSAVIA (see MELSAVIA.csproj).
// It refuses every request: MELSAVIA runs as the trial version ([체험판]) with no PDA licences.
// No key, setting or date makes it pass.
namespace MELSAVIA.Modules
{
	public static class LicenseServer
	{
		/// <summary>
		/// 라이선스 요청. 승인되면 true 와 PDA 사용 인원 수.
		/// </summary>
		public static bool Request(string _officeName, string _userID, out int _pdaLicenseNum)
		{
			_pdaLicenseNum = 0;
			return false;
		}
	}
}
