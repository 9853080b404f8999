/*
 * Tests the database conventions of MjLib's Database class against a local MariaDB. Each test gets
 * its own instance, connection and TEMPORARY table t_conv, so nothing carries over between tests.
 * Failed statements return sentinel values rather than throwing: null, -1 or an empty string.
 * Other tests cover the INSERT and UPDATE builders' escaping and NULL output, sequence numbering,
 * last insert id, empty typed tables, and TableBase's change tracking and detail-row sequence
 * shifting.
 */
using System;
using System.Data;
using System.Text;
using MjLib.DB;
using Xunit;

namespace MjLib.Tests
{
    /// <summary>Database conventions the programs rely on, against the local MariaDB (.ci/run starts it).</summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// DbMySQL used through the Database base type; each test uses only this one connection.
        /// </summary>
        private readonly Database m_db = new DbMySQL();

        public DatabaseTests()
        {
            // The _m1 suffix picks the account the programs use for ordinary work.
            string user = Env("MELSAVIA_DB_USER", "melsavia") + "_m1";
            Assert.True(m_db.OpenDB(Env("MELSAVIA_DB_HOST", "127.0.0.1"), Env("MELSAVIA_DB_NAME", "melsavia"), user,
                Env("MELSAVIA_DB_PASSWORD", "melsavia_pw"), true, ";allow user variables=true;CharSet=utf8;default command timeout=3600;"));
            // A TEMPORARY table is seen only by this connection and disappears when CloseDB runs
            // in Dispose, so each test starts from an empty t_conv.
            m_db.ExecuteNonQuerySilent("CREATE TEMPORARY TABLE t_conv (idx INT AUTO_INCREMENT PRIMARY KEY, grp INT, seq INT,"
                + " txt VARCHAR(100), amt DOUBLE, dealdate DATE)");
        }

        public void Dispose()
        {
            m_db.CloseDB(true);
        }

        private static string Env(string name, string def)
        {
            return Environment.GetEnvironmentVariable(name) ?? def;
        }

        [Fact]
        public void BadStatementsReturnErrorValuesWithoutThrowing()
        {
            // The error convention: queries give null, commands and counts give -1, and scalars
            // give an empty string, and none of them throws.
            Assert.Null(m_db.GetDataTable("SELECT * FROM no_such_table", true));
            Assert.Null(m_db.GetDataRow("SELECT nonsense FROM"));
            Assert.Equal(-1, m_db.ExecuteNonQuerySilent("UPDATE no_such_table SET a = 1"));
            Assert.Equal(-1, m_db.ExecuteNonQuery("DELETE FROM"));
            Assert.Equal(string.Empty, m_db.ExecuteScalar("SELECT FROM", true));
            Assert.Equal(-1, m_db.GetRowCount("no_such_table", "a = 1"));

            // When no rows match, GetDataTable with these flags gives an empty, non-null table,
            // while GetDataRow, ExecuteScalar and ExecuteScalarObject give null, "" and null.
            DataTable empty = m_db.GetDataTable("SELECT * FROM t_conv WHERE grp = 99", true, true);
            Assert.NotNull(empty);
            Assert.Empty(empty.Rows);
            Assert.Null(m_db.GetDataRow("SELECT * FROM t_conv WHERE grp = 99"));
            Assert.Equal(string.Empty, m_db.ExecuteScalar("SELECT txt FROM t_conv WHERE grp = 99", false));
            Assert.Null(m_db.ExecuteScalarObject("SELECT txt FROM t_conv WHERE grp = 99"));
        }

