using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using MjLib.DB;
using Xunit;

namespace Godo.Tests
{
    /// <summary>
    /// The built collector (mono ZenroVia.exe 99 host user db) against the local MariaDB and the GodoApi stand-in (stubs/GodoApi).
    /// The collector must have the database to itself: test projects that start it run one after another (dotnet test -m:1).
    /// </summary>
    public class CollectorEndToEndTests : IDisposable
    {
        private const int P_APPLE = 100, P_PEAR_L = 101, P_PEAR_S = 102, P_PERSIMMON = 103, P_UNKNOWN = 104;
        /// <summary>
        /// Root is the first folder upward from the test output that holds MELSAVIA.slnx, and every
        /// build path below is built from it.
        /// </summary>
        private static readonly string Root = FindRoot();
        private readonly Database m_db = new DbMySQL();
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own temporary folder
        /// and its own shop.xml.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "godo_e2e_" + Guid.NewGuid().ToString("N"));
        private Process m_shop, m_app;
        private int m_port, m_cycles;

        public CollectorEndToEndTests()
        {
            // The database user gets "_m1" appended to the configured name, while host, database
            // name and password come from the environment with these defaults.
            Assert.True(m_db.OpenDB(Env("MELSAVIA_DB_HOST", "127.0.0.1"), Env("MELSAVIA_DB_NAME", "melsavia"), Env("MELSAVIA_DB_USER", "melsavia") + "_m1",
                Env("MELSAVIA_DB_PASSWORD", "melsavia_pw"), true, ";allow user variables=true;CharSet=utf8;"));
            Directory.CreateDirectory(m_dir);
            Seed();
        }

        public void Dispose()
        {
            // A test that fails before StopCollector leaves the collector running, and this kill
            // is what ends it.
            if (m_shop != null && !m_shop.HasExited) m_shop.Kill();
            if (m_app != null && !m_app.HasExited) m_app.Kill();
            // This removes the second mall key as well, since
            // QueuedStockIsPushedAndUnknownGoodsStaysQueued adds code 2.
            m_db.ExecuteNonQuerySilent("DELETE FROM godo5_key WHERE code IN (1, 2)");
            // This leaves the stop option at '0' rather than the '1' that StopCollector writes.
            m_db.ExecuteNonQuerySilent("UPDATE options SET optvalue = '0' WHERE optname = '현동자동수집강제종료'");
            m_db.CloseDB(true);
            // If the folder cannot be deleted, for example because a file is still held, it is
            // left in the temporary path and the test does not fail.
            try { Directory.Delete(m_dir, true); } catch (IOException) { }
        }

        [Fact]
        public void OrdersBecomeSalesOnceAndUnmappedMemberIsOnlyLogged()
        {
            string today = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Order 1 settles 23000 = 2×5000 + 1×11000 + 3000 delivery − 1000 mileage, and order 2
            // settles 3×2000 = 6000. Both belong to member 101/hong, whom godo5_cust maps to
            // customer 5. Order 3 belongs to member 202/lee, who has no mapping.
            StartShop(Order("2612110000000001", "p1", "홍길동", "101", "hong", 23000, 1000, 3000, today,
                          Line(1, "1000", "A-1000", "0", 2, 5000), Line(2, "2000", "B-2000", "21", 1, 11000))
                    + Order("2612110000000002", "g1", "홍길동", "101", "hong", 6000, 0, 0, today, Line(1, "3000", "C-3000", "0", 3, 2000))
                    + Order("2612110000000003", "p1", "이몽룡", "202", "lee", 5000, 0, 0, today, Line(1, "1000", "A-1000", "0", 1, 5000)));

            Process app = StartCollector();
            WaitCycles(1, app);
            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM sale_m"));          // sync option '0': collected, no sale
            // Rows in the collect log for key 1 show that the first cycle did collect, even though
            // no sale was made.
            Assert.NotEqual("0", Scalar("SELECT COUNT(*) FROM melsavia_collect_log WHERE g5_kcode = 1"));

            m_db.ExecuteNonQuerySilent("UPDATE options SET optvalue = '1' WHERE optname = '현동자동수집주문동기화여부'");
            WaitCycles(3, app);                                                 // the cycle that makes the sales, then one more
            StopCollector(app);

            // Only orders 1 and 2 become sales, because order 3's member is unmapped. The extra
            // cycle waited for above checks that the same orders are not turned into sales a
            // second time.
            Assert.Equal("2", Scalar("SELECT COUNT(*) FROM sale_m"));
            Assert.Equal("2", Scalar("SELECT COUNT(*) FROM godo5_sale_m WHERE orderNo IN ('2612110000000001', '2612110000000002')"));
            string midx = Scalar("SELECT midx FROM godo5_sale_m WHERE orderNo = '2612110000000001'");

            // two goods lines (the option line found by goods code + option), the used mileage and the delivery charge
            Assert.Equal("100:10000|101:11000|1:-1000|1:3000", Scalar("SELECT GROUP_CONCAT(pcode, ':', tot_amt ORDER BY seq SEPARATOR '|') FROM sale_d WHERE midx = " + midx));
            // Every detail line must split its total so that vat is a rounded eleventh, for
            // example 11000 gives vat 1000 and supply 10000.
            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM sale_d WHERE sup_amt + vat <> tot_amt OR vat <> ROUND(tot_amt / 11)"));
            // There is one receive row per sale, for the settled amounts 23000 and 6000.
            Assert.Equal("23000|6000", Scalar("SELECT GROUP_CONCAT(amount ORDER BY amount DESC SEPARATOR '|') FROM receive"));

            // The results are ordered by pcode and then storehouse: apple drops from 30 to 28 in
            // storehouse 1 while storehouse 2 keeps 20, the large pear drops from 10 to 9, and the
            // persimmon drops from 5 to 2. Order 3's apple is not deducted.
            Assert.Equal("28|20|9|2", Scalar("SELECT GROUP_CONCAT(qty ORDER BY pcode, scode SEPARATOR '|') FROM stock_current WHERE pcode IN (100, 101, 103)"));
            Assert.Equal("48", ShopStock("1000"));                              // pushed back: 28 + 20 over both storehouses

            // The unmapped order leaves exactly one melsavia_real_log row with inttype 1 instead
            // of a sale.
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM melsavia_real_log WHERE orderno = '2612110000000003' AND inttype = 1"));
        }

