using MjLib.DB;

namespace ZenroVia
{
    /// <summary>
    /// 계정별 적요 (TABLE: account_briefs)
    /// </summary>
    static class AccountBriefsTable
    {
        /// <summary>
        /// 계정과목, 전표구분, 적요번호의 적요내용 (없으면 빈 문자열)
        /// </summary>
        public static string GetBriefCont(string _accountCode, AccountBookType _slipType, sbyte _briefNo, Database _db)
        {
            // The slip type is cast to sbyte so the query compares its numeric code, not the enum
            // member name.
            string sSql = string.Format("SELECT brief_cont FROM account_briefs WHERE account_code = '{0}' AND slip_type = {1} AND brief_no = {2}",
                GMod.CnvSQLData(_accountCode), (sbyte)_slipType, _briefNo);

            return _db.ExecuteScalar(sSql, true);
        }
    }
}
