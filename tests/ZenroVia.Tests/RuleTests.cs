/*
 * Tests business rules of ZenroVia against the shared MariaDB: VAT split of tax-included totals,
 * daily, monthly and running subtotal rows, stock-change queuing for every mall, keep-stock
 * arithmetic, removal of buy vouchers with no lines, and undoing one expiry line of a stock move.
 * Each test seeds rows under reserved codes in the 94xx range through the _m1 connection, which is
 * also set as GVar.Db. Cleanup deletes those rows both before and after each test.
 */
using System;
using System.Data;
using System.Linq;
using MjLib.DB;
using Xunit;

namespace ZenroVia.Tests
{
    /// <summary>
    /// Same collection as CollectorStartTests, so xUnit never runs the two classes at the same time
    /// against the same tables.
    /// </summary>
    [Collection("database")]
    public class RuleTests : IDisposable
    {
        private readonly Database m_db = new DbMySQL();

        public RuleTests()
        {
            Assert.True(m_db.OpenDB(Env("MELSAVIA_DB_HOST", "127.0.0.1"), Env("MELSAVIA_DB_NAME", "melsavia"), Env("MELSAVIA_DB_USER", "melsavia") + "_m1",
                Env("MELSAVIA_DB_PASSWORD", "melsavia_pw"), true, ";CharSet=utf8;"));
            // Static code that reads GVar.Db, such as the keep-stock call that takes no Database,
            // then uses this test's connection.
            GVar.Db = m_db;
            // Cleanup also runs before the test, because leftovers from an aborted run would make
            // the seeding INSERTs fail on duplicate keys.
            Cleanup();
        }

        public void Dispose()
        {
            Cleanup();
            m_db.CloseDB(true);
        }

        private void Cleanup()
        {
            // Every statement deletes only rows with the reserved 94xx codes used by the tests
            // below.
            foreach (string sql in new[] { "godo5_key WHERE code IN (9401, 9402)", "godo5_prod WHERE g5_kcode IN (9401, 9402)", "melsavia_collect_stock WHERE g5_kcode IN (9401, 9402)",
                "melsavia_stock_log WHERE g5_kcode IN (9401, 9402)", "stock_current WHERE pcode BETWEEN 9401 AND 9499", "storehouses WHERE code = 9411", "customers WHERE code IN (9411, 9421)",
                "sale_ord_m WHERE midx IN (9411, 9412)", "sale_ord_d WHERE midx IN (9411, 9412)", "buy_m WHERE midx = 9421", "accountbook_m WHERE midx = 9421",
                "accountbook_d WHERE midx = 9421", "expriation_stock WHERE pcode = 9431", "stock_move_expriation WHERE midx = 9431" })
            {
                m_db.ExecuteNonQuerySilent("DELETE FROM " + sql);
            }
        }

        private static string Env(string _name, string _default)
        {
            string value = Environment.GetEnvironmentVariable(_name);
            return string.IsNullOrEmpty(value) ? _default : value;
        }

        /// <summary>
        /// Seeding must affect at least one row; on failure the assertion message is the SQL
        /// itself.
        /// </summary>
        private void Exec(string _sql) => Assert.True(m_db.ExecuteNonQuerySilent(_sql) > 0, _sql);
        private string Scalar(string _sql) => m_db.ExecuteScalar(_sql, true);

