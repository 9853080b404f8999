/*
 * Base class for database access. Providers implement the abstract connection, query and execute
 * primitives, and the helpers here are built only on those. The helpers read rows, scalars,
 * counts, MAX values and next sequence numbers, and write DELETE statements. The SQL-writing
 * helpers build comma-separated value or SET lists with three formatters: FormatA quotes text,
 * FormatN writes raw numbers or expressions, and FormatD writes 'yyyy-MM-dd'. A failure is
 * returned as null, -1 or an empty string, never as an exception.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;

namespace MjLib.DB
{
    /// <summary>
    /// 데이터베이스 접근 공통 클래스.
    /// 오류가 나도 예외를 던지지 않습니다: 조회는 null, 실행은 -1, 스칼라는 빈 문자열을 돌려줍니다.
    /// </summary>
    public abstract class Database
    {
        /// <summary>
        /// Subclasses set these; DbMySQL sets them only after a successful open.
        /// </summary>
        public string DbHost { get; protected set; } = string.Empty;
        public string DbName { get; protected set; } = string.Empty;
        public string DbUser { get; protected set; } = string.Empty;

        /// <summary>
        /// In DbMySQL, _extraConnStr is appended after the generated connection string.
        /// </summary>
        public abstract bool OpenDB(string _host, string _dbName, string _user, string _pwd, bool _isSilent, string _extraConnStr = "");
        public abstract void CloseDB(bool _isSilent);

        /// <summary>조회 결과 테이블. 오류이면 null, 자료가 없으면 행이 없는 테이블.</summary>
        public abstract DataTable GetDataTable(string _sql, bool _isSilent = false, bool _isTyped = false);
        /// <summary>값을 SQL 문장에 넣지 않고 매개변수 @p0, @p1 … 로 넘기는 조회. 오류이면 null.</summary>
        public abstract DataTable GetDataTableParams(string _sql, bool _isSilent, params object[] _values);
        public abstract int ExecuteNonQuery(string _sql);
        public abstract int ExecuteNonQuerySilent(string _sql);
        /// <summary>첫 행 첫 열의 값 그대로. 행이 없으면 null, NULL 이면 DBNull.Value.</summary>
        public abstract object ExecuteScalarObject(string _sql);
        /// <summary>
        /// This overload carries the silent flag for the helpers below; DbMySQL's public overload
        /// always passes true.
        /// </summary>
        protected abstract object ExecuteScalarObject(string _sql, bool _isSilent);
        public abstract int GetLastInsertID();
        public abstract string MakeSqlLimit(string _sql, int _count);
        public abstract int GetConnectUsersCount(int _minTime, bool _isSilent);

        /// <summary>첫 행. 자료가 없거나 오류이면 null.</summary>
        public DataRow GetDataRow(string _sql)
        {
            // Runs silently, and an error and an empty result both return null, so callers cannot
            // tell them apart.
            DataTable dt = GetDataTable(_sql, true);
            if (dt == null || dt.Rows.Count == 0)
                return null;
            return dt.Rows[0];
        }

        /// <summary>테이블의 실제 열 이름과 형식을 가진 빈 테이블.</summary>
        public DataTable GetEmptyDataTable(string _tableName)
        {
            // With DbMySQL this becomes "SELECT * FROM t LIMIT 0", which returns the columns and
            // their types with no rows.
            DataTable dt = GetDataTable(MakeSqlLimit("SELECT * FROM " + _tableName, 0), true);
            if (dt != null)
                dt.TableName = _tableName;
            return dt;
        }

        /// <summary>스칼라 값을 문자열로. NULL 이거나 행이 없으면 빈 문자열.</summary>
        public string ExecuteScalar(string _sql, bool _isSilent)
        {
            object value = ExecuteScalarObject(_sql, _isSilent);
            // For example, MAX over an empty table returns NULL, so the result is "".
            if (value == null || value == DBNull.Value)
                return string.Empty;
            return Convert.ToString(value);
        }

        public int ExecuteDeleteN(string _table, string _field1, object _value1)
        {
            // Each overload turns its one to three field/value pairs into parallel arrays for the
            // private builder.
            return ExecuteDeleteN(_table, new[] { _field1 }, new[] { _value1 });
        }

        public int ExecuteDeleteN(string _table, string _field1, object _value1, string _field2, object _value2)
        {
            return ExecuteDeleteN(_table, new[] { _field1, _field2 }, new[] { _value1, _value2 });
        }

        public int ExecuteDeleteN(string _table, string _field1, object _value1, string _field2, object _value2, string _field3, object _value3)
        {
            return ExecuteDeleteN(_table, new[] { _field1, _field2, _field3 }, new[] { _value1, _value2, _value3 });
        }

        private int ExecuteDeleteN(string _table, string[] _fields, object[] _values)
        {
            StringBuilder sb = new StringBuilder();
            // For fields midx and seq with values 5 and 2, this builds " WHERE midx = 5 AND seq =
            // 2". Values go through FormatN, so they are written unquoted.
            for (int i = 0; i < _fields.Length; i++)
            {
                sb.Append(i == 0 ? " WHERE " : " AND ");
                sb.Append(_fields[i]).Append(" = ").Append(FormatN(_values[i]));
            }
            // Runs silently; -1 means the statement failed.
            return ExecuteNonQuerySilent("DELETE FROM " + _table + sb.ToString());
        }

        /// <summary>조건에 맞는 행 수. 오류이면 -1.</summary>
        public int GetRowCount(string _table, string _where, bool _isSilent = false)
        {
            // COUNT(*) always returns a value when the query succeeds, so -1 comes only from a
            // failure.
            object value = ExecuteScalarObject("SELECT COUNT(*) FROM " + _table + MakeWhere(_where), _isSilent);
            if (value == null || value == DBNull.Value)
                return -1;
            return Convert.ToInt32(value);
        }

        public bool IsExistRow(string _table, string _where)
        {
            // A failed count (-1) gives false, the same as no rows.
            return GetRowCount(_table, _where, true) > 0;
        }

        /// <summary>최대값을 문자열로. 없으면 빈 문자열.</summary>
        public string GetMaxData(string _table, string _field, string _where, bool _isSilent = false)
        {
            return ExecuteScalar("SELECT MAX(" + _field + ") FROM " + _table + MakeWhere(_where), _isSilent);
        }

        /// <summary>다음 순번 (최대값 + 1, 자료가 없으면 1). 오류이면 -1.</summary>
        public int GetNextSeq(string _table, string _field, string _where, int _default = -1)
        {
            // If the MAX is 7 the result is 8; with no matching rows IFNULL gives 0 + 1 = 1. This
            // runs silently and returns _default on error.
            object value = ExecuteScalarObject("SELECT IFNULL(MAX(" + _field + "), 0) + 1 FROM " + _table + MakeWhere(_where), true);
            if (value == null || value == DBNull.Value)
                return _default;
            return Convert.ToInt32(value);
        }

        private static string MakeWhere(string _where)
        {
            // Null or blank gives no clause; " id > 3 " gives " WHERE id > 3".
            return string.IsNullOrWhiteSpace(_where) ? string.Empty : " WHERE " + _where.Trim();
        }

        #region SQL 문장 작성 (INSERT 값 목록, UPDATE SET 목록)

        /// <summary>문자열 값 (따옴표로 묶고 특수문자를 이스케이프)</summary>
        public void InsertAppendA(StringBuilder _sb, object _value)
        {
            // Successive Insert calls build a list such as 'O''Neil', 5, NULL, with a comma only
            // before the second and later items.
            AppendComma(_sb).Append(FormatA(_value));
        }

        /// <summary>숫자 또는 SQL 식 (그대로)</summary>
        public void InsertAppendN(StringBuilder _sb, object _value)
        {
            AppendComma(_sb).Append(FormatN(_value));
        }

        /// <summary>날짜 ('yyyy-MM-dd')</summary>
        public void InsertAppendD(StringBuilder _sb, object _value)
        {
            AppendComma(_sb).Append(FormatD(_value));
        }

        public void UpdateAppendA(StringBuilder _sb, DataRow _row, string _field)
        {
            // The row's column name must equal the SQL field name, because the same string is used
            // for both.
            UpdateAppendA(_sb, _field, _row[_field]);
        }

        public void UpdateAppendN(StringBuilder _sb, DataRow _row, string _field)
        {
            UpdateAppendN(_sb, _field, _row[_field]);
        }

        public void UpdateAppendD(StringBuilder _sb, DataRow _row, string _field)
        {
            // Dates have only this row-based form; the value is written as 'yyyy-MM-dd'.
            AppendComma(_sb).Append(_field).Append(" = ").Append(FormatD(_row[_field]));
        }

        public void UpdateAppendA(StringBuilder _sb, string _field, object _value)
        {
            AppendComma(_sb).Append(_field).Append(" = ").Append(FormatA(_value));
        }

        public void UpdateAppendN(StringBuilder _sb, string _field, object _value)
        {
            AppendComma(_sb).Append(_field).Append(" = ").Append(FormatN(_value));
        }

        private static StringBuilder AppendComma(StringBuilder _sb)
        {
            // A comma is added whenever the builder already holds text. The builder must therefore
            // hold only the list, because text such as "SET " already in it would produce "SET ,
            // ...".
            return _sb.Length > 0 ? _sb.Append(", ") : _sb;
        }

        protected internal static string FormatA(object _value)
        {
            // Null becomes an unquoted NULL. A DateTime keeps its time part, and other values use
            // the invariant culture, so 1.5 becomes '1.5' in every locale.
            if (_value == null || _value == DBNull.Value)
                return "NULL";
            string text;
            if (_value is DateTime)
                text = ((DateTime)_value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            else
                text = Convert.ToString(_value, CultureInfo.InvariantCulture);
            return "'" + EscapeString(text) + "'";
        }

        protected internal static string FormatN(object _value)
        {
            if (_value == null || _value == DBNull.Value)
                return "NULL";
            // A bool becomes 1 or 0 and an empty text becomes NULL. Any other text is written as
            // it is, so "NOW()" stays an expression.
            if (_value is bool)
                return (bool)_value ? "1" : "0";
            string text = Convert.ToString(_value, CultureInfo.InvariantCulture);
            return text.Length == 0 ? "NULL" : text;
        }

        protected static string FormatD(object _value)
        {
            if (_value == null || _value == DBNull.Value)
                return "NULL";
            // A DateTime keeps only its date. Text is parsed with the invariant culture first and
            // then the current one, and text that fails both is written quoted as it is.
            if (_value is DateTime)
                return "'" + ((DateTime)_value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
            string text = Convert.ToString(_value, CultureInfo.InvariantCulture);
            if (text.Length == 0)
                return "NULL";
            DateTime date;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || DateTime.TryParse(text, out date))
                return "'" + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
            return "'" + EscapeString(text) + "'";
        }

        /// <summary>문자열 리터럴 안에 넣을 수 있도록 ' 와 \ 를 이스케이프합니다.</summary>
        private static string EscapeString(string _text)
        {
            // For example, O'Neil becomes O''Neil and a\b becomes a\\b.
            return _text.Replace("\\", "\\\\").Replace("'", "''");
        }

        #endregion
    }
}
