/*
 * Base class for classes that handle one table, keyed by a master field and, for detail tables, a
 * second sequence field. GetNewRow builds rows with zero or empty defaults, and the IsValid
 * methods are validation hooks. The insert, update and delete methods throw NotSupportedException
 * until a subclass overrides them. For detail tables, GetNewDtlSeq picks the next sequence and
 * InsertMidRow shifts later sequences, in the database and in the DataTable, to free a slot.
 * ChangedAssign writes a field only when its value really changes, so RowState shows real edits.
 */
using System;
using System.Data;
using System.Linq;

namespace MjLib.DB
{
    /// <summary>자료 입력 경로 (input_type 에 저장)</summary>
    public enum DataInputPath
    {
        NONE = 0,
        BASIC,
        ORDER_EXPORT,
        ACNT_AUTO_BUY,
        ACNT_AUTO_SALE,
        ACNT_AUTO_PAY,
        ACNT_AUTO_RECV,
        ACNT_AUTO_TAX_BUY,
        ACNT_AUTO_TAX_SALE,
    }

    /// <summary>입력값 검사 오류 종류</summary>
    public enum InvalidErrorType
    {
        NONE = 0,
        BUSINESS_RULE_ERR,
    }

    /// <summary>
    /// 테이블 하나(마스터 또는 마스터+순번의 상세)를 다루는 클래스의 기반.
    /// </summary>
    public abstract class TableBase
    {
        /// <summary>0: 신규, 1: 수정</summary>
        public enum SaveMode { ADDNEW = 0, EDIT = 1 }

        /// <summary>매입/매출 구분 (테이블 이름 배열의 위치)</summary>
        public enum BizMode { BUY = 0, SALE = 1, BOTH = 2 }

        /// <summary>과세 구분 (product_m.tax_yn)</summary>
        public enum TaxType { NORMAL_TAX = 1 }

        /// <summary>부가세 계산 방식 (customers.vattype)</summary>
        public enum TaxCalculateType { ROUND = 0, FLOOR = 1, CEIL = 2 }

        /// <summary>
        /// Columns of these types start at 0 in GetNewRow; any other type, such as DateTime or
        /// Decimal, keeps the column's own default.
        /// </summary>
        private static readonly Type[] DIGIT_TYPES = { typeof(Int64), typeof(Int32), typeof(Int16), typeof(SByte), typeof(bool), typeof(Double), typeof(Byte) };

        /// <summary>
        /// Shared with subclasses, which build and run their SQL through it.
        /// </summary>
        protected Database m_db;
        /// <summary>
        /// Chooses how KeyValue formats the master key in SQL: numeric as is, or text quoted.
        /// </summary>
        private readonly bool m_isNumericKey;

        public string TableName { get; private set; }
        public string KeyField { get; private set; }
        public string KeyField2 { get; private set; }

        public InvalidErrorType LastInvalidErrCode { get; protected set; }
        public string LastInvalidErrMessage { get; protected set; }

        /// <summary>
        /// For master-only tables: KeyField2 stays null, so the detail-sequence helpers cannot be
        /// used.
        /// </summary>
        protected TableBase(Database _db, string _tableName, string _keyField, bool _isNumericKey)
            : this(_db, _tableName, _keyField, _isNumericKey, null, false)
        {
        }

        protected TableBase(Database _db, string _tableName, string _keyField, bool _isNumericKey, string _keyField2, bool _isNumericKey2)
        {
            m_db = _db;
            TableName = _tableName;
            KeyField = _keyField;
            KeyField2 = _keyField2;
            m_isNumericKey = _isNumericKey;
            // Starts empty rather than null; LastInvalidErrCode starts at NONE as the enum
            // default.
            LastInvalidErrMessage = string.Empty;
        }

        /// <summary>기본값이 설정된 새 행을 만들어 테이블에 추가하고 돌려줍니다.</summary>
        public virtual DataRow GetNewRow(DataTable _dtTable)
        {
            // -1 means append at the end of the table.
            return GetNewRow(_dtTable, -1);
        }