        /// <summary>
        /// Each row expects a VAT of total / 11, rounded per calc type, with supply = total − VAT.
        /// For example 10006 / 11 ≈ 909.6 gives VAT 910 and supply 9096 when rounded, or 909 and
        /// 9097 when truncated. Unit price is total / 4 in every case.
        /// </summary>
        [Theory]
        [InlineData(10006, 1, 0, 9096, 910)]     // VAT 909.6 rounded
        [InlineData(10006, 1, 1, 9097, 909)]     // VAT 909.6 truncated
        [InlineData(10000, 1, 2, 9090, 910)]     // VAT rounded up
        [InlineData(-10000, 1, 2, -9090, -910)]  // return line: same split with the sign
        [InlineData(10000, 0, 0, 10000, 0)]      // tax-free
        public void VatSplitOfTaxIncludedTotal(double total, int taxType, int calcType, double supAmt, double vat)
        {
            FnPrice.GetPriceAmtVatByTotal(total, 4, (TableBase.TaxType)taxType, (TableBase.TaxCalculateType)calcType, out double price, out double sup, out double v);
            Assert.Equal(total / 4, price);
            Assert.Equal(supAmt, sup);
            Assert.Equal(vat, v);
        }

        /// <summary>
        /// Trace for the first case: 10 and 20 on 01-05 are followed by 일계30. The next day, still
        /// in January, gives 5 and 일계5, and the end of data closes the month with 월계35 and 누계35. In
        /// the second case the month change inserts 월계30 and 누계30 first, and the running total
        /// keeps going to 35.
        /// </summary>
        [Theory]
        [InlineData("2024-01-06", "10|20|일계30|5|일계5|월계35|누계35")]                   // the last row starts a new day
        [InlineData("2024-02-01", "10|20|일계30|월계30|누계30|5|일계5|월계5|누계35")]      // ... and a new month
        public void DailyTotalsGiveTheLastDayItsOwnSubtotal(string lastDate, string expected)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("dealdate", typeof(string));
            dt.Columns.Add("caption", typeof(string));
            dt.Columns.Add("amt", typeof(double));
            dt.Columns.Add("rowtype", typeof(int));
            dt.Rows.Add("2024-01-05", "", 10);
            dt.Rows.Add("2024-01-05", "", 20);
            dt.Rows.Add(lastDate, "", 5);

            // Arguments: date column, columns to sum, caption column, then the day, month and
            // running-total labels written into that caption column.
            AccountBookMstTable.AddDailyAccount(dt, "dealdate", new[] { "amt" }, "caption", "일계", "월계", "누계");
            // Data rows have an empty caption, so each entry reads as just the amount, and
            // subtotal rows read as label plus sum.
            Assert.Equal(expected, string.Join("|", dt.Rows.Cast<DataRow>().Select(r => r["caption"] + r["amt"].ToString())));
        }

        [Fact]
        public void StockChangeIsQueuedForEveryMallOfTheOffice()
        {
            // Two mall keys belong to the same office 9401, and each maps product 9401 through
            // godo5_prod.
            Exec("INSERT INTO godo5_key (code, name, partner_key, api_key, ocode, sync_type) VALUES (9401, 'mall-a', 'pa', 'ka', 9401, 0), (9402, 'mall-b', 'pb', 'kb', 9401, 0)");
            Exec("INSERT INTO godo5_prod (g5_kcode, g5_pmcode, g5_pdcode, pcode) VALUES (9401, 'A1', '', 9401), (9402, 'B1', '', 9401)");
            Exec("INSERT INTO stock_current (pcode, ocode, scode, qty) VALUES (9401, 9401, 9401, 10)");

            // A change of −1 takes stock from 10 to 9 and queues one melsavia_collect_stock row
            // per mall key mapped to the product.
            StockCurrentTable.UpdateQty(m_db, 9401, -1, 9401, 9401);

            Assert.Equal("9", Scalar("SELECT qty FROM stock_current WHERE pcode = 9401"));
            Assert.Equal("9401,9402", Scalar("SELECT GROUP_CONCAT(g5_kcode ORDER BY g5_kcode) FROM melsavia_collect_stock WHERE pcode = 9401"));
        }