        [Fact]
        public void QueuedStockIsPushedAndUnknownGoodsStaysQueued()
        {
            // The shop has no orders, so only the queued stock push is exercised.
            StartShop("");
            // goods without a stock row in the office is pushed as 0; a row of another mall (office 2, keys this shop refuses) is sent with its own keys
            Exec("INSERT INTO godo5_key (code, name, partner_key, api_key, ocode, ccode, sync_type) VALUES (2, '다른몰', 'PARTNER-2', 'KEY-2', 2, NULL, 0)");
            Exec("UPDATE godo5_prod SET g5_pmcode = '2000' WHERE pcode = " + P_PEAR_S);
            // All five queue rows start with trans_state 0. Four belong to key 1, and one for
            // apple belongs to key 2.
            m_db.ExecuteNonQuerySilent("INSERT INTO melsavia_collect_stock (g5_kcode, pcode, trans_state, data_created) VALUES (1, 100, 0, NOW()), (1, 103, 0, NOW()), (1, 104, 0, NOW()),"
                + " (1, 102, 0, NOW()), (2, 100, 0, NOW())");

            Process app = StartCollector();
            WaitCycles(2, app);                                                 // the first cycle's stock push is done
            StopCollector(app);

            // 50 = 30 + 20, the apple stock over both storehouses of office 1.
            Assert.Equal("50", ShopStock("1000"));
            Assert.Equal("5", ShopStock("3000"));
            // Only the unknown goods and key 2's row stay queued, both still at 0. Every other row
            // has left the queue.
            Assert.Equal("1:" + P_UNKNOWN + ":0|2:100:0", Scalar("SELECT GROUP_CONCAT(g5_kcode, ':', pcode, ':', trans_state ORDER BY g5_kcode SEPARATOR '|') FROM melsavia_collect_stock"));
            // The stock log's remarks carry the goods number in brackets, taken from the shop's
            // error for goods 9999.
            Assert.Contains("[9999]", Scalar("SELECT remarks FROM melsavia_stock_log WHERE pcode = " + P_UNKNOWN + " AND prog_type = 2 LIMIT 1"));
        }

