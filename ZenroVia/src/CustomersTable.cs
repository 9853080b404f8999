/*
 * Adjusts the running balances stored on customers rows. UpdateCurrentBalance adds an amount to
 * cur_arrear in BUY mode or to cur_recvbl in other modes and can add points as well;
 * UpdateCurnPoint adds points alone. Both leave data_updated unchanged. The instance InsertRow,
 * UpdateRow and DeleteRow overrides return true without running any SQL.
 */
using System;
using System.Text;
using System.Data;
using MjLib;
using MjLib.DB;
using MjLib.Win;

namespace ZenroVia
{
    /// <summary>
    /// Table(customers) 접속 클래스
    /// </summary>
    class CustomersTable : TableBase
    {
        private const string BASE_TABLE = "customers";
        private const string BASE_TABLE_PK = "code";
        private const int CODE_MIN = 1;
        private const int CODE_MAX = 9999;

        /// <summary>
        /// UPDATE customers.cur_arrear, cur_recvbl, cur_pt
        /// </summary>
        public static void UpdateCurrentBalance(Database _db, int _ccode, double _addAmount, BizMode _bizMode, double _AddPoint = 0)
        {
            // Nothing happens for a non-positive code, a zero amount or BizMode.BOTH.
            if (_ccode <= 0 || _addAmount == 0 || _bizMode.Equals(BizMode.BOTH))
                return;

            // A RepairListTable entry for this customer is written before the balance changes.
            RepairListTable.InsertList(_db, 2, _ccode, string.Empty, false);

            // 현재 미수금/미지급금/마일리지 불러오기
            string fStr = string.Empty;
            StringBuilder fStrTmp = new StringBuilder();
            fStr = string.Format("SELECT cur_arrear, cur_recvbl, cur_pt FROM customers WHERE code={0}", _ccode);
            DataRow dr = _db.GetDataRow(fStr);
            
            // customers 테이블 UPDATE
            fStr = "UPDATE customers SET ";
            // The addition runs in SQL on the stored value, rounded to six decimals: a stored
            // 100.5 plus -20.25 becomes 80.25.
            if (_bizMode.Equals(BizMode.BUY))
                _db.UpdateAppendN(fStrTmp, "cur_arrear", "ROUND(cur_arrear + " + _addAmount.ToString() + ", 6)");
            else
                _db.UpdateAppendN(fStrTmp, "cur_recvbl", "ROUND(cur_recvbl + " + _addAmount.ToString() + ", 6)");
            if(_AddPoint != 0)
                _db.UpdateAppendN(fStrTmp, "cur_pt", "cur_pt + " + _AddPoint.ToString());

            // Assigning data_updated to itself keeps the timestamp as it was.
            _db.UpdateAppendN(fStrTmp, "data_updated", "data_updated");

            fStrTmp.AppendFormat(" WHERE code={0}", _ccode);
            fStr += fStrTmp.ToString();
            // The affected row count is not checked, and the method returns nothing either way.
            _db.ExecuteNonQuerySilent(fStr);
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_db">Database 연결 인스턴스</param>
        public CustomersTable(Database _db)
            : base(_db, BASE_TABLE, BASE_TABLE_PK, true)
        {
        }

        /// <summary>
        /// DataRow 데이터로 새행 입력
        /// </summary>
        /// <param name="_dtRow">저장할 DataRow 데이터</param>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            return true;
        }

        /// <summary>
        /// DataRow 데이터로 해당 행 수정
        /// </summary>
        /// <param name="_dtRow">검증할 DataRow 데이터</param>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            return true;
        }
        
        /// <summary>
        /// 코드로 삭제
        /// </summary>
        /// <param name="_code">삭제할 행의 코드</param>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            return true;
        }
        
        public static bool UpdateCurnPoint(Database _db, int _Ccode, double _AddPoint)
        {
            // Zero points count as success without touching the database.
            if(_AddPoint == 0)
                return true;

            string fStr = string.Empty;
            fStr = "UPDATE customers SET " + 
                " cur_pt = cur_pt + " + _AddPoint.ToString() +
                ", data_updated = data_updated" + 
                " where code = " + _Ccode.ToString();

            // Returns false when no row was affected, for example when no customer has that code.
            if (fStr != string.Empty && _db.ExecuteNonQuerySilent(fStr) <= 0)
                return false;

            return true;
        }
    }
}