        [Fact]
        public void KeepStockOfAnOfficeSubtractsOnlyItsOwnPendingOrders()
        {
            // A keep storehouse holding 10 of product 9411, with pending orders from offices 9401
            // (2) and 9402 (3).
            Exec("INSERT INTO storehouses (code, keep) VALUES (9411, 1)");
            Exec("INSERT INTO stock_current (pcode, ocode, scode, qty) VALUES (9411, 9401, 9411, 10)");
            Exec("INSERT INTO customers (code, ocode, cust_cate_code) VALUES (9411, 9401, 0)");
            Exec("INSERT INTO sale_ord_m (midx, ocode, ordstate, ccode) VALUES (9411, 9401, 1, 9411), (9412, 9402, 1, 9411)");
            Exec("INSERT INTO sale_ord_d (midx, seq, pcode, qty) VALUES (9411, 1, 9411, 2), (9412, 1, 9411, 3)");

            // Only office 9401's own order is subtracted: 10 − 2 = 8. Office 9402's 3 is ignored.
            Assert.Equal(8, StockCurrentTable.GetAllalorKeepStock(9411, 9401));
        }

        [Fact]
        public void BuyVoucherWithoutLinesIsRemovedAndMayBeMadeAgain()
        {
            Exec("INSERT INTO customers (code, code1, ocode, acnt_code_buy) VALUES (9421, 'C9421', 9401, '14600')");
            Exec("INSERT INTO accountbook_m (midx, dealdate, ocode) VALUES (9421, '2024-01-02', 9401)");
            Exec("INSERT INTO accountbook_d (midx, seq, account_code, dr_amt) VALUES (9421, 1, '14600', 1000)");
            // A buy voucher already posted (acnt_stat 2) and linked to accountbook 9421, but with
            // no buy_d lines.
            Exec("INSERT INTO buy_m (midx, dealdate, ccode, ocode, acnt_stat, accountbook_code) VALUES (9421, '2024-01-02', 9421, 9401, 2, 9421)");

            // With no lines left, UpdateAccountbook deletes the linked accountbook and resets the
            // voucher to acnt_stat 0 with no accountbook_code, so it can be posted again later.
            new SaleMstTable(m_db, TableBase.BizMode.BUY).UpdateAccountbook(9421);

            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM accountbook_m WHERE midx = 9421"));
            Assert.Equal("0:", Scalar("SELECT CONCAT(acnt_stat, ':', IFNULL(accountbook_code, '')) FROM buy_m WHERE midx = 9421"));
        }

        [Fact]
        public void DeletingOneExpiryLineOfAMoveKeepsTheOtherLinesStock()
        {
            // Two source expiry batches with c_qty 8 and 7, and move lines taking 2 and 3 from
            // them. The in_type 2 rows below are the moved stock, linked to the move by
            // link_key_mast.
            Exec("INSERT INTO expriation_stock (midx, pcode, expriation_date, f_qty, c_qty, in_type) VALUES (9431, 9431, '2025-01-01', 10, 8, 3), (9432, 9431, '2025-02-01', 10, 7, 3)");
            Exec("INSERT INTO stock_move_expriation (midx, expriation_seq, pcode, expriation_date, qty, expriation_midx) VALUES (9431, 1, 9431, '2025-01-01', 2, 9431), (9431, 2, 9431, '2025-02-01', 3, 9432)");
            Exec("INSERT INTO expriation_stock (pcode, expriation_date, f_qty, c_qty, in_type, link_key_mast) VALUES (9431, '2025-01-01', 2, 2, 2, '9431'), (9431, '2025-02-01', 3, 3, 2, '9431')");

            Assert.True(ExpriationStockTable.DeleteMoveExpriation(m_db, "9431", "1"));

            Assert.Equal("2025-02-01", Scalar("SELECT GROUP_CONCAT(expriation_date) FROM expriation_stock WHERE in_type = 2 AND link_key_mast = '9431'"));
            Assert.Equal("10", Scalar("SELECT c_qty FROM expriation_stock WHERE midx = 9431"));
            Assert.Equal("2", Scalar("SELECT GROUP_CONCAT(expriation_seq) FROM stock_move_expriation WHERE midx = 9431"));
        }
    }
}