        private void Seed()
        {
            // Every listed table is emptied, so each test starts from the same data whatever
            // earlier runs left behind.
            foreach (string t in new[] { "godo5_key", "godo5_cust", "godo5_prod", "godo5_sale_m", "godo5_ord_m", "sale_m", "sale_d", "receive", "stock_current",
                "melsavia_collect_stock", "melsavia_stock_log", "melsavia_real_log", "melsavia_collect_log", "customers", "product_m", "product_d",
                "office_x_storehouse", "storehouses", "options", "allalor_except_order", "repairlist", "accountbook_m", "accountbook_d" })
            {
                m_db.ExecuteNonQuerySilent("DELETE FROM " + t);
            }
            // The collector starts with force-stop off and order sync off. The first test turns
            // sync on while the collector is running.
            Exec("INSERT INTO options (optname, optvalue) VALUES ('현동자동수집시간', '1'), ('현동자동수집강제종료', '0'), ('현동자동수집주문동기화여부', '0')");
            Exec("INSERT INTO godo5_key (code, name, partner_key, api_key, ocode, ccode, sync_type) VALUES (1, '테스트몰', 'PARTNER-T', 'KEY-T', 1, NULL, 0)");
            // Office 1 has two storehouses, which is why stock pushed for one goods is summed over
            // both.
            Exec("INSERT INTO storehouses (code, keep) VALUES (1, 1), (2, 1)");
            Exec("INSERT INTO office_x_storehouse (ocode, scode) VALUES (1, 1), (1, 2)");
            Exec("INSERT INTO customers (code, code1, ocode, comp_name, comp_alias, vattype, sale_price_no) VALUES (5, 'C0005', 1, '홍길동상회', '홍길동', 0, 1)");
            Exec("INSERT INTO godo5_cust (g5_kcode, ordername, memno, memid, ccode) VALUES (1, '홍길동', '101', 'hong', 5)");
            Exec("INSERT INTO product_m (code, code1, name, norm, tax_yn) VALUES (1, '1', '일반상품', '', 1), (100, 'P100', '사과', '1kg', 1),"
                + " (101, 'P101', '배', '대', 1), (102, 'P102', '배', '소', 1), (103, 'P103', '감', '', 1), (104, 'P104', '귤', '', 1)");
            Exec("INSERT INTO product_d (pcode, ocode, saleprice) VALUES (100, 1, 5000), (101, 1, 11000), (102, 1, 9000), (103, 1, 2000), (104, 1, 1000)");
            // A mapping is made of the shop goods number or code plus the option sno. Plain goods
            // use '1000', '3000' and '9999' with an empty option, while the pears use goodsCd
            // 'B-2000' with sno 21 or 22.
            Exec("INSERT INTO godo5_prod (g5_kcode, g5_pmcode, g5_pdcode, pcode) VALUES (1, '1000', '', 100), (1, 'B-2000', '21', 101), (1, 'B-2000', '22', 102),"
                + " (1, '3000', '', 103), (1, '9999', '', 104)");
            // Pcode 102 has no stock row, and that is the goods pushed as 0 in the second test.
            Exec("INSERT INTO stock_current (pcode, ocode, scode, qty) VALUES (100, 1, 1, 30), (100, 1, 2, 20), (101, 1, 1, 10), (103, 1, 1, 5), (104, 1, 1, 7)");
        }

        private static string Order(string no, string status, string name, string memNo, string memId, double settle, double mileage, double delivery,
            string date, params string[] lines)
        {
            // Values are concatenated without XML escaping, so every argument must already be
            // valid XML text. The same date serves as orderDate and paymentDt.
            return "<order_data><orderNo>" + no + "</orderNo><orderDate>" + date + "</orderDate><orderStatus>" + status + "</orderStatus><memNo>" + memNo
                + "</memNo><memId>" + memId + "</memId><settlePrice>" + settle + "</settlePrice><useMileage>" + mileage + "</useMileage><totalDeliveryCharge>"
                + delivery + "</totalDeliveryCharge><paymentDt>" + date + "</paymentDt><orderInfoData><orderName>" + name + "</orderName><orderMemo>[문앞]</orderMemo>"
                + "</orderInfoData><orderDeliveryData><deliveryCharge>" + delivery + "</deliveryCharge><deliveryCollectFl>pre</deliveryCollectFl></orderDeliveryData>"
                + string.Concat(lines.Select(l => l.Replace("{status}", status))) + "</order_data>";
        }

        private static string Line(int sno, string goodsNo, string goodsCd, string optionSno, int cnt, double price)
        {
            // The {status} placeholder is filled in by Order, so each goods line carries the
            // status of its order.
            return "<orderGoodsData><sno>" + sno + "</sno><orderStatus>{status}</orderStatus><goodsNo>" + goodsNo + "</goodsNo><goodsCd>" + goodsCd
                + "</goodsCd><goodsNm>상품" + goodsNo + "</goodsNm><goodsType>goods</goodsType><goodsCnt>" + cnt + "</goodsCnt><goodsPrice>" + price
                + "</goodsPrice><optionPrice>0</optionPrice><optionSno>" + optionSno + "</optionSno></orderGoodsData>";
        }

