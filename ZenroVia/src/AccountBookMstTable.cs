/*
 * Stores accounting vouchers as master rows in accountbook_m, whose detail lines live in
 * accountbook_d under the same midx. Inserting a master first numbers it: AssignDealNum takes the
 * next dealseq for the row's dealdate and ocode and builds dealnum. The SQL is then written
 * through the m_db append helpers, and on success the new key and timestamps are copied into the
 * DataRow before AcceptChanges. The static balance methods add a prior-year carry-forward row to
 * this year's detail totals in one UNION ALL query. AddMonthlyAccount and AddDailyAccount insert
 * subtotal rows into a date-grouped DataTable, tagged by rowtype 0 (daily), 1 (monthly) and 2
 * (running total).
 */
using System;
using System.Linq;
using System.Text;
using System.Data;

using MjLib;
using MjLib.DB;
using MjLib.Json;
using MjLib.Win;

namespace ZenroVia
{
    /// <summary>
    /// 회계 전표 테이블 관련 클래스 (TABLE: accountbook_m)
    /// </summary>
    class AccountBookMstTable : TableBase
    {
        private const string TABLE_NAME = "accountbook_m";
        /// <summary>
        /// Detail table used by DeleteRow, DeleteDetails and DeleteEmptyMaster, which match its
        /// midx column against the master key.
        /// </summary>
        private const string TABLE_DET_NAME = "accountbook_d";
        /// <summary>
        /// Primary key of the master and also the link column in the detail table, so one value is
        /// enough for DeleteRow to delete both sides.
        /// </summary>
        private const string CODE_FIELD = "midx";

        public AccountBookMstTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }

        /// <summary>
        /// SQL 문자열 리터럴에 넣을 값의 특수문자 처리
        /// </summary>
        private static string EscapeSqlString(string _value)
        {
            // A null value passes through unchanged; String.Format renders a null argument as an
            // empty string, so the SQL literal becomes ''.
            if (_value == null)
                return null;
            // Backslashes are doubled, then quotes, so a value such as a'b\c becomes a''b\\c and
            // neither character can close or escape the surrounding quote in a MySQL-style
            // literal.
            return _value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// DataRow 데이터로 새행 입력
        /// </summary>
        /// <param name="_dtRow">저장할 DataRow 데이터</param>
        /// <returns>성공시 true, 실패시 false</returns>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // Callers that have already run IsValidInput pass true to skip a second check; a
            // failed check returns false before any numbering or SQL.
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.ADDNEW, _dtRow))
                    return false;
            }

            // 회계장부 전표번호 채번하기
            AssignDealNum(_dtRow);

            // At this point AssignDealNum has already written dealseq and dealnum into the row,
            // and they stay there even if the INSERT below fails.
            string fStr;
            StringBuilder fStrTmp = new StringBuilder();
            // data_updated is not in the column list; after a successful insert only the local row
            // gets a value for it.
            fStr = "INSERT INTO accountbook_m (dealdate, dealseq, dealnum, ocode, input_type, remarks, data_created, data_creator, data_updater) VALUES (";
            m_db.InsertAppendD(fStrTmp, _dtRow["dealdate"]);
            m_db.InsertAppendN(fStrTmp, _dtRow["dealseq"]);
            m_db.InsertAppendA(fStrTmp, _dtRow["dealnum"]);
            m_db.InsertAppendN(fStrTmp, _dtRow["ocode"]);
            m_db.InsertAppendN(fStrTmp, _dtRow["input_type"]);
            m_db.InsertAppendA(fStrTmp, _dtRow["remarks"]);
            // The SQL stores NOW() for data_created, while the row copy below is set from
            // DateTime.Now, so the stored time and the local time can differ slightly.
            m_db.InsertAppendN(fStrTmp, "NOW()");
            m_db.InsertAppendN(fStrTmp, _dtRow["data_creator"]);
            m_db.InsertAppendN(fStrTmp, _dtRow["data_updater"]);
            fStrTmp.Append(")");
            fStr += fStrTmp.ToString();
            // A result of zero or less counts as failure; the row then keeps its pending changes
            // because AcceptChanges is not reached.
            if (m_db.ExecuteNonQuerySilent(fStr) <= 0)
                return false;
            // This is read right after the INSERT on the same m_db, so it yields the midx
            // generated for this row; another insert through m_db in between would change it.
            int lastMidx = m_db.GetLastInsertID();
            _dtRow[KeyField] = lastMidx;
            DateTime now = DateTime.Now;
            _dtRow["data_created"] = now;
            _dtRow["data_updated"] = now;
            // Marks the row Unchanged so the DataTable no longer reports it as needing a save,
            // since the database now holds these values.
            _dtRow.AcceptChanges();
            return true;
        }

        /// <summary>
        /// Numbers a voucher within its day and site. It takes the next dealseq among master rows
        /// with the same dealdate and ocode, then builds dealnum from the date as yyMMdd, dealseq
        /// padded to four digits and data_creator padded to two. With sequence 7 and creator 3 the
        /// twelve-character result ends in 000703. InsertRow calls it, and UpdateField calls it
        /// when dealdate changes.
        /// </summary>
        private void AssignDealNum(DataRow _dtRow)
        {
            int dealSeq = 0;
            string strDealNum = string.Empty;

            // These are direct casts: dealdate must hold a DateTime and ocode an int. Any other
            // value, DBNull included, throws InvalidCastException before a query runs.
            DateTime dtDealDate = (DateTime)_dtRow["dealdate"];
            int ocode = (int)_dtRow["ocode"];

            // The filter keeps sequences separate per date and per ocode, so two sites can have
            // the same dealseq on the same day.
            string strWhere = string.Format("dealdate = '{0}'", dtDealDate.ToString("yyyy-MM-dd"));
            strWhere += string.Format(" AND ocode = {0}", ocode);
            dealSeq = m_db.GetNextSeq(TABLE_NAME, "dealseq", strWhere, -1);
            _dtRow["dealseq"] = dealSeq;
            // D4 pads but never cuts, so sequence 12345 gives five digits and a longer dealnum;
            // likewise {0:D2} turns creator 3 into 03 but leaves 123 as three digits.
            strDealNum = dtDealDate.ToString("yyMMdd") + dealSeq.ToString("D4") + string.Format("{0:D2}", _dtRow["data_creator"]);
            _dtRow["dealnum"] = strDealNum;
        }

        /// <summary>
        /// DataRow 데이터로 해당 행 수정
        /// </summary>
        /// <param name="_dtRow">검증할 DataRow 데이터</param>
        /// <returns>성공시 true, 실패시 false</returns>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.EDIT, _dtRow))
                    return false;
            }

            string fStr;
            StringBuilder fStrTmp = new StringBuilder();
            // Only dealdate, ocode, remarks and data_updater are written. Unlike the dealdate path
            // of UpdateField, dealseq and dealnum are not recomputed here even when dealdate
            // changed.
            fStr = "UPDATE accountbook_m SET ";
            m_db.UpdateAppendD(fStrTmp, _dtRow, "dealdate");
            m_db.UpdateAppendN(fStrTmp, _dtRow, "ocode");
            m_db.UpdateAppendA(fStrTmp, _dtRow, "remarks");
            m_db.UpdateAppendN(fStrTmp, _dtRow, "data_updater");
            // The key value is placed as is into the WHERE clause; when no row is affected, the
            // method returns false and the row keeps its pending changes.
            fStrTmp.AppendFormat(" WHERE {0}={1}", KeyField, _dtRow[KeyField]);
            fStr += fStrTmp.ToString();
            if (m_db.ExecuteNonQuerySilent(fStr) <= 0)
                return false;
            // Only the local copy gets the timestamp; this UPDATE statement does not set
            // data_updated.
            _dtRow["data_updated"] = DateTime.Now;
            _dtRow.AcceptChanges();
            return true;
        }

        /// <summary>
        /// DataRow 변경된 항목만 수정처리 적용 1줄
        /// </summary>
        /// <param name="_dtRow">검증할 DataRow 데이터</param>
        /// <param name="_fieldName">DB에 적용할 Field명</param>
        /// <returns>성공시 true, 실패시 false</returns>
        public bool UpdateField(DataRow _dtRow, string _fieldName, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.EDIT, _dtRow))
                    return false;
            }

            string fStr;
            StringBuilder fStrTmp = new StringBuilder();
            fStr = string.Format("UPDATE {0} SET ", TABLE_NAME);
            // Chooses what to write for the single named field; every path then appends
            // data_updater and the key filter.
            switch (_fieldName)
            {
                case "dealdate":
                    m_db.UpdateAppendD(fStrTmp, _dtRow, _fieldName);
                    // Renumbers from the new dealdate, which is already in the row, and writes
                    // dealseq and dealnum in the same statement, so the stored number matches the
                    // stored date.
                    AssignDealNum(_dtRow);
                    m_db.UpdateAppendN(fStrTmp, _dtRow, "dealseq");
                    m_db.UpdateAppendA(fStrTmp, _dtRow, "dealnum");
                    break;
                case "data_updated":
                    // For data_updated the server's NOW() is written instead of the row's value.
                    m_db.UpdateAppendN(fStrTmp, "data_updated", "NOW()");
                    break;
                default:
                    // Any other field name becomes the column name exactly as given, with its
                    // value taken from the row through UpdateAppendA.
                    m_db.UpdateAppendA(fStrTmp, _dtRow, _fieldName);
                    break;
            }
            m_db.UpdateAppendN(fStrTmp, _dtRow, "data_updater");
            fStrTmp.AppendFormat(" WHERE {0}={1}", KeyField, _dtRow[KeyField]);
            fStr += fStrTmp.ToString();
            if (m_db.ExecuteNonQuerySilent(fStr) <= 0)
                return false;

            // When the field was data_updated the local value is left alone, because the server
            // time written by NOW() is not read back.
            if (_fieldName != "data_updated")
                _dtRow["data_updated"] = DateTime.Now;
            _dtRow.AcceptChanges();
            return true;
        }

        /// <summary>
        /// UPDATE data_updated, data_updater only
        /// </summary>
        public bool UpdateDataTimeOnly(int _midx, int _updateUser)
        {
            // Touches only the audit columns of one master found by midx, without needing a
            // DataRow. Returns false when no row was affected, for example for an unknown midx.
            string fStr;
            StringBuilder fStrTmp = new StringBuilder();
            fStr = string.Format("UPDATE {0} SET ", TABLE_NAME);
            m_db.UpdateAppendN(fStrTmp, "data_updated", "NOW()");
            m_db.UpdateAppendN(fStrTmp, "data_updater", _updateUser);
            fStrTmp.AppendFormat(" WHERE {0}={1}", KeyField, _midx);
            fStr += fStrTmp.ToString();
            if (m_db.ExecuteNonQuerySilent(fStr) <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// 코드로 삭제
        /// </summary>
        /// <param name="_code">삭제할 행의 코드</param>
        /// <returns>성공시 true, 실패시 false</returns>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
            {
                if (!IsValidDelete((_code)))
                    return false;
            }

            // Detail lines are removed first and their count is ignored, because a master with no
            // lines is valid. Only the result of the master delete decides the return value.
            m_db.ExecuteDeleteN(TABLE_DET_NAME, CODE_FIELD, _code);

            if (m_db.ExecuteDeleteN(TableName, KeyField, _code) <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// 저장전 입력된 파라미터등에 대해 사전 검증
        /// </summary>
        /// <param name="_saveMode">저장모드[0:신규저장, 1:기존값수정]</param>
        /// <param name="_dtRow">저장할 DataRow 데이터</param>
        /// <returns>통과시 true, 실패시 false</returns>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow))
                return false;

            return true;
        }

        /// <summary>
        /// 삭제전 입력된 파라미터등에 대해 사전 검증
        /// </summary>
        /// <param name="_code">삭제할 행의 코드</param>
        /// <returns>통과시 true, 실패시 false</returns>
        public override bool IsValidDelete(string _code)
        {
            if (!base.IsValidDelete(_code))
                return false;

            return true;
        }

        /// <summary>
        /// 새행 Pre Fetch Data
        /// </summary>
        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        /// <summary>
        /// 회계연결정보가 등록된 상태에서 해당 회계전표를 삭제할 경우,
        /// 회계연결정보를 초기화 처리한다.
        /// </summary>
        /// <param name="_acntMidx">회계전표 식별자</param>
        /// <param name="_dealdate">거래일자</param>
        /// <param name="_inputPath">데이터 입력경로</param>
        /// <returns>성공시 0보다 큰 값</returns>
        public int RemoveAcntLink(int _acntMidx, DateTime _dealdate, object _inputPath)
        {
            // Clears the link on the source rows that produced this voucher. Returns -1 when
            // _inputPath does not convert to a defined DataInputPath, 0 for a defined path that is
            // not one of the automatic ones, and otherwise the affected row count from
            // ExecuteNonQuery.
            int intPath = 0;
            // Convert.ToInt32 maps null to 0 and throws for text that is not a number.
            intPath = Convert.ToInt32(_inputPath);
            if (!Enum.IsDefined(typeof(DataInputPath), intPath))
                return -1;

            StringBuilder strSql = new StringBuilder();
            string tableName;
            DataInputPath inputPath = (DataInputPath)intPath;
            switch (inputPath)
            {
                case DataInputPath.ACNT_AUTO_BUY:
                case DataInputPath.ACNT_AUTO_SALE:
                    // Purchase and sale masters also reset acnt_stat to 0, besides clearing
                    // accountbook_code.
                    tableName = inputPath == DataInputPath.ACNT_AUTO_BUY ? "buy_m" : "sale_m";

                    strSql.AppendFormat("UPDATE {0} SET ", tableName);
                    strSql.Append("acnt_stat = 0");
                    strSql.Append(", accountbook_code = NULL");
                    // Assigning data_updated to itself keeps its value; in MySQL this explicit
                    // assignment also stops an ON UPDATE CURRENT_TIMESTAMP column from refreshing.
                    strSql.Append(", data_updated = data_updated");
                    // A row must match both the voucher date and the voucher code, so a source row
                    // whose date differs from _dealdate keeps its link.
                    strSql.AppendFormat(" WHERE dealdate = '{0}'", _dealdate.ToString("yyyy-MM-dd"));
                    strSql.AppendFormat(" AND accountbook_code = {0}", _acntMidx);
                    break;
                case DataInputPath.ACNT_AUTO_PAY:
                case DataInputPath.ACNT_AUTO_RECV:
                    tableName = inputPath == DataInputPath.ACNT_AUTO_PAY ? "payment" : "receive";
                    strSql.AppendFormat("UPDATE {0} SET ", tableName);
                    strSql.Append("accountbook_code = NULL");
                    strSql.Append(", data_updated = data_updated");
                    strSql.AppendFormat(" WHERE dealdate = '{0}'", _dealdate.ToString("yyyy-MM-dd"));
                    strSql.AppendFormat(" AND accountbook_code = {0}", _acntMidx);
                    break;
                case DataInputPath.ACNT_AUTO_TAX_BUY:
                case DataInputPath.ACNT_AUTO_TAX_SALE:
                    tableName = inputPath == DataInputPath.ACNT_AUTO_TAX_BUY ? "buy_tax_m" : "sale_tax_m";
                    strSql.AppendFormat("UPDATE {0} SET ", tableName);
                    strSql.Append("accountbook_code = NULL");
                    strSql.Append(", data_updated = data_updated");
                    // Tax invoice tables are matched on writedate instead of dealdate.
                    strSql.AppendFormat(" WHERE writedate = '{0}'", _dealdate.ToString("yyyy-MM-dd"));
                    strSql.AppendFormat(" AND accountbook_code = {0}", _acntMidx);
                    break;
                default:
                    return 0;
            }

            return m_db.ExecuteNonQuery(strSql.ToString());
        }

        /// <summary>
        /// Deletes the master only when no detail line references it. The affected row count is
        /// returned, so 0 means that lines remain or that the midx does not exist.
        /// </summary>
        public int DeleteEmptyMaster(int _midx)
        {
            string strSql = string.Format("DELETE a FROM {0} AS a WHERE a.midx = {1} AND NOT EXISTS (SELECT 1 FROM {2} AS b WHERE a.midx = b.midx)", TABLE_NAME, _midx, TABLE_DET_NAME);
            return m_db.ExecuteNonQuerySilent(strSql);
        }

        /// <summary>
        /// Removes every line of one voucher but leaves the master; DeleteEmptyMaster can remove
        /// the master afterwards.
        /// </summary>
        public int DeleteDetails(int _midx)
        {
            string strSql = string.Format("DELETE FROM {0} WHERE midx = {1}", TABLE_DET_NAME, _midx);
            return m_db.ExecuteNonQuerySilent(strSql);
        }

        /// <summary>
        /// 해당일자, 해당사업장으로 합산된 '현금' 잔액
        /// </summary>
        /// <param name="_date">기준일자</param>
        /// <param name="_ocode">사업장코드</param>
        public static double GetCashBalance(Database _db, DateTime _date, int _ocode)
        {
            // Cash balance up to and including _date. One UNION ALL row holds last year's closing
            // dr_amt for account 10100 from account_yearly_bs, and the other holds this year's
            // debits minus credits from January 1 to _date. The rows are summed: a carry-forward
            // of 500 with this year's 300 debit and 120 credit gives 680. Without a yearly row
            // only the second row exists.
            StringBuilder fStr = new StringBuilder();
            fStr.Append("SELECT IFNULL(b.dr_amt, 0) AS balance");
            fStr.Append(" FROM account_yearly_bs b");
            fStr.AppendFormat(" WHERE b.yyyy = {0}", _date.Year - 1);
            fStr.AppendFormat(" AND b.ocode = {0}", _ocode);
            fStr.Append(" AND b.account_code = '10100'");
            fStr.Append(" UNION ALL ");
            fStr.Append("SELECT IFNULL(SUM(d.dr_amt), 0) - IFNULL(SUM(d.cr_amt), 0) AS balance");
            fStr.Append(" FROM accountbook_m m");
            fStr.Append(" INNER JOIN accountbook_d d ON m.midx = d.midx");
            // The custom format copies -01-01 literally, giving January 1 of _date's year, so the
            // year-to-date window restarts each year.
            fStr.AppendFormat(" WHERE m.dealdate >= '{0:yyyy-01-01}'", _date);
            // <= includes entries dated _date itself, whereas the beginning-balance methods use <.
            fStr.AppendFormat(" AND m.dealdate <= '{0:yyyy-MM-dd}'", _date);
            fStr.AppendFormat(" AND m.ocode = {0}", _ocode);
            fStr.Append(" AND d.account_code = '10100'");
            DataTable dtTable = _db.GetDataTable(fStr.ToString(), true, true);
            if (dtTable == null)
                return 0;
            if (dtTable.Rows.Count == 0)
            {
                dtTable.Dispose();
                return 0;
            }
            double dBalance = 0;
            foreach (DataRow row in dtTable.Rows)
            {
                // The cast unboxes, so the balance column must come back as a double.
                dBalance += (double)row["balance"];
            }
            dtTable.Dispose();
            return dBalance;
        }

        /// <summary>
        /// 해당계정과목의 날짜까지의 합해진 잔액
        /// 전기이월 + 당기
        /// </summary>
        /// <param name="_date">yyyy-MM-dd</param>
        /// <param name="_ocode">사업장코드</param>
        public static double GetAccountBeginningBalance(Database _db, DateTime _date, string _accountCode, int _ocode, out double _debit, out double _credit)
        {
            //기초잔액
            _debit = 0;
            // Computes the beginning balance before _date: last year's closing debit and credit
            // from account_yearly_bs, plus this year's detail totals from January 1 up to but not
            // including _date. The out parameters receive the summed sides, and the sign of the
            // result comes from the account's balance_side in accounts. If the query returns
            // nothing, the method returns 0 with both outs at 0.
            _credit = 0;

            StringBuilder fStr = new StringBuilder();
            fStr.Append("SELECT IFNULL(b.dr_amt, 0) AS debit, IFNULL(b.cr_amt, 0) AS credit");
            fStr.Append(" FROM account_yearly_bs b");
            fStr.AppendFormat(" WHERE b.yyyy = {0}", _date.Year - 1);
            fStr.AppendFormat(" AND b.ocode = {0}", _ocode);
            fStr.AppendFormat(" AND b.account_code = '{0}'", EscapeSqlString(_accountCode));
            fStr.Append(" UNION ALL ");
            fStr.Append("SELECT IFNULL(SUM(d.dr_amt), 0) AS debit, IFNULL(SUM(d.cr_amt), 0) AS credit");
            fStr.Append(" FROM accountbook_m m");
            fStr.Append(" INNER JOIN accountbook_d d ON m.midx = d.midx");
            fStr.AppendFormat(" WHERE m.dealdate >= '{0:yyyy-01-01}'", _date);
            fStr.AppendFormat(" AND m.dealdate < '{0:yyyy-MM-dd}'", _date);
            fStr.AppendFormat(" AND m.ocode = {0}", _ocode);
            fStr.AppendFormat(" AND d.account_code = '{0}'", EscapeSqlString(_accountCode));
            DataTable dtTable = _db.GetDataTable(fStr.ToString(), true, true);
            if (dtTable == null)
                return 0;
            if (dtTable.Rows.Count == 0)
            {
                dtTable.Dispose();
                return 0;
            }
            double dBalance = 0;
            foreach (DataRow row in dtTable.Rows)
            {
                _debit += (double)row["debit"];
                _credit += (double)row["credit"];
            }
            dtTable.Dispose();

            //계정과목 잔액계산
            string strSql;
            sbyte balanceSide;
            // balance_side is looked up separately. A value equal to AccountDrCrType.Debit gives
            // debit minus credit, and any other value gives credit minus debit: with debit 1000
            // and credit 400 that is 600 or -600.
            strSql = string.Format("SELECT balance_side FROM accounts WHERE code = '{0}'", EscapeSqlString(_accountCode));
            balanceSide = Convert.ToSByte(_db.ExecuteScalar(strSql, false));
            if (balanceSide == (sbyte)AccountDrCrType.Debit)
                dBalance = _debit - _credit;
            else
                dBalance = _credit - _debit;

            return dBalance;
        }

        /// <summary>
        /// Same calculation, but the caller supplies the balance side, so accounts is not queried.
        /// With _isSumChildAccount and a code whose text from index 3 onward is 00, the filter
        /// becomes a prefix match on the first three characters: 10100 matches every code starting
        /// with 101. A code shorter than three characters makes Substring throw.
        /// </summary>
        public static double GetAccountBeginningBalance(Database _db, DateTime _date, string _accountCode, int _ocode, AccountDrCrType _balanceSide, bool _isSumChildAccount, out double _debit, out double _credit)
        {
            //기초잔액
            _debit = 0;
            _credit = 0;

            StringBuilder fStr = new StringBuilder();
            fStr.Append("SELECT IFNULL(b.dr_amt, 0) AS debit, IFNULL(b.cr_amt, 0) AS credit");
            fStr.Append(" FROM account_yearly_bs b");
            fStr.AppendFormat(" WHERE b.yyyy = {0}", _date.Year - 1);
            fStr.AppendFormat(" AND b.ocode = {0}", _ocode);
            if (_isSumChildAccount && _accountCode.Substring(3) == "00")
                fStr.AppendFormat(" AND b.account_code LIKE '{0}%'", EscapeSqlString(_accountCode.Substring(0, 3)));
            else
                fStr.AppendFormat(" AND b.account_code = '{0}'", EscapeSqlString(_accountCode));
            fStr.Append(" UNION ALL ");
            fStr.Append("SELECT IFNULL(SUM(d.dr_amt), 0) AS debit, IFNULL(SUM(d.cr_amt), 0) AS credit");
            fStr.Append(" FROM accountbook_m m");
            fStr.Append(" INNER JOIN accountbook_d d ON m.midx = d.midx");
            fStr.AppendFormat(" WHERE m.dealdate >= '{0:yyyy-01-01}'", _date);
            fStr.AppendFormat(" AND m.dealdate < '{0:yyyy-MM-dd}'", _date);
            fStr.AppendFormat(" AND m.ocode = {0}", _ocode);
            if (_isSumChildAccount && _accountCode.Substring(3) == "00")
                fStr.AppendFormat(" AND d.account_code LIKE '{0}%'", EscapeSqlString(_accountCode.Substring(0, 3)));
            else
                fStr.AppendFormat(" AND d.account_code = '{0}'", EscapeSqlString(_accountCode));
            DataTable dtTable = _db.GetDataTable(fStr.ToString(), true, true);
            if (dtTable == null)
                return 0;
            if (dtTable.Rows.Count == 0)
            {
                dtTable.Dispose();
                return 0;
            }
            double dBalance = 0;
            foreach (DataRow row in dtTable.Rows)
            {
                _debit += (double)row["debit"];
                _credit += (double)row["credit"];
            }
            dtTable.Dispose();

            if (_balanceSide == AccountDrCrType.Debit)
                dBalance = _debit - _credit;
            else
                dBalance = _credit - _debit;

            return dBalance;
        }

        /// <summary>
        /// Customer beginning balance before _date. It first reads the per-customer carry-forward
        /// in account_yearly_cust, then this year's detail lines for the ac_ccode. A null DataTable
        /// from either query is skipped rather than ending the method, so the other part still
        /// counts.
        /// </summary>
        public static double GetCustomerBeginningBalance(Database _db, DateTime _date, string _acntCustomerCode, string _accountCode, int _ocode, AccountDrCrType _balanceSide, bool _isSumChildAccount, out double _debit, out double _credit)
        {
            //기초잔액
            _debit = 0;
            _credit = 0;

            StringBuilder fStr = new StringBuilder();
            //차/대변 구하기(잔액이월)
            //accountbook_m, accountbook_d는 재무제표 등록분임! SKIP
            fStr.Clear();
            fStr.Append("SELECT a.balance_side, SUM(b.amt) AS sum_amt");
            fStr.Append(" FROM account_yearly_cust b");
            fStr.Append(" INNER JOIN accounts a ON b.account_code = a.code");
            fStr.AppendFormat(" WHERE b.yyyy = {0}", _date.Year - 1);
            fStr.AppendFormat(" AND b.ocode = {0}", _ocode);
            fStr.AppendFormat(" AND b.ac_ccode = '{0}'", EscapeSqlString(_acntCustomerCode));
            // An empty _accountCode drops the account filter here, so every carry-forward account
            // of the customer counts. The current-year query below restricts by category and sum
            // code instead.
            if (_accountCode != string.Empty)
            {
                if (_isSumChildAccount && _accountCode.Substring(3) == "00")
                    fStr.AppendFormat(" AND b.account_code LIKE '{0}%'", EscapeSqlString(_accountCode.Substring(0, 3)));
                else
                    fStr.AppendFormat(" AND b.account_code = '{0}'", EscapeSqlString(_accountCode));
            }
            fStr.Append(" GROUP BY a.balance_side");
            DataTable dtTable = _db.GetDataTable(fStr.ToString(), true, true);
            if (dtTable != null)
            {
                foreach (DataRow row in dtTable.Rows)
                {
                    // Each group's total goes wholly to one side: amounts on debit-side accounts
                    // add to _debit and all others to _credit, so debit-side 800 and credit-side
                    // 300 give _debit 800 and _credit 300.
                    if (Convert.ToSByte(row["balance_side"]) == (sbyte)AccountDrCrType.Debit)
                        _debit += (double)row["sum_amt"];
                    else
                        _credit += (double)row["sum_amt"];
                }
                dtTable.Dispose();
            }

            //차/대변 구하기
            // m.contra_code는 체크하지 않음
            // 그렇게 하면 책에 나타나지 않는다(대체분개일 경우)
            fStr.Clear();
            fStr.Append("SELECT IFNULL(SUM(d.dr_amt), 0) AS debit, IFNULL(SUM(d.cr_amt), 0) AS credit");
            fStr.Append(" FROM accountbook_m m");
            fStr.Append(" INNER JOIN accountbook_d d ON m.midx = d.midx");
            // accounts is joined only when the category filter below needs cate_code and sum_code.
            if (_accountCode == string.Empty)
                fStr.Append(" INNER JOIN accounts a ON d.account_code = a.code");
            fStr.AppendFormat(" WHERE m.dealdate >= '{0:yyyy-01-01}'", _date);
            fStr.AppendFormat(" AND m.dealdate < '{0:yyyy-MM-dd}'", _date);
            fStr.AppendFormat(" AND m.ocode = {0}", _ocode);
            fStr.AppendFormat(" AND d.ac_ccode = '{0}'", EscapeSqlString(_acntCustomerCode));
            if (_accountCode != string.Empty)
            {
                if (_isSumChildAccount && _accountCode.Substring(3) == "00")
                    fStr.AppendFormat(" AND d.account_code LIKE '{0}%'", EscapeSqlString(_accountCode.Substring(0, 3)));
                else
                    fStr.AppendFormat(" AND d.account_code = '{0}'", EscapeSqlString(_accountCode));
            }
            else
            {
                // Fixed category and sum code lists limit the all-accounts case; they are matched
                // as text.
                fStr.Append(" AND a.cate_code IN ('111', '121', '122', '124', '210', '220')");
                fStr.Append(" AND a.sum_code NOT IN ('10100', '13500', '25500')");
            }

            dtTable = _db.GetDataTable(fStr.ToString(), true, true);
            if (dtTable != null)
            {
                foreach (DataRow row in dtTable.Rows)
                {
                    _debit += (double)row["debit"];
                    _credit += (double)row["credit"];
                }
                dtTable.Dispose();
            }

            //차변-대변
            double dBalance;
            dBalance = 0;
            // The sign follows the caller's _balanceSide: debit minus credit for Debit, otherwise
            // credit minus debit.
            if (_balanceSide == AccountDrCrType.Debit)
                dBalance = _debit - _credit;
            else
                dBalance = _credit - _debit;

            return dBalance;
        }

        /// <summary>
        /// Picks the balance side with the most carry-forward rows for the customer across all
        /// years, using ORDER BY 2 DESC on the count column. With no rows the default Debit is
        /// returned; a tie between the two sides has no defined order.
        /// </summary>
        public static AccountDrCrType GetCustomerBalanceSide(Database _db, string _acntCustomerCode)
        {
            AccountDrCrType result = AccountDrCrType.Debit;

            StringBuilder fStr = new StringBuilder();
            //차/대변 구하기(잔액이월)
            //accountbook_m, accountbook_d는 재무제표 등록분임! SKIP
            fStr.Append("SELECT a.balance_side, COUNT(b.amt)");
            fStr.Append(" FROM account_yearly_cust b");
            fStr.Append(" INNER JOIN accounts a ON b.account_code = a.code");
            fStr.AppendFormat(" WHERE b.ac_ccode = '{0}'", EscapeSqlString(_acntCustomerCode));
            fStr.Append(" GROUP BY a.balance_side");
            fStr.Append(" ORDER BY 2 DESC");
            DataRow row = _db.GetDataRow(fStr.ToString());
            if (row == null)
                return result;
            result = (AccountDrCrType)Convert.ToSByte(row["balance_side"]);
            // Disposes the table holding the fetched row once its value has been read.
            row.Table.Dispose();

            return result;
        }

        /// <summary>
        /// 월별/누계 금액 추가
        /// </summary>
        public static void AddMonthlyAccount(DataTable _dtTable, string _dateField, string[] _sumFields, string _captionField, string _monthlyTotCaption, string _totCaption)
        {
            // Row 0 is taken as the carry-forward row, and its amounts seed the running total, so
            // a table with only that row, or with none, is left unchanged. Whenever the year-month
            // text changes, a monthly row and a running-total row are inserted before the first
            // row of the new month, and once more after the last row.
            if (_dtTable.Rows.Count <= 1)
                return;

            int inx = 0;
            string curDateTime = string.Empty;
            double[] monthlyTot = new double[_sumFields.Length];
            double[] grandTot = new double[_sumFields.Length];

            //이월의 금액
            DataRow dataRow = _dtTable.Rows[inx];
            for (int i = 0; i < _sumFields.Length; i++)
            {
                grandTot[i] = dataRow[_sumFields[i]] == DBNull.Value ? 0 : (double)dataRow[_sumFields[i]];
            }
            inx++;

            // Example: carry 100, January rows 10 and 20, then a February row 5. Reaching February
            // inserts monthly 30 and total 130 before it; the end adds monthly 5 and total 135.
            for (; inx < _dtTable.Rows.Count; inx++)
            {
                dataRow = _dtTable.Rows[inx];
                // The first seven characters of the value's text form the month key. Shorter text,
                // including DBNull, makes Substring throw, and the rows of one month must be
                // adjacent to share a subtotal.
                string date = dataRow[_dateField].ToString().Substring(0, 7);
                if (curDateTime == string.Empty)
                {
                    curDateTime = date;
                }
                else if (curDateTime != date)
                {
                    //새로운 월간 합계 INSERT
                    InsertRowMonthlyAccount(_dtTable, _sumFields, _captionField, _monthlyTotCaption, _totCaption, ref inx, monthlyTot, grandTot);
                    // The helper inserted two rows at inx and advanced it by two through ref, so
                    // inx points at this data row again, and its amount starts the new month's
                    // total.
                    curDateTime = date;
                }

                //월별 합계금액 누적
                for (int i = 0; i < _sumFields.Length; i++)
                {
                    monthlyTot[i] += dataRow[_sumFields[i]] == DBNull.Value ? 0 : (double)dataRow[_sumFields[i]];
                }
            }

            //마지막 행까지 왔으면, 마지막 월간합계 INSERT
            InsertRowMonthlyAccount(_dtTable, _sumFields, _captionField, _monthlyTotCaption, _totCaption, ref inx, monthlyTot, grandTot);
        }

        /// <summary>
        /// Adds the month into the running total, then inserts a monthly row (rowtype 1) and a
        /// running-total row (rowtype 2) at _idx, advancing _idx past both. Finally it clears the
        /// monthly array for the next month. The table must have a rowtype column.
        /// </summary>
        private static void InsertRowMonthlyAccount(DataTable _dtTable, string[] _sumFields, string _captionField, string _monthlyTotCaption, string _totCaption, ref int _idx, double[] _monthlyTot, double[] _grandTot)
        {
            DataRow dataR;
            for (int i = 0; i < _sumFields.Length; i++)
            {
                _grandTot[i] += _monthlyTot[i];
            }

            dataR = _dtTable.NewRow();
            dataR[_captionField] = _monthlyTotCaption;
            dataR["rowtype"] = 1;
            for (int i = 0; i < _sumFields.Length; i++)
            {
                // Zero amounts leave the cell DBNull, so a zero subtotal shows as empty.
                if (_monthlyTot[i] != 0)
                    dataR[_sumFields[i]] = _monthlyTot[i];
            }

            _dtTable.Rows.InsertAt(dataR, _idx++);

            //누계 추가
            dataR = _dtTable.NewRow();
            dataR[_captionField] = _totCaption;
            dataR["rowtype"] = 2;
            for (int i = 0; i < _sumFields.Length; i++)
            {
                if (_grandTot[i] != 0)
                    dataR[_sumFields[i]] = _grandTot[i];
            }

            _dtTable.Rows.InsertAt(dataR, _idx++);

            Array.Clear(_monthlyTot, 0, _monthlyTot.Length);
        }

        /// <summary>
        /// 일자별/월별/누계 금액 추가
        /// </summary>
        public static void AddDailyAccount(DataTable _dtTable, string _dateField, string[] _sumFields, string _captionField, string _dailyTotCaption, string _monthlyTotCaption, string _totCaption)
        {
            // Works like AddMonthlyAccount, but also adds a daily row (rowtype 0) after each date,
            // plus monthly and running-total rows after each month. Row 0 counts as the
            // carry-forward row only when its date is DBNull; otherwise it is an ordinary data
            // row. Example without carry-forward: A and B on one day (10, 20) and C on the next
            // (5) become A, B, daily 30, C, daily 5, monthly 35, total 35.
            if (_dtTable.Rows.Count == 0)
                return;

            bool isBeginRow = false;
            if (_dtTable.Rows[0][_dateField] == DBNull.Value)
                isBeginRow = true;

            if (isBeginRow && _dtTable.Rows.Count <= 1)
                return;

            int inx = 0;
            string curDate = string.Empty;
            string curMonth = string.Empty;
            double[] dailyTot = new double[_sumFields.Length];
            double[] monthlyTot = new double[_sumFields.Length];
            double[] beginningTot = new double[_sumFields.Length];   //이월금액

            //이월의 금액
            DataRow dataRow;
            if (isBeginRow)
            {
                dataRow = _dtTable.Rows[inx];
                for (int i = 0; i < _sumFields.Length; i++)
                {
                    beginningTot[i] = dataRow[_sumFields[i]] == DBNull.Value ? 0 : (double)dataRow[_sumFields[i]];
                }
                inx++;
            }

            for (; inx < _dtTable.Rows.Count; inx++)
            {
                dataRow = _dtTable.Rows[inx];
                // Date keys are the first ten characters of the value's text and month keys the
                // first seven, compared as strings.
                string date = dataRow[_dateField].ToString().Substring(0, 10);
                string month = dataRow[_dateField].ToString().Substring(0, 7);
                if (curMonth == string.Empty)
                {
                    curDate = date;
                    curMonth = month;
                }
                //마지막 행이 앞 행과 날짜가 다르면 먼저 앞 날짜의 합계를 넣고, 그 행을 마지막 행으로 한 번 더 봄
                bool isLastRow = inx == _dtTable.Rows.Count - 1 && curDate == date;
                // When the last data row shares the current date, it is closed here together with
                // its own amount. A last row on a new date first closes the previous date and is
                // then revisited through the rewind below.
                if (curDate != date || isLastRow)
                {
                    DataRow addRow;
                    //새로운 일간 합계 INSERT
                    if (isLastRow)
                    {
                        for (int i = 0; i < _sumFields.Length; i++)
                        {
                            dailyTot[i] += dataRow[_sumFields[i]] == DBNull.Value ? 0 : (double)dataRow[_sumFields[i]];
                        }
                        // Stepping past the last data row puts its daily total after it rather
                        // than before it.
                        inx++;
                    }

                    //월별 합계금액 누적
                    for (int i = 0; i < _sumFields.Length; i++)
                    {
                        monthlyTot[i] += dailyTot[i];
                    }

                    //일별 합계
                    addRow = _dtTable.NewRow();
                    addRow[_captionField] = _dailyTotCaption;
                    addRow["rowtype"] = 0;
                    for (int i = 0; i < _sumFields.Length; i++)
                    {
                        if (dailyTot[i] != 0)
                            addRow[_sumFields[i]] = dailyTot[i];
                    }

                    _dtTable.Rows.InsertAt(addRow, inx);
                    inx++;

                    Array.Clear(dailyTot, 0, dailyTot.Length);

                    curDate = date;
                }
                if (curMonth != month || isLastRow)
                {
                    DataRow addRow;
                    //새로운 월간 합계 INSERT
                    if (isLastRow && inx == _dtTable.Rows.Count - 1)
                        inx++;

                    //월별 합계금액 누계에 반영
                    for (int i = 0; i < _sumFields.Length; i++)
                    {
                        // The month is added into the running total, which started from the
                        // carry-forward amounts.
                        beginningTot[i] += monthlyTot[i];
                    }

                    //월별 합계
                    addRow = _dtTable.NewRow();
                    addRow[_captionField] = _monthlyTotCaption;
                    addRow["rowtype"] = 1;
                    for (int i = 0; i < _sumFields.Length; i++)
                    {
                        if (monthlyTot[i] != 0)
                            addRow[_sumFields[i]] = monthlyTot[i];
                    }
                    _dtTable.Rows.InsertAt(addRow, inx);
                    inx++;

                    //누계 추가
                    addRow = _dtTable.NewRow();
                    addRow[_captionField] = _totCaption;
                    addRow["rowtype"] = 2;
                    for (int i = 0; i < _sumFields.Length; i++)
                    {
                        if (beginningTot[i] != 0)
                            addRow[_sumFields[i]] = beginningTot[i];
                    }
                    _dtTable.Rows.InsertAt(addRow, inx);
                    inx++;

                    if (isLastRow && inx == _dtTable.Rows.Count - 1)
                        break;

                    Array.Clear(monthlyTot, 0, monthlyTot.Length);

                    curMonth = month;
                }

                // When inserted subtotals leave the current data row at the last index, step back
                // so the next pass sees it again with isLastRow true. continue skips adding its
                // amount now, because that branch adds it.
                if (!isLastRow && inx == _dtTable.Rows.Count - 1)
                {
                    inx--;
                    continue;
                }

                // Otherwise the row's amount joins the current day's total, with DBNull counted as
                // 0.
                for (int i = 0; i < _sumFields.Length; i++)
                {
                    dailyTot[i] += dataRow[_sumFields[i]] == DBNull.Value ? 0 : (double)dataRow[_sumFields[i]];
                }
            }
        }
    }
}
