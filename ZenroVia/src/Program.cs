/*
 * Process entry point. It checks the four command-line arguments, opens the database connection
 * held in GVar.Db and loads shared settings into the static G_ fields. It then runs the main form
 * and closes the connection once the form returns. Other classes read these fields, for example
 * RepairListTable reads G_OptRepairCollectYn, G_OptRealBalanceYn and G_LastBeginMonth. The fields
 * keep their initial defaults until SetGlobalValue has run.
 */
using System;
using System.Configuration;
using System.Data;
using System.Windows.Forms;

using MjLib.DB;

namespace ZenroVia
{
    static class Program
    {
        /// <summary>
        /// Today's date and the date seven days earlier, both as yyyy-MM-dd text, filled in by
        /// SetGlobalValue.
        /// </summary>
        public static string G_Today = string.Empty;
        public static string G_Today_Bf = string.Empty;
        public static string G_LastBeginMonth = "000000";   // 기초월 yyyyMM ("000000" : 없음)
        public static string G_DELIVER = "0";               // 배송비 상품코드

        // 부가기능(애드온): 이 판에서는 허가되지 않으므로 항상 꺼져 있음
        public static bool G_AddonCafe24 = false;
        public static bool G_AddonSaleDelivery = false;
        public static bool G_AddonWms = false;
        public static bool G_AddonExpriation = false;
        public static bool G_AddonBoxPrice = false;
        public static bool G_AddonBoxManage2 = false;
        public static bool G_AddonProductSet = false;
        public static bool G_AddonPointManage = false;
        public static bool G_AddonChangeReturnDate = false;

        // 환경설정(options) 값
        public static bool G_OptRepairCollectYn = false;
        public static bool G_OptRealBalanceYn = false;
        public static bool G_OptUseStockShare = false;
        /// <summary>
        /// Stays 0 when the option row is missing or its value is not an integer, because TryParse
        /// writes 0 on failure.
        /// </summary>
        public static int G_OptStockAlert = 0;

        /// <summary>
        /// ZenroVia.exe 99 [DB서버] [DB사용자(_m1 제외)] [DB명]
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            GVar.logGlobal = new LogFile();
            GVar.MyPC = new MjLib.MyPC();
            GVar.AppVer = Application.ProductVersion;

            // args[0] is only compared with "99" later, and the other three give host, user base
            // name and schema. Fewer than four arguments ends the run with exit code 1 before any
            // connection attempt.
            if (args.Length < 4)
            {
                GVar.logGlobal.WriteLineConsole("사용법 : ZenroVia.exe 99 [DB서버] [DB사용자] [DB명]");
                Environment.ExitCode = 1;
                return;
            }

            string sDbHost = args[1];
            string sDbUser = args[2] + "_m2";   // MELSAVIA 수집확인(CheckCollect)이 세는 계정
            string sDbName = args[3];
            // The password comes from appSettings in the application config file, not from the
            // command line. A missing key yields null.
            string sDbPwd = ConfigurationManager.AppSettings["DbPassword"];

            GVar.Db = new DbMySQL();
            // The extra connection settings allow user variables in SQL, use the UTF-8 character
            // set and give every command a 3600-second default timeout.
            if (!GVar.Db.OpenDB(sDbHost, sDbName, sDbUser, sDbPwd, true, ";allow user variables=true;CharSet=utf8;default command timeout=3600;"))
            {
                GVar.logGlobal.WriteLineConsole("DB 접속 실패 : " + sDbUser + "@" + sDbHost + "/" + sDbName);
                Environment.ExitCode = 1;
                return;
            }

            // Must run after OpenDB succeeds, since it queries the database, and before the main
            // form is created, so the form sees the loaded values.
            SetGlobalValue();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The form gets true only when the first argument is exactly "99". Run blocks until
            // the main form closes.
            Application.Run(new MainFrom(args[0] == "99"));

            // Reached only after Run returns normally. An exception escaping Run skips this close.
            CloseMainDb_Total();
        }

        /// <summary>
        /// 전역 변수 설정 (날짜, 기초월, 배송비 상품, 환경설정)
        /// </summary>
        private static void SetGlobalValue()
        {
            G_Today = DateTime.Now.ToString("yyyy-MM-dd");
            G_Today_Bf = DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd");

            string sValue = GVar.Db.ExecuteScalar("SELECT IFNULL(MAX(yyyymm), 0) FROM customer_begin_balance", true);
            // MAX over an empty table gives NULL, which IFNULL turns into 0. An empty result and
            // '0' both map to the "000000" marker that GetLastBeginMonth checks.
            G_LastBeginMonth = (sValue == string.Empty || sValue == "0") ? "000000" : sValue;

            sValue = GVar.Db.ExecuteScalar("SELECT IFNULL(MIN(code), 0) FROM product_m WHERE name = '배송비'", true);
            // When no product matches, IFNULL already yields "0", so only an empty result uses
            // this fallback. If several products share the name, MIN picks the lowest code.
            G_DELIVER = (sValue == string.Empty) ? "0" : sValue;

            DataTable dt = GVar.Db.GetDataTable("SELECT optname, optvalue FROM options WHERE optname IN ('OptRepairCollectYn', 'OptRealBalanceYn', 'OptUseStockShare', 'OptStockAlert')", true);
            // If the query fails, all four option fields keep their defaults.
            if (dt == null) return;

            foreach (DataRow row in dt.Rows)
            {
                string sOptValue = row["optvalue"].ToString();
                switch (row["optname"].ToString())
                {
                    // Any value other than exactly "1" leaves a flag false.
                    case "OptRepairCollectYn": G_OptRepairCollectYn = sOptValue == "1"; break;
                    case "OptRealBalanceYn": G_OptRealBalanceYn = sOptValue == "1"; break;
                    case "OptUseStockShare": G_OptUseStockShare = sOptValue == "1"; break;
                    case "OptStockAlert": int.TryParse(sOptValue, out G_OptStockAlert); break;
                }
            }
        }

        /// <summary>
        /// DB 연결 종료
        /// </summary>
        public static void CloseMainDb_Total()
        {
            if (GVar.Db != null)
            {
                GVar.Db.CloseDB(true);
            }
        }
    }
}
