/*
 * Saves, updates and deletes account-book detail rows, keyed by the numeric master index and
 * sequence. Callers such as AccountBookCreate set both keys before inserting. After each
 * successful insert or update, the local row gets timestamps and AcceptChanges, so its state
 * matches what was written.
 */
using System;
using System.Data;
using System.Text;
using MjLib.DB;

namespace ZenroVia
{
    /// <summary>
    /// 회계 전표 상세 테이블 관련 클래스 (TABLE: accountbook_d)
    /// </summary>
    class AccountBookDetTable : TableBase
    {
        /// <summary>
        /// Passed to the base constructor as KeyField and KeyField2, both numeric.
        /// </summary>
        private const string TABLE_NAME = "accountbook_d";
        private const string MAST_CODE = "midx";
        private const string DET_SEQ = "seq";

        public AccountBookDetTable(Database _db)
            : base(_db, TABLE_NAME, MAST_CODE, true, DET_SEQ, true)
        {
        }

        /// <summary>
        /// DataRow 데이터로 새행 입력 (midx, seq 는 호출하는 쪽에서 지정)
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false, bool _isCreatedTime = false)
        {
            // Callers that ran IsValidInput themselves pass true to skip a second check, as
            // AccountBookCreate does.
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.ADDNEW, _dtRow))
                    return false;
            }

            string fStr;
            StringBuilder fStrTmp = new StringBuilder();
            // The column order here must match the order of the append calls below; data_created
            // comes from the server's NOW().
            fStr = "INSERT INTO accountbook_d (midx, seq, slip_type, account_code, ac_ccode, brief_no, brief_cont, dr_amt, cr_amt, billnote_code, data_created, data_creator, data_updater) VALUES (";
            m_db.InsertAppendN(fStrTmp, _dtRow["midx"]);
            m_db.InsertAppendN(fStrTmp, _dtRow["seq"]);
            m_db.InsertAppendN(fStrTmp, _dtRow["slip_type"]);
            m_db.InsertAppendA(fStrTmp, _dtRow["account_code"]);
            m_db.InsertAppendA(fStrTmp, _dtRow["ac_ccode"]);
            m_db.InsertAppendN(fStrTmp, _dtRow["brief_no"]);
            m_db.InsertAppendA(fStrTmp, _dtRow["brief_cont"]);
            m_db.InsertAppendN(fStrTmp, _dtRow["dr_amt"]);
            m_db.InsertAppendN(fStrTmp, _dtRow["cr_amt"]);
            m_db.InsertAppendA(fStrTmp, _dtRow["billnote_code"]);
            // NOW() is passed with the N variant, like the numeric columns, and not as text.
            m_db.InsertAppendN(fStrTmp, "NOW()");
            m_db.InsertAppendN(fStrTmp, _dtRow["data_creator"]);
            m_db.InsertAppendN(fStrTmp, _dtRow["data_updater"]);
            fStrTmp.Append(")");
            fStr += fStrTmp.ToString();
            // Zero or negative affected rows count as failure, and the row keeps its Added state.
            if (m_db.ExecuteNonQuerySilent(fStr) <= 0)
                return false;

            // Both timestamps come from the client clock, so they can differ slightly from the
            // server's NOW().
            DateTime now = DateTime.Now;
            _dtRow["data_created"] = now;
            _dtRow["data_updated"] = now;
            // The row becomes Unchanged, so later RowState checks in UpdateDetail see only edits
            // made after the insert.
            _dtRow.AcceptChanges();
            return true;
        }

        /// <summary>
        /// DataRow 데이터로 해당 행 수정
        /// </summary>
        public override bool UpdateRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false, DataInputPath _dataInputPath = DataInputPath.NONE)
        {
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.EDIT, _dtRow))
                    return false;
            }

            string fStr;
            StringBuilder fStrTmp = new StringBuilder();
            fStr = "UPDATE accountbook_d SET ";
            // Every listed column is written whether it changed or not; billnote_code and the
            // creation fields are not touched by an update.
            m_db.UpdateAppendN(fStrTmp, _dtRow, "slip_type");
            m_db.UpdateAppendA(fStrTmp, _dtRow, "account_code");
            m_db.UpdateAppendA(fStrTmp, _dtRow, "ac_ccode");
            m_db.UpdateAppendN(fStrTmp, _dtRow, "brief_no");
            m_db.UpdateAppendA(fStrTmp, _dtRow, "brief_cont");
            m_db.UpdateAppendN(fStrTmp, _dtRow, "dr_amt");
            m_db.UpdateAppendN(fStrTmp, _dtRow, "cr_amt");
            m_db.UpdateAppendN(fStrTmp, _dtRow, "data_updater");
            // The keys are written in raw form, which relies on both being numeric.
            fStrTmp.AppendFormat(" WHERE {0}={1} AND {2}={3}", KeyField, _dtRow[KeyField], KeyField2, _dtRow[KeyField2]);
            fStr += fStrTmp.ToString();
            if (m_db.ExecuteNonQuerySilent(fStr) <= 0)
                return false;

            _dtRow["data_updated"] = DateTime.Now;
            // The edited values become the row's original values, so it is no longer Modified.
            _dtRow.AcceptChanges();
            return true;
        }

        /// <summary>
        /// 전표번호, 순번으로 삭제
        /// </summary>
        public override bool DeleteRow(string _mastCode, string _detSeq, bool _isCheckedValidity = false)
        {
            // With the default false, both keys must be non-empty; AccountBookCreate passes false,
            // so this check runs.
            if (!_isCheckedValidity)
            {
                if (!IsValidDelete(_mastCode, _detSeq))
                    return false;
            }

            // A row that is already gone gives zero affected rows and is reported as failure.
            if (m_db.ExecuteDeleteN(TableName, KeyField, _mastCode, KeyField2, _detSeq) <= 0)
                return false;

            return true;
        }
    }
}