        [Fact]
        public void InsertBuildersQuoteEscapeAndWriteNull()
        {
            // Single quotes, a doubled quote, backslashes and Hangul must all round-trip
            // unchanged, so the text builder has to escape both quote and backslash.
            const string text = "O'Brien \\ 홍길동 '' \\'";
            var sb = new StringBuilder();
            // Each Append call adds one value in the VALUES list, in the same order as the column
            // list in the INSERT.
            m_db.InsertAppendN(sb, 1);
            m_db.InsertAppendA(sb, text);
            m_db.InsertAppendN(sb, 1234.5);
            // The column is DATE, so the 13:05 part is not stored and the value reads back as
            // midnight.
            m_db.InsertAppendD(sb, new DateTime(2024, 3, 9, 13, 5, 0));
            Assert.Equal(1, m_db.ExecuteNonQuerySilent("INSERT INTO t_conv (grp, txt, amt, dealdate) VALUES (" + sb + ")"));

            sb.Clear();
            m_db.InsertAppendN(sb, 2);
            // DBNull text, an empty numeric string and a null date are each written as SQL NULL,
            // which the COUNT query at the end checks.
            m_db.InsertAppendA(sb, DBNull.Value);
            m_db.InsertAppendN(sb, "");
            m_db.InsertAppendD(sb, null);
            Assert.Equal(1, m_db.ExecuteNonQuerySilent("INSERT INTO t_conv (grp, txt, amt, dealdate) VALUES (" + sb + ")"));

            DataRow row = m_db.GetDataRow("SELECT * FROM t_conv WHERE grp = 1");
            Assert.Equal(text, row["txt"]);
            Assert.Equal(1234.5, (double)row["amt"]);
            Assert.Equal(new DateTime(2024, 3, 9), (DateTime)row["dealdate"]);
            Assert.Equal("1", m_db.ExecuteScalar("SELECT COUNT(*) FROM t_conv WHERE grp = 2 AND txt IS NULL AND amt IS NULL AND dealdate IS NULL", true));

            // UPDATE builders format the same way, and an update that rewrites the same value still counts its row
            sb.Clear();
            m_db.UpdateAppendA(sb, row, "txt");
            // UpdateAppendN takes an SQL expression here rather than a value, so "amt + 0" writes
            // the row's current amount back.
            m_db.UpdateAppendN(sb, "amt", "amt + 0");
            Assert.Equal(1, m_db.ExecuteNonQuerySilent("UPDATE t_conv SET " + sb + " WHERE grp = 1"));
        }

        [Fact]
        public void SequencesAndLastInsertIdFollowTheSameConnection()
        {
            // With no rows for grp 7 the next sequence is 1. After the insert it is max(1, 4) + 1
            // = 5; grp 8's 9 is outside the condition.
            Assert.Equal(1, m_db.GetNextSeq("t_conv", "seq", " grp = 7"));
            m_db.ExecuteNonQuerySilent("INSERT INTO t_conv (grp, seq) VALUES (7, 1), (7, 4), (8, 9)");
            Assert.Equal(5, m_db.GetNextSeq("t_conv", "seq", " grp = 7", -1));

            m_db.ExecuteNonQuerySilent("INSERT INTO t_conv (grp, seq) VALUES (9, 1)");
            // GetLastInsertID is per connection, so it gives the idx of the row inserted just
            // above.
            int id = m_db.GetLastInsertID();
            Assert.Equal("9", m_db.ExecuteScalar("SELECT grp FROM t_conv WHERE idx = " + id, true));
            // Deletes the rows where grp = 7 and seq = 4, which is one row, leaving only seq 1 in
            // grp 7.
            Assert.Equal(1, m_db.ExecuteDeleteN("t_conv", "grp", 7, "seq", "4"));
            Assert.Equal(1, m_db.GetRowCount("t_conv", "grp = 7"));
        }

