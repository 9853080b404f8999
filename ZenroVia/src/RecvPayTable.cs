/*
 * Stores payment and receipt records, then adjusts customer balances and posts cash journal
 * vouchers for them. The BizMode value, cast to int, indexes TABLE_NAMES, so the same code writes
 * to either the payment or the receive table. InsertRow_Biz inserts the row, writes the generated
 * nidx back into it and passes the negated total to CustomersTable.UpdateCurrentBalance.
 * SetAccount then builds a two-line voucher from that row and uses the row's key to stamp the
 * voucher number onto the stored record.
 */
using System;
using System.Data;
using System.Text;
using MjLib.DB;

namespace ZenroVia
{
    /// <summary>
    /// 지불/수금 테이블 (TABLE: payment / receive)
    /// </summary>
    class RecvPayTable : TableBase
    {
        /// <summary>
        /// The entry is picked by (int)_bizMode, so this order has to match the numeric values of
        /// BizMode.
        /// </summary>
        private static readonly string[] TABLE_NAMES = new string[] { "payment", "receive" };
        private const string CODE_FIELD = "nidx";
        /// <summary>
        /// Account code used for the cash side of both voucher lines that SetAccount builds.
        /// </summary>
        private const string CASH_ACCOUNT = "10100";   // 현금

        /// <summary>
        /// The base class is given the receive table and the nidx key. The insert below picks its
        /// own table from the BizMode argument instead.
        /// </summary>
        public RecvPayTable(Database _db)
            : base(_db, "receive", CODE_FIELD, true)
        {
        }