        private void StartShop(string orders)
        {
            // All shop stock starts at 0, so any nonzero total read back later was pushed by the
            // collector.
            string goods = "<goods_data><goodsNo>1000</goodsNo><optionFl>n</optionFl><totalStock>0</totalStock></goods_data>"
                + "<goods_data><goodsNo>2000</goodsNo><goodsCd>B-2000</goodsCd><optionFl>y</optionFl><totalStock>0</totalStock>"
                + "<optionData><sno>21</sno><stockCnt>0</stockCnt></optionData><optionData><sno>22</sno><stockCnt>0</stockCnt></optionData></goods_data>"
                + "<goods_data><goodsNo>3000</goodsNo><optionFl>n</optionFl><totalStock>0</totalStock></goods_data>";
            File.WriteAllText(Path.Combine(m_dir, "shop.xml"), "<shop partner_key=\"PARTNER-T\" key=\"KEY-T\">" + orders + goods + "</shop>", Encoding.UTF8);

            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            m_port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            m_shop = Mono(Path.Combine(Root, "stubs", "GodoApi", "bin", Config(), "net48", "GodoApi.exe"), m_port + " shop.xml");
            var ready = new ManualResetEventSlim();
            m_shop.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null && e.Data.Contains("listening")) ready.Set();
                if (e.Data != null && e.Data.Contains("Order_Search.php orderStatus=p2")) Interlocked.Increment(ref m_cycles);
            };
            m_shop.BeginOutputReadLine();
            Assert.True(ready.Wait(20000), "stand-in did not start");
        }

        /// <summary>A copy of the collector's build output whose config points GodoApiUrl at the stand-in.</summary>
        private Process StartCollector()
        {
            string bin = Path.Combine(Root, "ZenroVia", "bin", Config(), "net48");
            string app = Path.Combine(m_dir, "app");
            // The whole build tree is copied so the config can be edited without touching the real
            // build output.
            foreach (string f in Directory.GetFiles(bin, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(app, f.Substring(bin.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to, true);
            }
            string config = Path.Combine(app, "ZenroVia.exe.config");
            XDocument doc = XDocument.Load(config);
            foreach (XElement add in doc.Descendants("add"))
            {
                if ((string)add.Attribute("key") == "GodoApiUrl") add.SetAttributeValue("value", "http://127.0.0.1:" + m_port + "/godomall5/");
                if ((string)add.Attribute("key") == "DbPassword") add.SetAttributeValue("value", Env("MELSAVIA_DB_PASSWORD", "melsavia_pw"));
            }
            doc.Save(config);

            Process p = Mono(Path.Combine(app, "ZenroVia.exe"), "99 " + Env("MELSAVIA_DB_HOST", "127.0.0.1") + " " + Env("MELSAVIA_DB_USER", "melsavia") + " " + Env("MELSAVIA_DB_NAME", "melsavia"));
            // Reading the output asynchronously keeps the redirected pipe from filling up and
            // blocking the collector.
            p.BeginOutputReadLine();
            return m_app = p;
        }

        private void WaitCycles(int n, Process app)
        {
            // This polls every 100 ms, up to 600 times (60 seconds), and stops early once n cycles
            // are seen or the collector exits.
            for (int i = 0; i < 600 && m_cycles < n && !app.HasExited; i++) Thread.Sleep(100);
            Assert.False(app.HasExited, "collector exited early");
            Assert.True(m_cycles >= n, "collection cycles seen: " + m_cycles);
        }

        private void StopCollector(Process app)
        {
            // The collector is expected to see the stop option, exit by itself within 30 seconds,
            // and return exit code 0.
            m_db.ExecuteNonQuerySilent("UPDATE options SET optvalue = '1' WHERE optname = '현동자동수집강제종료'");
            Assert.True(app.WaitForExit(30000), "collector did not stop");
            Assert.Equal(0, app.ExitCode);
        }

        private Process Mono(string exe, string args)
        {
            // The executable path is quoted because the temporary and repository paths may contain
            // spaces.
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                WorkingDirectory = m_dir, UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8
            };
            return Process.Start(psi);
        }

        private string ShopStock(string goodsNo)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                string xml = client.UploadString("http://127.0.0.1:" + m_port + "/godomall5/goods/Goods_Search.php", "partner_key=PARTNER-T&key=KEY-T&goodsNo=" + goodsNo);
                return (string)XElement.Parse(xml).Element("return").Element("goods_data").Element("totalStock");
            }
        }

        /// <summary>
        /// Exec fails the test, with the SQL as its message, when a statement affects no rows.
        /// </summary>
        private void Exec(string sql) => Assert.True(m_db.ExecuteNonQuerySilent(sql) > 0, sql);
        private string Scalar(string sql) => m_db.ExecuteScalar(sql, true);
        private static string Env(string name, string def) => Environment.GetEnvironmentVariable(name) ?? def;
        /// <summary>
        /// This takes the folder above the output folder, for example bin/Debug/net48/ gives
        /// "Debug", and the result is used to find the other builds.
        /// </summary>
        private static string Config() => new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')).Parent.Name;

        /// <summary>
        /// This walks up from the test output folder. If no MELSAVIA.slnx is found, d eventually
        /// becomes null and the loop throws a NullReferenceException.
        /// </summary>
        private static string FindRoot()
        {
            DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(d.FullName, "MELSAVIA.slnx"))) d = d.Parent;
            return d.FullName;
        }
    }
}