        /// <summary>기본값이 설정된 새 행을 만듭니다. _insertPos 가 -1 이면 끝에, 아니면 그 위치에 넣습니다.</summary>
        public virtual DataRow GetNewRow(DataTable _dtTable, int _insertPos)
        {
            DataRow newRow = _dtTable.NewRow();
            foreach (DataColumn dc in _dtTable.Columns)
            {
                // String columns get an empty string instead of DBNull, so new rows never hold
                // null text.
                if (DIGIT_TYPES.Contains(dc.DataType))
                    newRow[dc] = 0;
                else if (dc.DataType == typeof(string))
                    newRow[dc] = string.Empty;
            }
            // The master key always starts at -1; detail callers such as AccountBookCreate must
            // set midx before inserting.
            newRow[KeyField] = -1;

            // The row is already added to the table on return, so a failed save leaves it there.
            if (_insertPos == -1)
                _dtTable.Rows.Add(newRow);
            else
                _dtTable.Rows.InsertAt(newRow, _insertPos);
            return newRow;
        }

        /// <summary>
        /// The base check only rejects a null row and clears the last error; overrides add table
        /// rules and set LastInvalidErrCode and LastInvalidErrMessage.
        /// </summary>
        public virtual bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            LastInvalidErrCode = InvalidErrorType.NONE;
            LastInvalidErrMessage = string.Empty;
            return _dtRow != null;
        }

        public virtual bool IsValidDelete(string _code)
        {
            // Keys arrive as strings, so numeric keys are checked here only for being non-empty.
            return !string.IsNullOrEmpty(_code);
        }

        public virtual bool IsValidDelete(string _mastCode, string _detSeq, int _updateMode = 0)
        {
            return IsValidDelete(_mastCode) && !string.IsNullOrEmpty(_detSeq);
        }