        /// <summary>
        /// 지불/수금 입력 후 거래처 잔액(미지급금/미수금, 포인트) 반영
        /// </summary>
        /// <param name="_dtRow">저장할 행 (nidx 가 새 번호로 바뀜)</param>
        /// <param name="_isCheckedValidity">유효성 검사를 했는지</param>
        /// <param name="_bizMode">매입(지불)/매출(수금)</param>
        /// <param name="_isShowMessage">메세지 표시 여부 (쓰지 않음)</param>
        public bool InsertRow_Biz(DataRow _dtRow, bool _isCheckedValidity, BizMode _bizMode, bool _isShowMessage)
        {
            // Validation runs only when the caller has not already done it. A false result stops
            // the method before any SQL is sent.
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.ADDNEW, _dtRow))
                    return false;
            }

            string strSql;
            StringBuilder sbValue = new StringBuilder();
            // The statement lists seventeen columns, and seventeen values are appended below in
            // the same order. A new column has to be added in both places.
            strSql = string.Format("INSERT INTO {0} (dealdate, ocode, ccode, gcode, dealtype, amount, dc, usepoint, total, `savepoint`, charge_code, remarks, dealidx, input_type, data_created, data_creator, data_updater) VALUES (", TABLE_NAMES[(int)_bizMode]);
            m_db.InsertAppendD(sbValue, _dtRow["dealdate"]);
            m_db.InsertAppendN(sbValue, _dtRow["ocode"]);
            m_db.InsertAppendN(sbValue, _dtRow["ccode"]);
            m_db.InsertAppendN(sbValue, _dtRow["gcode"]);
            m_db.InsertAppendN(sbValue, _dtRow["dealtype"]);
            m_db.InsertAppendN(sbValue, _dtRow["amount"]);
            m_db.InsertAppendN(sbValue, _dtRow["dc"]);
            m_db.InsertAppendN(sbValue, _dtRow["usepoint"]);
            m_db.InsertAppendN(sbValue, _dtRow["total"]);
            m_db.InsertAppendN(sbValue, _dtRow["savepoint"]);
            m_db.InsertAppendN(sbValue, _dtRow["charge_code"]);
            m_db.InsertAppendA(sbValue, _dtRow["remarks"]);
            m_db.InsertAppendN(sbValue, _dtRow["dealidx"]);
            m_db.InsertAppendN(sbValue, _dtRow["input_type"]);
            m_db.InsertAppendN(sbValue, "NOW()");
            m_db.InsertAppendN(sbValue, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbValue, _dtRow["data_updater"]);
            sbValue.Append(")");
            strSql += sbValue.ToString();

            // Zero affected rows counts as failure, and in that case the balance update is not
            // made.
            if (m_db.ExecuteNonQuerySilent(strSql) <= 0)
                return false;

            // The row gets the generated key, and AcceptChanges marks it unchanged. After that,
            // the customer balance is moved by the negated total. For example, a receipt with
            // total 50000 and savepoint 500 passes -50000 and 500 to UpdateCurrentBalance.
            _dtRow[KeyField] = m_db.GetLastInsertID();
            _dtRow.AcceptChanges();

            // 지불/수금액만큼 미지급금/미수금 차감, 적립포인트 가산
            CustomersTable.UpdateCurrentBalance(m_db, Convert.ToInt32(_dtRow["ccode"]), Convert.ToDouble(_dtRow["total"]) * -1.0, _bizMode, Convert.ToDouble(_dtRow["savepoint"]));

            return true;
        }

        /// <summary>
        /// 지불/수금 회계전표 생성 (현금 지불/수금)
        /// 수금 : 차변 현금 / 대변 거래처 매출계정, 지불 : 차변 거래처 매입계정 / 대변 현금
        /// </summary>
        /// <returns>생성된 전표번호, 실패시 -1</returns>
        public int SetAccount(Database _db, DataTable _dtTable, BizMode _bizMode, SaveMode _saveMode, int _acntMidx)
        {
            // Only new entries get a voucher. Edits, a null table or an empty table return -1
            // without touching the database, and only the first row is ever used.
            if (_saveMode != SaveMode.ADDNEW || _dtTable == null || _dtTable.Rows.Count == 0)
                return -1;

            DataRow dtRow = _dtTable.Rows[0];
            bool isSale = _bizMode == BizMode.SALE;

            // Reads the customer's own code and its buy and sale account codes. A missing customer
            // returns -1 before any voucher master is created.
            DataRow rowCust = _db.GetDataRow(string.Format("SELECT code1, acnt_code_buy, acnt_code_sale FROM customers WHERE code = {0}", dtRow["ccode"]));
            if (rowCust == null)
                return -1;

            string sCustAcnt = rowCust[isSale ? "acnt_code_sale" : "acnt_code_buy"].ToString();
            string sCustCode = rowCust["code1"].ToString();
            double dTotal = Convert.ToDouble(dtRow["total"]);
            string sBrief = dtRow["remarks"].ToString();

            AccountBookCreate acntBook = new AccountBookCreate(_db);
            // The master is dated with the deal date and tagged as an automatic receipt or
            // payment. A non-positive id means it was not created, and no detail lines are added.
            int resultMidx = acntBook.CreateMaster(Convert.ToDateTime(dtRow["dealdate"]), Convert.ToInt32(dtRow["ocode"]), isSale ? DataInputPath.ACNT_AUTO_RECV : DataInputPath.ACNT_AUTO_PAY);
            if (resultMidx <= 0)
                return -1;

            // Both lines carry the same total, so the voucher balances. A receipt of 30000 debits
            // cash 30000 and credits the customer's sale account 30000. A payment swaps the sides
            // and uses the buy account.
            acntBook.AddDetail(AccountBookType.Debit, isSale ? CASH_ACCOUNT : sCustAcnt, dTotal, 0, sBrief, sCustCode);
            acntBook.AddDetail(AccountBookType.Credit, isSale ? sCustAcnt : CASH_ACCOUNT, dTotal, 0, sBrief, sCustCode);

            // Assigning data_updated its own value keeps it from being changed automatically, if
            // that column has an on-update default. The in-memory row receives the voucher number
            // whatever this UPDATE affects.
            _db.ExecuteNonQuerySilent(string.Format("UPDATE {0} SET accountbook_code = {1}, data_updated = data_updated WHERE nidx = {2}", TABLE_NAMES[(int)_bizMode], resultMidx, dtRow[KeyField]));
            dtRow["accountbook_code"] = resultMidx;
            dtRow.AcceptChanges();

            return resultMidx;
        }
    }
}