        [Fact]
        public void EmptyTableIsTypedAndChangedAssignKeepsUnchangedRows()
        {
            m_db.ExecuteNonQuerySilent("INSERT INTO t_conv (grp, txt, amt, dealdate) VALUES (5, '사과', 10, '2024-01-02')");
            // GetEmptyDataTable gives no rows but columns typed from the table: INT as int, DOUBLE
            // as double and DATE as DateTime.
            DataTable empty = m_db.GetEmptyDataTable("t_conv");
            Assert.Equal(typeof(int), empty.Columns["grp"].DataType);
            Assert.Equal(typeof(double), empty.Columns["amt"].DataType);
            Assert.Equal(typeof(DateTime), empty.Columns["dealdate"].DataType);

            DataRow row = m_db.GetDataTable("SELECT * FROM t_conv WHERE grp = 5", true, true).Rows[0];
            // ChangedAssign compares by value across types, so the string "10" against the double
            // 10 and the int 5 against the INT column leave the row Unchanged.
            TableBase.ChangedAssign(row, "txt", "사과");
            TableBase.ChangedAssign(row, "amt", "10");
            TableBase.ChangedAssign(row, "grp", 5);
            Assert.Equal(DataRowState.Unchanged, row.RowState);

            // A value that differs does set the column and moves the row to Modified.
            TableBase.ChangedAssign(row, "amt", 11.5);
            Assert.Equal(DataRowState.Modified, row.RowState);
            Assert.Equal(11.5, (double)row["amt"]);
        }

        [Fact]
        public void DetailSequencesQuoteTextKeysAndKeepPendingEdits()
        {
            // t_det has a VARCHAR key with a hyphen, so a key used in SQL unquoted would fail; the
            // A-2 row must stay untouched.
            m_db.ExecuteNonQuerySilent("CREATE TEMPORARY TABLE t_det (code VARCHAR(20), seq INT, txt VARCHAR(20))");
            m_db.ExecuteNonQuerySilent("INSERT INTO t_det VALUES ('A-1', 1, 'a'), ('A-1', 2, 'b'), ('A-2', 7, 'c')");
            var table = new TextKeyDetail(m_db);
            DataTable dt = m_db.GetDataTable("SELECT * FROM t_det WHERE code = 'A-1' ORDER BY seq", true, true);

            // A new row for key A-1 gets max(1, 2) + 1 = 3. It is removed again so it does not
            // affect the insert-in-the-middle case.
            DataRow last = table.GetNewRow(dt);
            last["code"] = "A-1";
            Assert.Equal(3, table.NewSeq(last));
            dt.Rows.Remove(last);

            // a row inserted between saved rows shifts the later ones; an edit not yet saved stays pending
            DataRow second = dt.Rows[1];
            second["txt"] = "B";
            // The new row goes at position 1, before seq 2, so NewSeq gives 2, the seq it takes
            // over.
            DataRow mid = table.GetNewRow(dt, 1);
            mid["code"] = "A-1";
            int seq = table.NewSeq(mid);
            Assert.Equal(2, seq);
            // Shifts the saved rows from seq 2 up by one, both in the database and in dt. The
            // second row's original and current seq become 3, while its unsaved txt "B" stays
            // pending, so the database still shows b.
            table.ShiftFrom(seq, mid);

            Assert.Equal(DataRowState.Modified, second.RowState);
            Assert.Equal(3, second["seq", DataRowVersion.Original]);
            Assert.Equal(3, second["seq"]);
            Assert.Equal("B", second["txt"]);
            Assert.Equal("1:a|3:b|7:c", m_db.ExecuteScalar("SELECT GROUP_CONCAT(seq, ':', txt ORDER BY seq SEPARATOR '|') FROM t_det", true));
        }

        private class TextKeyDetail : TableBase
        {
            /// <summary>
            /// Binds the table name t_det, key column code and sequence column seq for the
            /// protected helpers exposed below.
            /// </summary>
            public TextKeyDetail(Database _db) : base(_db, "t_det", "code", false, "seq", true) { }
            public int NewSeq(DataRow _row) => GetNewDtlSeq(_row, "", "");
            public void ShiftFrom(int _seq, DataRow _row) => InsertMidRow(_seq, _row, 1);
        }
    }
}