        /// <summary>
        /// Every write method throws here, so calling an overload the subclass did not override
        /// fails at run time, e.g. the one-argument InsertRow on AccountBookDetTable.
        /// </summary>
        public virtual bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            throw new NotSupportedException(TableName + ": InsertRow");
        }

        public virtual bool InsertRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false, bool _isCreatedTime = false)
        {
            throw new NotSupportedException(TableName + ": InsertRow");
        }

        public virtual bool InsertTable(DataTable _dtTable, object _parm, bool _isCheckedValidity = false)
        {
            throw new NotSupportedException(TableName + ": InsertTable");
        }

        public virtual bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            throw new NotSupportedException(TableName + ": UpdateRow");
        }

        public virtual bool UpdateRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false, DataInputPath _dataInputPath = DataInputPath.NONE)
        {
            throw new NotSupportedException(TableName + ": UpdateRow");
        }

        public virtual bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            throw new NotSupportedException(TableName + ": DeleteRow");
        }

        public virtual bool DeleteRow(string _mastCode, string _detSeq, bool _isCheckedValidity = false)
        {
            throw new NotSupportedException(TableName + ": DeleteRow");
        }

        /// <summary>
        /// 상세행의 새 순번. 중간에 삽입된 행이면 다음 행의 순번을, 아니면 DB 의 최대 순번 + 1 을 돌려줍니다.
        /// 0 이하이면 실패입니다.
        /// </summary>
        protected int GetNewDtlSeq(DataRow _dtRow, string _addWhere, string _addWhere2)
        {
            if (IsMidInsertedRow(_dtRow))
            {
                DataRowCollection rows = _dtRow.Table.Rows;
                // Takes the sequence of the saved row just below, e.g. inserting above seq 2 in
                // 1,2,3 gives 2; this works only if InsertMidRow(2, row, 1) then moves 2,3 to 3,4
                // before the row is saved.
                return Convert.ToInt32(rows[rows.IndexOf(_dtRow) + 1][KeyField2]);
            }

            // Limits the search to details of the same master, plus any extra caller conditions.
            string where = KeyField + " = " + KeyValue(_dtRow);
            if (!string.IsNullOrEmpty(_addWhere))
                where += " AND " + _addWhere;
            if (!string.IsNullOrEmpty(_addWhere2))
                where += " AND " + _addWhere2;
            return m_db.GetNextSeq(TableName, KeyField2, where, -1);
        }

        /// <summary>이미 저장된 행들 사이에 삽입된 행인지 (뒤에 저장된 행이 있는지)</summary>
        protected bool IsMidInsertedRow(DataRow _dtRow)
        {
            // A detached row has no table and so no neighbours.
            if (_dtRow.Table == null)
                return false;
            DataRowCollection rows = _dtRow.Table.Rows;
            int pos = rows.IndexOf(_dtRow);
            // Not found, or the last row: nothing follows it, so it is an append.
            if (pos < 0 || pos >= rows.Count - 1)
                return false;
            DataRow next = rows[pos + 1];
            // The next row must already be in the database (not Added or Detached) with a positive
            // sequence for this to count as a mid insert.
            return next.RowState != DataRowState.Added && next.RowState != DataRowState.Detached
                && Convert.ToInt32(next[KeyField2]) > 0;
        }

        /// <summary>같은 마스터의 순번 _seq 이상인 상세행(DB 와 테이블)의 순번을 _shift 만큼 밉니다.</summary>
        protected void InsertMidRow(int _seq, DataRow _dtRow, int _shift)
        {
            // 키 충돌을 피하려고 뒤의 순번부터 옮깁니다.
            m_db.ExecuteNonQuerySilent(string.Format("UPDATE {0} SET {1} = {1} + {2} WHERE {3} = {4} AND {1} >= {5} ORDER BY {1} DESC"
                , TableName, KeyField2, _shift, KeyField, KeyValue(_dtRow), _seq));

            // Mirrors the database shift in the loaded rows, e.g. _seq 2 and _shift 1 turn local
            // 2,3 into 3,4; _dtRow is skipped because it already holds its new sequence.
            foreach (DataRow row in _dtRow.Table.Rows)
            {
                // Deleted rows cannot be read, and rows with no sequence take no part in the
                // ordering.
                if (row == _dtRow || row.RowState == DataRowState.Deleted || row[KeyField2] == DBNull.Value)
                    continue;
                int seq = Convert.ToInt32(row[KeyField2]);
                if (seq >= _seq)
                {
                    // 사용자가 고치고 아직 저장하지 않은 값은 그대로 두고, DB 에서 옮긴 순번만 저장된 값으로 바꿉니다.
                    object[] edited = row.RowState == DataRowState.Modified ? row.ItemArray : null;
                    // RejectChanges restores the stored values, so only the shifted sequence is
                    // accepted below as the new stored value.
                    if (edited != null)
                        row.RejectChanges();
                    row[KeyField2] = seq + _shift;
                    // Unchanged rows become Modified by the assignment and are accepted so they
                    // match the database; Added rows stay Added and are left unaccepted.
                    if (row.RowState == DataRowState.Modified)
                        row.AcceptChanges();
                    if (edited != null)
                    {
                        // The saved array still holds the old sequence and would undo the shift
                        // when restored.
                        edited[row.Table.Columns[KeyField2].Ordinal] = seq + _shift;
                        // Putting the edits back makes the row Modified again, over an original
                        // that now has the shifted sequence.
                        row.ItemArray = edited;
                    }
                }
            }
        }

        /// <summary>SQL 조건에 넣을 마스터 키 값 (문자 키이면 따옴표로 묶고 이스케이프)</summary>
        private string KeyValue(DataRow _dtRow)
        {
            // Only the master key uses this flag.
            return m_isNumericKey ? Database.FormatN(_dtRow[KeyField]) : Database.FormatA(_dtRow[KeyField]);
        }

        /// <summary>값이 다를 때만 대입합니다 (같으면 행 상태가 그대로 남습니다).</summary>
        public static void ChangedAssign(DataRow _dtRow, string _field, object _value)
        {
            // Null is treated as DBNull, so null and DBNull count as the same value.
            object newValue = _value ?? DBNull.Value;
            object oldValue = _dtRow[_field];
            // DBNull.Value is a single instance, so reference comparison is enough when either
            // side is null.
            if (oldValue == DBNull.Value || newValue == DBNull.Value)
            {
                if (oldValue != newValue)
                    _dtRow[_field] = newValue;
                return;
            }

            Type type = _dtRow.Table.Columns[_field].DataType;
            try
            {
                // Converting first makes an int 3 equal to a stored Int64 3; comparing the boxed
                // values directly would see different types and assign anyway.
                if (Equals(oldValue, Convert.ChangeType(newValue, type)))
                    return;
            }
            catch (Exception)
            {
                // 형 변환이 안 되면 대입해서 DataRow 가 판단하게 합니다.
            }
            _dtRow[_field] = newValue;
        }
    }
}
