/*
 * Keeps the detail lines of sale orders in table sale_ord_d, each identified by its master code
 * midx and sequence seq, through a TableBase built with those names. InsertRow builds one INSERT
 * from a DataRow, runs it, and only on success stamps the row's times and accepts its changes.
 * DeleteRow removes one line by both keys. DataRowCopy moves an existing line under another master
 * with the next free seq, keeping its old keys in the rollback columns. Unless the caller passes
 * true for the checked flag, validation runs first and a failed check returns false before any SQL
 * is sent.
 */
using System;
using System.Data;
using System.Text;
using MjLib.DB;

namespace ZenroVia
{
    /// <summary>
    /// 판매주문 상세 테이블 (TABLE: sale_ord_d)
    /// </summary>
    class SaleOrderDetTable : TableBase
    {
        private const string TABLE_NAME = "sale_ord_d";
        private const string MAST_CODE = "midx";
        private const string DET_SEQ = "seq";

        public SaleOrderDetTable(Database _db)
            : base(_db, TABLE_NAME, MAST_CODE, true, DET_SEQ, true)
        {
        }

        /// <summary>
        /// DataRow 데이터로 새행 입력 (midx, seq 는 호출하는 쪽에서 지정)
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false, bool _isCreatedTime = false)
        {
            // Passing true skips IsValidInput, so the caller must have already validated the row;
            // otherwise a rejected row returns false and nothing is written.
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.ADDNEW, _dtRow))
                    return false;
            }

            string strSql;
            StringBuilder sbValue = new StringBuilder();
            // The column list here and the value appends below are matched purely by position: 28
            // columns and 28 values, so adding, removing or reordering a column means changing
            // both in the same place.
            strSql = "INSERT INTO sale_ord_d (midx, seq, pcode, pname, pnorm, qty, price, sup_amt, vat, dc, tot_amt, tax_type, box_qty, bowl_qty, pce_qty, remarks, input_type";
            strSql += ", invoiceno_det_moto, godo5_orderno_mast, godo5_orderno_det, godo5_key_c, cafe24_orderno_mast, cafe24_orderno_det, cafe24_key_c, dc_bigo, data_created, data_creator, data_updater) VALUES (";
            m_db.InsertAppendN(sbValue, _dtRow["midx"]);
            m_db.InsertAppendN(sbValue, _dtRow["seq"]);
            m_db.InsertAppendN(sbValue, _dtRow["pcode"]);
            m_db.InsertAppendA(sbValue, _dtRow["pname"]);
            m_db.InsertAppendA(sbValue, _dtRow["pnorm"]);
            m_db.InsertAppendN(sbValue, _dtRow["qty"]);
            m_db.InsertAppendN(sbValue, _dtRow["price"]);
            m_db.InsertAppendN(sbValue, _dtRow["sup_amt"]);
            m_db.InsertAppendN(sbValue, _dtRow["vat"]);
            m_db.InsertAppendN(sbValue, _dtRow["dc"]);
            m_db.InsertAppendN(sbValue, _dtRow["tot_amt"]);
            m_db.InsertAppendN(sbValue, _dtRow["tax_type"]);
            m_db.InsertAppendN(sbValue, _dtRow["box_qty"]);
            m_db.InsertAppendN(sbValue, _dtRow["bowl_qty"]);
            m_db.InsertAppendN(sbValue, _dtRow["pce_qty"]);
            m_db.InsertAppendA(sbValue, _dtRow["remarks"]);
            m_db.InsertAppendN(sbValue, _dtRow["input_type"]);
            m_db.InsertAppendA(sbValue, _dtRow["invoiceno_det_moto"]);
            m_db.InsertAppendA(sbValue, _dtRow["godo5_orderno_mast"]);
            m_db.InsertAppendA(sbValue, _dtRow["godo5_orderno_det"]);
            m_db.InsertAppendN(sbValue, _dtRow["godo5_key_c"]);
            m_db.InsertAppendA(sbValue, _dtRow["cafe24_orderno_mast"]);
            m_db.InsertAppendA(sbValue, _dtRow["cafe24_orderno_det"]);
            m_db.InsertAppendN(sbValue, _dtRow["cafe24_key_c"]);
            m_db.InsertAppendA(sbValue, _dtRow["dc_bigo"]);
            // data_created is filled from the SQL text NOW() and not from the row, so the stored
            // creation time comes from the database side.
            m_db.InsertAppendN(sbValue, "NOW()");
            m_db.InsertAppendN(sbValue, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbValue, _dtRow["data_updater"]);
            sbValue.Append(")");
            strSql += sbValue.ToString();

            // When no row is affected, the method returns false and the DataRow keeps its state:
            // no times are set and AcceptChanges is not called.
            if (m_db.ExecuteNonQuerySilent(strSql) <= 0)
                return false;

            // The row gets the local clock time, not a value read back from the database, so it
            // can differ slightly from the stored data_created. data_updated is set on the row
            // even though the INSERT does not write it.
            DateTime now = DateTime.Now;
            _dtRow["data_created"] = now;
            _dtRow["data_updated"] = now;
            // AcceptChanges marks the row Unchanged, so a later pass over the table does not treat
            // it as a new row again.
            _dtRow.AcceptChanges();
            return true;
        }

        /// <summary>
        /// 주문번호, 순번으로 삭제
        /// </summary>
        public override bool DeleteRow(string _mastCode, string _detSeq, bool _isCheckedValidity = false)
        {
            // As in InsertRow, true skips IsValidDelete, and a failed check returns false without
            // deleting.
            if (!_isCheckedValidity)
            {
                if (!IsValidDelete(_mastCode, _detSeq))
                    return false;
            }

            // The delete matches both keys, so it removes at most one line. A pair that matches
            // nothing, for example a line that is already gone, returns false.
            if (m_db.ExecuteDeleteN(TableName, KeyField, _mastCode, KeyField2, _detSeq) <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// 주문 상세행을 다른 주문(_targetMidx)으로 옮김 (묶음배송).
        /// 원래 주문번호/순번은 midx_rollback/seq_rollback 에 남겨 되돌릴 수 있게 함
        /// </summary>
        public bool DataRowCopy(string _targetMidx, DataRow _srcRow)
        {
            // The next seq is computed only among rows whose key field equals _targetMidx, so the
            // moved line goes to the end of the target order. A result of zero or less stops the
            // method before anything is changed.
            int nNewSeq = m_db.GetNextSeq(TableName, KeyField2, KeyField + " = " + _targetMidx, -1);
            if (nNewSeq <= 0)
                return false;

            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendFormat("UPDATE {0} SET", TableName);
            // The rollback columns come first in the SET list. MySQL-style servers apply
            // single-table UPDATE assignments left to right, so they still read the old midx and
            // seq before these are overwritten on the next line.
            sbSql.AppendFormat(" midx_rollback = midx, seq_rollback = seq");
            sbSql.AppendFormat(", midx = {0}, seq = {1}", _targetMidx, nNewSeq);
            // This overwrites any existing remarks with the source keys, for example midx 12 and
            // seq 3 give '주문묶음 [12-3]'.
            sbSql.AppendFormat(", remarks = '주문묶음 [{0}-{1}]'", _srcRow["midx"], _srcRow["seq"]);
            // The WHERE clause uses the source row's own keys, so the existing database row is
            // moved in place and no new row is inserted.
            sbSql.AppendFormat(" WHERE midx = {0} AND seq = {1}", _srcRow["midx"], _srcRow["seq"]);

            // Returns false when the source keys match no row. In that case only the next seq was
            // read, and nothing else has changed.
            return m_db.ExecuteNonQuerySilent(sbSql.ToString()) > 0;
        }
    }
}
