using System;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using MjLib;
using MjLib.DB;
using MjLib.Forms;
using MjLib.Extends;

namespace ZenroVia
{
    /// <summary>
    /// Holds the form reference and the cached key tables for one collection worker.
    /// RepairMainStart never returns and every message helper marshals through Invoke, so the loop
    /// has to run on a thread other than the form's; run on the UI thread it would block the form
    /// for good.
    /// </summary>
    internal class DataCollect
    {
        /// <summary>
        /// One signature fits all four form callbacks used below (OutPutMsg, OutPutNotice,
        /// OutPutMsg_List, NotifyIconDispose), so each helper can build the same delegate type
        /// around a different target.
        /// </summary>
        public delegate void DgMsgEvtSend(string strMsg);
        /// <summary>
        /// Set once by the constructor and dereferenced by every UI helper and by MainStop; a null
        /// form makes the first status message throw before any collection work is done.
        /// </summary>
        private MainFrom _MainForm = null;
        /// <summary>
        /// godo5_key rows with code, name, partner_key, api_key, ocode, ccode and sync_type,
        /// reloaded at the start of every pass. RepairStart_Godo walks every row, while
        /// TransStock_Godo looks only at row 0 to decide whether to push stock at all.
        /// </summary>
        private System.Data.DataTable m_DtTable_Api = null;
        /// <summary>
        /// Filled only by SetApiCodeSetting_Cafe. While it is null the Cafe24 branches of
        /// UpdateProdQty_Today and ManualProdQtyUpdate are passed over by their null checks, and
        /// RepairStart_Cafe24 reads it without any check.
        /// </summary>
        private System.Data.DataTable m_DtTable_Api_Cafe24 = null;
        /// <summary>
        /// Assigned from ModCafe24.Instance at the start of RepairMainStart; the Cafe24 login,
        /// search and detail calls all go through this field, so they depend on that assignment
        /// having run.
        /// </summary>
        private ModCafe24 m_modCafe24 = null;

        /// <summary>
        /// Only stores the form; no database reads, key loading or API work happen until
        /// RepairMainStart is called.
        /// </summary>
        public DataCollect(MainFrom MainForm)
        {
            this._MainForm = MainForm;


        }

        /// <summary>
        /// Sends one line to the form's OutPutMsg on the UI thread. Invoke waits until the UI
        /// thread has run the callback, so a busy or closed form stalls or breaks the worker at
        /// this call.
        /// </summary>
        private void MsgRun(string strMsg)
        {
            _MainForm.Invoke(new DgMsgEvtSend(_MainForm.OutPutMsg), new object[] { strMsg });
        }

        /// <summary>
        /// Same marshalling as MsgRun, routed to OutPutNotice.
        /// </summary>
        private void NoticeRun(string strMsg)
        {
            _MainForm.Invoke(new DgMsgEvtSend(_MainForm.OutPutNotice), new object[] { strMsg });
        }

        /// <summary>
        /// Same marshalling as MsgRun, routed to OutPutMsg_List; the collection and stock passes
        /// use it for their opening status line.
        /// </summary>
        private void MsgRun_Last(string strMsg)
        {
            _MainForm.Invoke(new DgMsgEvtSend(_MainForm.OutPutMsg_List), new object[] { strMsg });
        }

        /// <summary>
        /// Asks the form to dispose its notify icon. MainStop passes an empty string, since the
        /// argument only exists to match DgMsgEvtSend.
        /// </summary>
        private void MainDispose(string strMsg)
        {
            _MainForm.Invoke(new DgMsgEvtSend(_MainForm.NotifyIconDispose), new object[] { strMsg });
        }

        /// <summary>
        /// Main worker loop; its only way out is MainStop, which ends the whole process. Each pass
        /// refreshes the date range, checks the stop conditions, reloads keys, collects orders for
        /// every key and status, pushes stock, and then rests for SetRepairTime seconds in
        /// one-second steps so that a stop request is noticed within about a second.
        /// </summary>
        public void RepairMainStart()
        {
            // Rest length in seconds before the first pass reads the option; SetRepairTime
            // replaces it at the end of every pass.
            int iRepairTime = 60;

            GVar.logGlobal.WriteLineConsole("실시간 고도몰 자료수집 시작");
            // Singleton taken once for the lifetime of the loop; every Cafe24 method uses this
            // instance.
            m_modCafe24 = ModCafe24.Instance;

            while (true)
            {
                // G_Today is the upper bound of every order search and the date stamp on logs and
                // new records; recomputing it each pass lets a loop that runs past midnight move
                // on to the new day.
                Program.G_Today = System.DateTime.Now.ToString("yyyy-MM-dd");
                // Seven-day fallback for the lower search bound; SetBfDate on the next line
                // reassigns G_Today_Bf from the options table before any search uses it.
                Program.G_Today_Bf = System.DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd");
                SetBfDate();
                // Stop check before keys are loaded, so a flag set while the worker rested ends
                // the process without starting another pass.
                CompulsionClose();
                // Keys are reloaded each pass, so rows added or edited in godo5_key take effect on
                // the next pass without a restart.
                SetApiCodeSetting();

                // MainStop ends the process through Environment.Exit, so a null key table never
                // reaches the Rows.Count check below.
                if (m_DtTable_Api == null)
                {
                    MainStop();
                }

                // An empty key table also ends the process, since there would be no shop to search
                // or push to.
                if (m_DtTable_Api.Rows.Count == 0)
                {
                    MainStop();
                }

                // Status line, then a one-second pause before the order collection, stock push and
                // rest-time read that follow.
                MsgRun("고도몰 수집재개...");
                System.Threading.Thread.Sleep(1000);

                //고도몰 주문수집
                RepairStart_Godo();

                //2015-07-17 일 재고연동 추가
                TransStock_Godo();

                //시간은 매번 체크
                iRepairTime = SetRepairTime();

                // Rest phase: iRepairTime one-second sleeps, with the stop flag and connection
                // count checked every second. An option value of 120 gives roughly two minutes of
                // rest and 120 checks; zero or a negative value skips the rest and the next pass
                // starts at once.
                for (int icnt = 0; icnt < iRepairTime; icnt++)
                {
                    MsgRun("휴식중...");

                    CompulsionClose();

                    System.Threading.Thread.Sleep(1000);
                }

            }
        }

        /// <summary>
        /// Api 계정 환경셋팅
        /// </summary>
        private void SetApiCodeSetting()
        {
            // Cleared first so that if GetDataTable returns null the previous pass's keys are not
            // reused; RepairMainStart then stops the process.
            m_DtTable_Api = null;
            string sSql = string.Empty;

            // Columns used later: partner_key and api_key for every API call, ocode to pick the
            // warehouse, ccode as an optional fixed customer for all of a key's orders, and
            // sync_type choosing shop prices (0) or internal price lists for order lines.
            sSql = "SELECT a.code, a.name, a.partner_key, a.api_key, a.ocode, a.ccode, a.sync_type FROM godo5_key AS a";

            m_DtTable_Api = GVar.Db.GetDataTable(sSql, true);
        }

        /// <summary>
        /// 자동수집 대기시간
        /// </summary>
        /// <returns></returns>
        private int SetRepairTime()
        {
            // Seconds to rest between passes; 60 is returned when the option row is missing, the
            // query returns null or the value does not parse.
            int iReturn = 60; //초단위
            try
            {
                string sSql = string.Empty;
                DataTable dt = null;

                //sql문 작성
                sSql = "SELECT optvalue FROM options AS a WHERE a.optname = '현동자동수집시간'";
                // The option is read fresh at the end of every pass, so edits take effect for the
                // next rest without a restart.
                dt = GVar.Db.GetDataTable(sSql, true);

                if (dt == null)
                {
                    return iReturn;
                }

                // A missing row is inserted with '60' so the setting appears in options for later
                // editing, and the default is used this time.
                if (dt.Rows.Count == 0)
                {
                    dt = null;
                    GVar.Db.ExecuteNonQuerySilent("INSERT INTO options (optname, optvalue) VALUES('현동자동수집시간', '60')");
                    return iReturn;
                }

                // A non-integer value throws here and the catch returns 60.
                iReturn = int.Parse(dt.Rows[0]["optvalue"].ToString());

                dt = null;
            }
            catch (Exception)
            {
                // Any exception from the query or parse falls back to the 60-second default rather
                // than stopping the loop.
                return iReturn;
            }

            return iReturn;
        }

        /// <summary>
        /// Sets G_Today_Bf from a day offset held in options, default -7, giving the lower date
        /// bound of every order search. There is no try/catch here, so an exception from the query
        /// or parse leaves this method and RepairMainStart.
        /// </summary>
        private void SetBfDate()
        {
            string sSql = string.Empty;
            // The offset is added to today, so looking back needs a negative number; -3 yields a
            // window from three days ago up to today, and 0 searches today only.
            int ibfdate = -7;
            DataTable dt = null;

            //sql문 작성
            sSql = "SELECT optvalue FROM options AS a WHERE a.optname = '현동자동수집기간'";
            dt = GVar.Db.GetDataTable(sSql, true);

            // A null result skips both branches and keeps the -7 default.
            if (dt != null)
            {
                if (dt.Rows.Count == 0)
                {
                    // The missing row is created with '-7' and the default is used for this pass.
                    GVar.Db.ExecuteNonQuerySilent("INSERT INTO options (optname, optvalue) VALUES('현동자동수집기간', '-7')");
                    dt = null;
                }
                else
                {
                    ibfdate = int.Parse(dt.Rows[0]["optvalue"].ToString());
                    dt = null;
                }
            }

            // Formatted as yyyy-MM-dd, the same shape as G_Today, since the pair is handed to the
            // order searches as the start and end of the date range.
            Program.G_Today_Bf = System.DateTime.Now.AddDays(ibfdate).ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// 강제종료
        /// </summary>
        private void CompulsionClose()
        {
            // Two independent stop conditions are checked on each call: the stop flag in options,
            // and the database's connected-user count.
            string sSql = string.Empty;
            DataTable dt = null;

            // Stop flag: the value '1' ends the process on the next check, which runs before each
            // pass and once per second while resting.
            sSql = "SELECT optvalue FROM options AS a WHERE a.optname = '현동자동수집강제종료'";
            dt = GVar.Db.GetDataTable(sSql, true);

            // If the flag query returns null, the method returns and the connection check is
            // skipped for this call.
            if (dt == null) return;


            if (dt.Rows.Count == 0)
            {
                // The flag row is created as '0', and this call returns without checking the
                // connection count.
                GVar.Db.ExecuteNonQuerySilent("INSERT INTO options (optname, optvalue) VALUES('현동자동수집강제종료', '0')");
                dt = null;
                return;
            }

            // Only the exact text '1' stops the worker; any other value falls through to the
            // connection check.
            if (dt.Rows[0]["optvalue"].ToString() == "1")
            {
                dt = null;
                GVar.logGlobal.WriteLineConsole("관리자 권한으로 강제 종료됩니다.");
                MainStop();
            }

            dt = null;

            // Connected-user count reported by the Db layer; a value above three triggers the
            // cleanup below.
            int iProcessCount = GVar.Db.GetConnectUsersCount(0, false);

            // Three or fewer connections pass without action.
            if (iProcessCount > 3)
            {
                // KillSleepProcess exists only on DbMySQL, so with any other database type a high
                // count is ignored and the worker continues.
                if (GVar.Db.GetType() != typeof(DbMySQL))
                {
                    return;
                }

                ((DbMySQL)GVar.Db).KillSleepProcess(0, iProcessCount, false);
                // After the sleeping processes are killed the worker still exits through MainStop,
                // so collection does not continue in this case.
                GVar.logGlobal.WriteLineConsole("관리자 권한으로 강제 종료됩니다.");
                MainStop();
            }
        }

        /// <summary>
        /// Shutdown in a fixed order: dispose the tray icon through the form, end this thread's
        /// message loop, close the database connections, then Environment.Exit(0), which terminates
        /// every thread. Code placed after any call to this method does not run.
        /// </summary>
        private void MainStop()
        {
            MainDispose("");
            Application.ExitThread();
            Program.CloseMainDb_Total();
            Environment.Exit(0);
        }

        /// <summary>
        /// 재고조정
        /// </summary>
        private void UpdateProdQty_Allalor(bool _bMainYn = true)
        {
            // Walks a stock-update queue and pushes the current stock of each queued product and
            // office to the shop.
            System.Data.DataTable dtTable = null;
            string strSql = string.Empty;

            // Each queue row names a product (pcode) and an office (ocode); _bMainYn selects the
            // live table or the _test table that SetTodayProdQtyTestSetting rebuilds.
            strSql = "SELECT a.code, a.pcode, a.ocode";
            if (_bMainYn)
            {
                strSql += " FROM allalor_godoup_list AS a";
            }
            else
            {
                strSql += " FROM allalor_godoup_list_test AS a";
            }
            strSql += " WHERE";
            strSql += " a.godo_state = 0";
            strSql += " ORDER BY a.data_created";

            // Only rows with godo_state 0 are read, oldest first by data_created.
            dtTable = GVar.Db.GetDataTable(strSql, true);

            if (dtTable == null)
            {
                return;
            }

            if (dtTable.Rows.Count == 0)
            {
                return;
            }

            for (int i = 0; i < dtTable.Rows.Count; i++)
            {
                System.Data.DataRow rowGrid = dtTable.Rows[i];

                // Pushes stock for one product and office through StockCurrentTable; the queue row
                // is deleted next without inspecting that call, so each entry is handled once per
                // run.
                StockCurrentTable.UpdateGodoProdQty_Allalor(GVar.Db, int.Parse(rowGrid["pcode"].ToString()), int.Parse(rowGrid["ocode"].ToString()));

                strSql = string.Empty;

                if (_bMainYn)
                {
                    strSql = "DELETE FROM allalor_godoup_list WHERE code = " + rowGrid["code"].ToString();
                }
                else
                {
                    strSql = "DELETE FROM allalor_godoup_list_test WHERE code = " + rowGrid["code"].ToString();
                }

                if (strSql != "")
                {
                    GVar.Db.ExecuteNonQuerySilent(strSql);
                }
            }
        }

        /// <summary>
        /// 주문동기화 close
        /// </summary>
        private bool OrderSyncClose()
        {
            // Reads the transfer switch that GetGodo5Refresh and GetCafe24Refresh check before
            // moving collected orders into internal records.
            string sSql = string.Empty;
            DataTable dt = null;
            bool bRealRun = false;

            // True means transfer runs; a missing row or the value '0' gives false, and any other
            // value gives true.
            sSql = "SELECT optvalue FROM options AS a WHERE a.optname = '현동자동수집주문동기화여부'";
            dt = GVar.Db.GetDataTable(sSql, true);

            // A null query result returns true, so transfer still runs when the option cannot be
            // read, unlike the missing-row case, which returns false.
            if (dt == null) return true;

            if (dt.Rows.Count == 0)
            {
                // The row is created as '0', which leaves transfer off until another value is
                // stored.
                GVar.Db.ExecuteNonQuerySilent("INSERT INTO options (optname, optvalue) VALUES('현동자동수집주문동기화여부', '0')");
                bRealRun = false;
            }
            else if (dt.Rows[0]["optvalue"].ToString() == "0")
            {
                bRealRun = false;
            }
            else
            {
                bRealRun = true;
            }
            dt = null;

            return bRealRun;
        }

        /// <summary>
        /// Same pattern as OrderSyncClose for a second switch: a null result gives true, a missing
        /// row (created as '0') or the value '0' gives false, anything else true. Trans_Main uses
        /// the result to decide whether key code 2 tries the member-ID customer lookup.
        /// </summary>
        private bool GetCreditYn()
        {
            string sSql = string.Empty;
            DataTable dt = null;
            bool bRealRun = false;

            // The option name is looked up by exact text, like every options read in this class.
            sSql = "SELECT optvalue FROM options AS a WHERE a.optname = '현동외상결제처리여부'";
            dt = GVar.Db.GetDataTable(sSql, true);

            // A failed query enables the member-ID lookup for key code 2.
            if (dt == null) return true;

            if (dt.Rows.Count == 0)
            {
                GVar.Db.ExecuteNonQuerySilent("INSERT INTO options (optname, optvalue) VALUES('현동외상결제처리여부', '0')");
                bRealRun = false;
            }
            else if (dt.Rows[0]["optvalue"].ToString() == "0")
            {
                bRealRun = false;
            }
            else
            {
                bRealRun = true;
            }
            dt = null;

            return bRealRun;
        }

        #region [정기] 일일전산 재고처리

        /// <summary>
        /// Time-gated full stock push. The current time is compared as a yyyyMMddHHmm number
        /// against fixed times today: between 01:00 and 01:30 with state 0 it marks the day's check
        /// as started and pushes every mapped product, and between 04:00 and 04:30 with state 1 it
        /// resets the state to 0. Outside 01:00 to 04:30 nothing is read or changed.
        /// </summary>
        private void UpdateProdQty_Today()
        {
            int iState = 0;

            string sSql = string.Empty;
            string strToDay_Full = string.Empty;
            string strToDay_Prod_Start = string.Empty;
            string strToDay_Prod_End = string.Empty;
            string strToDay_Prod_TestEnd = string.Empty;
            string strToDay_Prod_Cancel = string.Empty;


            // Times are built as twelve-digit strings and compared as doubles; a call at 01:15
            // gives a value ending in 0115, which lies between the 0100 and 0130 bounds for the
            // same day.
            strToDay_Full = System.DateTime.Now.ToString("yyyyMMddHHmm");
            strToDay_Prod_Start = System.DateTime.Now.ToString("yyyyMMdd") + "0100";
            strToDay_Prod_End = System.DateTime.Now.ToString("yyyyMMdd") + "0130";

            //고도몰 전체 수집 자료 
            strToDay_Prod_TestEnd = System.DateTime.Now.ToString("yyyyMMdd") + "0430";

            //취소시
            strToDay_Prod_Cancel = System.DateTime.Now.ToString("yyyyMMdd") + "0400";

            // The outer window spans 01:00 to 04:30, so the state option is read only in that
            // period.
            if ((double.Parse(strToDay_Full) >= double.Parse(strToDay_Prod_Start)) && (double.Parse(strToDay_Full) <= double.Parse(strToDay_Prod_TestEnd)))
            {
                //취소시
                iState = GetTodayProdQtyState();

                // State 0 means the push has not run today; writing '1' before the push keeps
                // later calls inside the same half-hour from repeating it.
                if ((double.Parse(strToDay_Full) >= double.Parse(strToDay_Prod_Start)) && (double.Parse(strToDay_Full) <= double.Parse(strToDay_Prod_End)) && iState == 0)
                {
                    //재고 넘김 전
                    sSql = "UPDATE options AS a SET a.optvalue = '1' WHERE a.optname = '현동일일재고점검'";
                    GVar.Db.ExecuteNonQuerySilent(sSql);

                    //고도몰전체재고일괄수정
                    SetTodayProdQtyTestSetting();

                    //고도몰전체일괄작업1실행
                    UpdateProdQty_Allalor(false);

                    // The Cafe24 push also needs the add-on flag and a loaded, non-empty Cafe24
                    // key table.
                    if (Program.G_AddonCafe24)
                    {
                        if (m_DtTable_Api_Cafe24 != null)
                        {
                            if (m_DtTable_Api_Cafe24.Rows.Count > 0)
                            {
                                //카페일괄수정실행
                                SetTodayProdQtyTestSetting_Cafe24();

                                //카페24일괄작업1실행
                                UpdateProdQty_Allalor_Cafe24(false);
                            }
                        }
                    }
                }

                // Between 04:00 and 04:30 a state of 1 goes back to 0, re-arming the 01:00 window
                // for the next night; between 01:30 and 04:00 the state is left as it is.
                if ((double.Parse(strToDay_Full) >= double.Parse(strToDay_Prod_Cancel)) && (double.Parse(strToDay_Full) <= double.Parse(strToDay_Prod_TestEnd)) && iState == 1)
                {
                    //점검실행
                    sSql = "UPDATE options AS a SET a.optvalue = '0' WHERE a.optname = '현동일일재고점검'";
                    GVar.Db.ExecuteNonQuerySilent(sSql);
                }
            }
        }

        /// <summary>
        /// Reads the daily-check state as an int; a missing row (created as '0'), a null result or
        /// a parse error all give 0.
        /// </summary>
        private int GetTodayProdQtyState()
        {
            int iReturn = 0;
            try
            {
                string sSql = string.Empty;
                DataTable dt = null;

                //sql문 작성
                sSql = "SELECT optvalue FROM options AS a WHERE a.optname = '현동일일재고점검'";
                dt = GVar.Db.GetDataTable(sSql, true);

                if (dt == null)
                {
                    return iReturn;
                }

                if (dt.Rows.Count == 0)
                {
                    dt = null;
                    GVar.Db.ExecuteNonQuerySilent("INSERT INTO options (optname, optvalue) VALUES('현동일일재고점검', '0')");
                    return iReturn;
                }

                iReturn = int.Parse(dt.Rows[0]["optvalue"].ToString());

                dt = null;
            }
            catch (Exception)
            {
                return iReturn;
            }

            return iReturn;
        }

        /// <summary>
        /// Rebuilds the _test queue with one row per distinct pair of product and office from
        /// godo5_prod joined to its key, so that UpdateProdQty_Allalor(false) then pushes every
        /// mapped product.
        /// </summary>
        private void SetTodayProdQtyTestSetting()
        {
            string sSql = string.Empty;
            string strSql_Insert = string.Empty;
            DataTable dt = null;

            //작업관리DB 초기화
            sSql = "DELETE FROM allalor_godoup_list_test";
            // The queue is emptied first so that entries left from an earlier run are not pushed
            // twice.
            GVar.Db.ExecuteNonQuerySilent(sSql);

            // The SELECT builds each VALUES tuple as text; pcode 15 with ocode 2 gives "
            // (15,2,NOW())". NOW() is emitted as bare text, so the server evaluates it when the
            // INSERT runs.
            sSql = "SELECT CONCAT(' (',a.pcode,',',b.ocode,',','NOW()',')') AS insert_word FROM godo5_prod AS a";
            sSql += " INNER JOIN godo5_key AS b ON a.g5_kcode = b.code";
            sSql += " GROUP BY a.pcode, b.ocode";
            dt = GVar.Db.GetDataTable(sSql, true);

            if (dt == null)
            {
                return;
            }

            if (dt.Rows.Count == 0)
            {
                return;
            }

            // Tuples are joined with " , " into one multi-row INSERT; three pairs give "(a) , (b)
            // , (c)", and the statement grows with the number of mapped products.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (i == 0)
                {
                    strSql_Insert = dt.Rows[i]["insert_word"].ToString();
                }
                else
                {
                    strSql_Insert = strSql_Insert + " , " + dt.Rows[i]["insert_word"].ToString();
                }
            }

            // Skipped when the joined text is empty.
            if (strSql_Insert != "")
            {
                sSql = "INSERT INTO  `allalor_godoup_list_test` (`pcode`, `ocode`, `data_created`) VALUES ";
                sSql += strSql_Insert;
                GVar.Db.ExecuteNonQuerySilent(sSql);
            }
        }
        #endregion


        /// <summary>
        /// Runs the same full push as the 01:00 window of UpdateProdQty_Today, without the time or
        /// state checks.
        /// </summary>
        private void ManualProdQtyUpdate()
        {
            //고도몰전체재고일괄수정
            SetTodayProdQtyTestSetting();

            //고도몰전체일괄작업1실행
            UpdateProdQty_Allalor(false);

            // The Cafe24 part runs only with the add-on flag on and Cafe24 keys loaded.
            if (Program.G_AddonCafe24)
            {
                if (m_DtTable_Api_Cafe24 != null)
                {
                    if (m_DtTable_Api_Cafe24.Rows.Count > 0)
                    {
                        //카페일괄수정실행
                        SetTodayProdQtyTestSetting_Cafe24();

                        //카페24일괄작업1실행
                        UpdateProdQty_Allalor_Cafe24(false);
                    }
                }
            }
        }

        /// <summary>
        /// 고도몰 재고일괄수정 여부
        /// </summary>
        /// <returns></returns>
        private bool GetManualStartYn()
        {
            // False unless the option parses to a non-zero integer; a missing row (created as
            // '0'), a null result and a parse error all give false.
            bool bReturn = false;
            try
            {
                string sSql = string.Empty;
                DataTable dt = null;

                //sql문 작성
                sSql = "SELECT optvalue FROM options AS a WHERE a.optname = '현동고도몰재고일괄수정'";
                dt = GVar.Db.GetDataTable(sSql, true);

                if (dt == null)
                {
                    return bReturn;
                }

                if (dt.Rows.Count == 0)
                {
                    dt = null;
                    GVar.Db.ExecuteNonQuerySilent("INSERT INTO options (optname, optvalue) VALUES('현동고도몰재고일괄수정', '0')");
                    return bReturn;
                }

                // Any non-zero value, including negative numbers, counts as on.
                if (int.Parse(dt.Rows[0]["optvalue"].ToString()) == 0)
                {
                    bReturn = false;
                }
                else
                {
                    bReturn = true;
                }

                dt = null;
            }
            catch (Exception)
            {
                return bReturn;
            }

            return bReturn;
        }

        /// <summary>
        /// 재고연동
        /// </summary>
        private void TransStock_Godo()
        {
            // Pushes queued stock levels to the shop. Rows in melsavia_collect_stock move from
            // trans_state 0 (waiting) to 1 (claimed), then are deleted when the push succeeds or
            // set back to 0 when it fails, so failed rows are picked up again in a later pass.
            if (m_DtTable_Api == null)
            {
                return;
            }

            if (m_DtTable_Api.Rows.Count <= 0)
            {
                return;
            }

            // Row 0 acts only as a gate: if its partner or API key is blank the whole push is
            // skipped, while each item below is sent with the keys of its own key row.
            string sPartner_Key = m_DtTable_Api.Rows[0]["partner_key"].ToString();
            string sApi_Key = m_DtTable_Api.Rows[0]["api_key"].ToString();
            string sKey = m_DtTable_Api.Rows[0]["code"].ToString();

            // Blank keys on the first key row end the method before any queue row is claimed.
            if (sPartner_Key == "" || sApi_Key == "") return;

            MsgRun_Last("고도몰 재고연동 처리중");

            string sSql = string.Empty;

            // Batch size is 100 unless the option converts to a positive integer; zero, negative
            // or missing values keep 100.
            int iLimitTransCount = 100;
            sSql = "SELECT optvalue FROM options AS a WHERE a.optname = '현동재고연동처리건수'";
            DataRow trow = GVar.Db.GetDataRow(sSql);

            // GetDataRow returning null, for example when the option row does not exist, keeps the
            // default.
            if (trow != null && GMod.ConvertToInt(trow["optvalue"]) > 0)
            {
                iLimitTransCount = GMod.ConvertToInt(trow["optvalue"]);
            }

            // Claims the oldest waiting rows by setting them to 1; with MySQL's UPDATE ... ORDER
            // BY ... LIMIT the batch is the first N by data_created.
            sSql = " UPDATE melsavia_collect_stock";
            sSql += " SET trans_state = 1";
            sSql += " WHERE trans_state = 0";
            sSql += " ORDER BY data_created ASC";
            sSql += " LIMIT " + iLimitTransCount.ToString();

            // The detail query runs only when at least one row was claimed.
            if (GVar.Db.ExecuteNonQuerySilent(sSql) > 0)
            {
                //재고가 없는 상품도 0 으로 보내고, 각 건은 그 건의 고도몰 키(사업장)로 보냄
                sSql = " SELECT a.code, a.g5_kcode, a.pcode, IFNULL(SUM(b.qty), 0) AS qty, k.partner_key, k.api_key";
                // The stock query reads every row in state 1, so any row left claimed from an
                // earlier pass is sent together with this batch.
                sSql += " FROM melsavia_collect_stock AS a";
                sSql += " LEFT JOIN godo5_key AS k ON a.g5_kcode = k.code";
                // Stock is summed per queue row over stock_current rows for the key's office; the
                // LEFT JOINs with IFNULL make a product with no stock rows send 0, so rows of 3
                // and 2 give 5 and no rows give 0.
                sSql += " LEFT JOIN stock_current AS b ON a.pcode=b.pcode AND b.ocode = k.ocode";
                sSql += " WHERE a.trans_state = 1";
                // Grouping by the queue row's code gives one result row per claimed queue entry.
                sSql += " GROUP BY a.code, a.g5_kcode, a.pcode, k.partner_key, k.api_key";

                DataTable dt = GVar.Db.GetDataTable(sSql, true);

                // If the query fails, every claimed row returns to waiting so nothing stays stuck
                // in state 1.
                if (dt == null)
                {
                    //처리중으로 바꾼 건은 대기상태로 되돌림
                    GVar.Db.ExecuteNonQuerySilent("UPDATE melsavia_collect_stock SET trans_state = 0 WHERE trans_state = 1");
                    return;
                }

                // An empty result is handled the same way, releasing the claimed rows.
                if (dt.Rows.Count <= 0)
                {
                    GVar.Db.ExecuteNonQuerySilent("UPDATE melsavia_collect_stock SET trans_state = 0 WHERE trans_state = 1");
                    return;
                }
                string sPcode = "";
                double dStock = 0;

                foreach (DataRow nRow in dt.Rows)
                {
                    // Key, partner key and API key are taken from this row's own key, replacing
                    // the values read from row 0 earlier.
                    int iNidx = GMod.ConvertToInt(nRow["code"]);
                    sKey = nRow["g5_kcode"].ToString();
                    sPartner_Key = nRow["partner_key"].ToString();
                    sApi_Key = nRow["api_key"].ToString();
                    sPcode = nRow["pcode"].ToString();
                    dStock = GMod.ConvertToDouble(nRow["qty"]);
                    string sLogM = "";

                    // On success the queue row is deleted; sLogM receives the API message that the
                    // failure log stores.
                    if (ModGodo5.GodoProdUpdate(GVar.Db, sKey, sPartner_Key, sApi_Key, sPcode, dStock, out sLogM))
                    {
                        sSql = "DELETE FROM melsavia_collect_stock WHERE code=" + iNidx;
                        GVar.Db.ExecuteNonQuerySilent(sSql);
                    }
                    else
                    {
                        bool bStateResetYn = false;

                        //실패건은 대기상태로 되돌림
                        sSql = "UPDATE melsavia_collect_stock SET trans_state = 0 WHERE code=" + iNidx;
                        if (GVar.Db.ExecuteNonQuerySilent(sSql) > 0)
                        {
                            bStateResetYn = true;
                        }

                        //이력 저장
                        sSql = "";
                        // Failure history in melsavia_stock_log stamped with G_Today; sKey and
                        // sPcode go into the statement unquoted, so they must be numeric.
                        sSql = "INSERT INTO melsavia_stock_log (g5_kcode, dealdate, pcode, inputtype, remarks, prog_type)";
                        sSql += " VALUES (";
                        sSql += " " + sKey;
                        sSql += ", '" + Program.G_Today + "'";
                        sSql += ", " + sPcode;
                        sSql += ", 2";
                        sSql += ", '" + GMod.CnvSQLData(sLogM + (bStateResetYn ? "[대기상태로 변경]" : "[상태변경실패]")) + "'";
                        sSql += ", 2";
                        sSql += " )";

                        GVar.Db.ExecuteNonQuerySilent(sSql);
                    }
                }

            }

            // Reached after a batch is processed or when nothing was claimed; the earlier returns
            // skip this console line.
            GVar.logGlobal.WriteLineConsole("고도몰 주문 수집시작");
        }

        #region "고도몰 주문연동"

        /// <summary>
        /// Same steps as GetGodo5Refresh: find the office's warehouse, search one status for the
        /// key's date window, mark rows already linked, record the count, and transfer unlinked
        /// orders as sales when the switch allows.
        /// </summary>
        private void GetGodo5StockSync(System.Data.DataRow _nRow, string _sOrderStatus)
        {
            bool bSevenAfterYn = false;
            string sPgmID = string.Empty;
            string sSql = string.Empty;
            string sGodoCode = _nRow["code"].ToString();
            string sCompanyName = _nRow["name"].ToString();
            string sPartner_Key = _nRow["partner_key"].ToString();
            string sApi_Key = _nRow["api_key"].ToString();
            int iOcode = int.Parse(_nRow["ocode"].ToString());
            int iSyncType = int.Parse(_nRow["sync_type"].ToString());

            int iStoreCd = 0;

            //G_GetType = order, claim
            string sGetType = "order";

            //G_Date_Start = 수집시작일자 Ymd
            string sDate_Start = Program.G_Today_Bf;
            //G_Date_End = 수집종료일자 Ymd
            string sDate_End = Program.G_Today;

            //G_OrderCode = 주문번호(+2년월일 8자리). 다건은 || 구분으로 전송 ex) G_OrderCode=2016110103231||2016110289452222
            string sOrderCode = string.Empty;
            //G_OrderStatus = 주문상태코드. 다건은 |로 구분. g2|g3|g4…
            string sOrderStatus = _sOrderStatus;
            //G_GoodsNo = 상품코드. 다건은 , 구분
            string sGoodsNo = string.Empty;
            //G_PaymentDt = 결제일[pay IN (11,13) 상태의 주문 건 검색] Ymd
            string sPaymentDt = string.Empty;
            //G_GoodsMuleYn = 실물상품만 보기 없이 전송 안함 (실물상품만 recv 필요케이스) y
            string sGoodsMuleYn = string.Empty;

            System.Data.DataTable dtReturn = null;

            sSql = "SELECT IFNULL(MIN(scode), -1) AS scode FROM office_x_storehouse AS a WHERE a.ocode = " + iOcode.ToString();
            iStoreCd = int.Parse(GVar.Db.ExecuteScalar(sSql, true));
            if (iStoreCd == -1)
            {
                return;
            }

            //오전 7시 이후 수집건은 익일자로 처리
            if (int.Parse(GVar.Db.ExecuteScalar("SELECT HOUR(NOW())>= 7 AS is_7am_after", true)) == 1)
            {
                bSevenAfterYn = true;
            }

            dtReturn = ModGodo5.GodoOrderSearchTotal(sPartner_Key, sApi_Key, sGetType, sDate_Start, sDate_End, sOrderCode, sOrderStatus, sGoodsNo,
                                                sPaymentDt, sGoodsMuleYn, true);

            if (dtReturn != null && dtReturn.Rows.Count > 0)
            {
                for (int i = 0; i < dtReturn.Rows.Count; i++)
                {
                    System.Data.DataRow nRow = dtReturn.Rows[i];
                    CheckSyncMain(nRow, sGodoCode);
                }

                dtReturn.AcceptChanges();

                string sMsg = "사이트명 [ " + sCompanyName + "] : " + dtReturn.Rows.Count.ToString() + "건[금일누적]의 주문자료 수집처리";

                MsgRun(sMsg);

                //로그 남기기
                SaveCollect(_nRow, dtReturn.Rows.Count, 0);

                if (OrderSyncClose())
                {
                    MsgRun("고도몰 매출동기화 실시..");
                    SaleTrans(dtReturn, _nRow, iStoreCd, _sOrderStatus, bSevenAfterYn);
                }


            }

        }

        /// <summary>
        /// 수집 총괄
        /// </summary>
        private void RepairStart_Godo()
        {
            // Searches every key once per status code, handing each key row and status to
            // GetGodo5Refresh.
            MsgRun_Last("고도몰 주문 수집중");
            //iTemp는 돌아가는 Index
            int iTemp = 0;
            int iTemp_2 = 0;

            // Each key is searched once per code, so a pass makes keys times nine searches; two
            // keys give eighteen calls to GetGodo5Refresh. GetGodo5TableValid accepts the same
            // nine codes for detail lines.
            string[] arrOrderStatuses = { "g1", "p1", "g2", "g3", "g4", "d1", "d2", "s1", "p2" };

            iTemp = 0;
            // No null check here; RepairMainStart has already ended the process when the key table
            // was null or empty.
            while (iTemp < m_DtTable_Api.Rows.Count)
            {
                System.Data.DataRow nRow = m_DtTable_Api.Rows[iTemp];

                iTemp_2 = 0;
                while (iTemp_2 < arrOrderStatuses.Length)
                {
                    //고도몰 주문수집
                    GetGodo5Refresh(nRow, arrOrderStatuses[iTemp_2]);

                    iTemp_2++;
                }

                iTemp++;
            }

            GVar.logGlobal.WriteLineConsole("고도몰 주문 수집시작");
        }

        /// <summary>
        /// Collects one status for one key: finds the office's first warehouse, asks ModGodo5 for
        /// orders from G_Today_Bf to G_Today, marks each order with any existing sale or order
        /// link, records the count for this hour, and when OrderSyncClose allows, transfers the
        /// unlinked orders as sales.
        /// </summary>
        private void GetGodo5Refresh(System.Data.DataRow _nRow, string _sOrderStatus)
        {
            bool bSevenAfterYn = false;
            string sPgmID = string.Empty;
            string sSql = string.Empty;
            string sGodoCode = _nRow["code"].ToString();
            string sCompanyName = _nRow["name"].ToString();
            string sPartner_Key = _nRow["partner_key"].ToString();
            string sApi_Key = _nRow["api_key"].ToString();
            // ocode and sync_type are parsed with int.Parse, so a blank value in the key row
            // throws.
            int iOcode = int.Parse(_nRow["ocode"].ToString());
            int iSyncType = int.Parse(_nRow["sync_type"].ToString());

            int iStoreCd = 0;

            //G_GetType = order, claim
            string sGetType = "order";

            //G_Date_Start = 수집시작일자 Ymd
            string sDate_Start = Program.G_Today_Bf;
            //G_Date_End = 수집종료일자 Ymd
            string sDate_End = Program.G_Today;

            //G_OrderCode = 주문번호(+2년월일 8자리). 다건은 || 구분으로 전송 ex) G_OrderCode=2016110103231||2016110289452222
            string sOrderCode = string.Empty;
            //G_OrderStatus = 주문상태코드. 다건은 |로 구분. g2|g3|g4…
            string sOrderStatus = _sOrderStatus;
            //G_GoodsNo = 상품코드. 다건은 , 구분
            string sGoodsNo = string.Empty;
            //G_PaymentDt = 결제일[pay IN (11,13) 상태의 주문 건 검색] Ymd
            string sPaymentDt = string.Empty;
            //G_GoodsMuleYn = 실물상품만 보기 없이 전송 안함 (실물상품만 recv 필요케이스) y
            string sGoodsMuleYn = string.Empty;

            System.Data.DataTable dtReturn = null;

            // Lowest scode among the office's warehouses; IFNULL turns no rows into -1, and the
            // key is skipped for this status.
            sSql = "SELECT IFNULL(MIN(scode), -1) AS scode FROM office_x_storehouse AS a WHERE a.ocode = " + iOcode.ToString();
            iStoreCd = int.Parse(GVar.Db.ExecuteScalar(sSql, true));
            if (iStoreCd == -1)
            {
                return;
            }

            //오전 7시 이후 수집건은 익일자로 처리
            if (int.Parse(GVar.Db.ExecuteScalar("SELECT HOUR(NOW())>= 7 AS is_7am_after", true)) == 1)
            {
                bSevenAfterYn = true;
            }

            // Only the status and the date range filter the search; order code, goods number,
            // payment date and the goods flag are passed empty.
            dtReturn = ModGodo5.GodoOrderSearchTotal(sPartner_Key, sApi_Key, sGetType, sDate_Start, sDate_End, sOrderCode, sOrderStatus, sGoodsNo,
                                                sPaymentDt, sGoodsMuleYn, true);

            if (dtReturn != null && dtReturn.Rows.Count > 0)
            {
                // CheckSyncMain writes sale_midx and sale_trans, ord_midx and order_trans into
                // each row, which TransValid and SaleTrans use to skip orders already linked.
                for (int i = 0; i < dtReturn.Rows.Count; i++)
                {
                    System.Data.DataRow nRow = dtReturn.Rows[i];
                    CheckSyncMain(nRow, sGodoCode);
                }

                // AcceptChanges clears the row states left by the column writes above.
                dtReturn.AcceptChanges();

                // The count is every order returned for this status over the whole date window,
                // not only new ones.
                string sMsg = "사이트명 [ " + sCompanyName + "] : " + dtReturn.Rows.Count.ToString() + "건[금일누적]의 주문자료 수집처리";

                MsgRun(sMsg);

                //로그 남기기
                SaveCollect(_nRow, dtReturn.Rows.Count, 0);

                // The type 0 log just written sets c_cnt for this hour; transfer runs only when
                // the switch allows, and receives the warehouse and the seven-o'clock flag.
                if (OrderSyncClose())
                {
                    MsgRun("고도몰 매출동기화 실시..");
                    SaleTrans(dtReturn, _nRow, iStoreCd, _sOrderStatus, bSevenAfterYn);
                }


            }

        }

        /// <summary>
        /// Runs both link lookups so every order row carries its sale and order link state before
        /// any transfer decision.
        /// </summary>
        private void CheckSyncMain(System.Data.DataRow _nRow, string _sGodoCode)
        {
            CheckSyncSale(_nRow, _sGodoCode);
            CheckSyncOrd(_nRow, _sGodoCode);
        }

        /// <summary>
        /// Looks up godo5_sale_m by shop order number and key; a match stores the internal midx in
        /// sale_midx, otherwise sale_trans is marked unprocessed.
        /// </summary>
        private void CheckSyncSale(System.Data.DataRow _nRow, string _sGodoCode)
        {
            string sSql = string.Empty;
            DataTable dtTable = null;

            sSql = "SELECT a.midx";
            sSql += " FROM godo5_sale_m AS a";
            sSql += " WHERE";
            // The order number passes through CnvSQLData inside quotes; the key code goes in
            // unquoted and must be numeric.
            sSql += " a.orderNo = '" + GMod.CnvSQLData(_nRow["orderNo"]?.ToString()) + "'";
            sSql += " AND a.g5_kcode = " + _sGodoCode;

            dtTable = GVar.Db.GetDataTable(sSql, true);

            // If the query fails, the row keeps whatever the search returned in these columns.
            if (dtTable == null)
            {
                return;
            }

            if (dtTable.Rows.Count > 0)
            {
                _nRow["sale_midx"] = dtTable.Rows[0]["midx"].ToString();
                _nRow["sale_trans"] = "처리";
            }
            else
            {
                _nRow["sale_trans"] = "미처리";
            }
        }

        /// <summary>
        /// Same lookup against godo5_ord_m, filling ord_midx and order_trans.
        /// </summary>
        private void CheckSyncOrd(System.Data.DataRow _nRow, string _sGodoCode)
        {
            string sSql = string.Empty;
            DataTable dtTable = null;

            sSql = "SELECT a.midx";
            sSql += " FROM godo5_ord_m AS a";
            sSql += " WHERE";
            sSql += " a.orderNo = '" + GMod.CnvSQLData(_nRow["orderNo"]?.ToString()) + "'";
            sSql += " AND a.g5_kcode = " + _sGodoCode;

            dtTable = GVar.Db.GetDataTable(sSql, true);

            if (dtTable == null)
            {
                return;
            }

            if (dtTable.Rows.Count > 0)
            {
                _nRow["ord_midx"] = dtTable.Rows[0]["midx"].ToString();
                _nRow["order_trans"] = "처리";
            }
            else
            {
                _nRow["order_trans"] = "미처리";
            }
        }


        /// <summary>
        /// Order-record counterpart of SaleTrans: validates the batch, then calls Trans_Main for
        /// each order with neither link and adds the successes to the day's o_cnt.
        /// </summary>
        private void OrdTrans(System.Data.DataTable _dtTable, System.Data.DataRow _nRow, int _iScode, string _sOrderStatus)
        {
            int icnt;
            double iDataCnt = 0;
            int iDateType = 1;


            // The credit switch is read once per batch and handed to every Trans_Main call.
            bool bCreditYn = GetCreditYn();

            if (!TransValid(_dtTable, _nRow, _sOrderStatus))
            {
                return;
            }

            for (icnt = 0; icnt < _dtTable.Rows.Count; icnt++)
            {
                System.Data.DataRow nSLRow = _dtTable.Rows[icnt];

                // Both links must be empty; an order that already produced either a sale or an
                // order record is skipped.
                if (nSLRow["sale_midx"].ToString() == "" && nSLRow["ord_midx"].ToString() == "")
                {
                    if (Trans_Main(nSLRow, _nRow, _iScode, iDateType, _sOrderStatus, bCreditYn))
                    {
                        iDataCnt = iDataCnt + 1;
                    }
                }
            }

            // Type 1 logging adds the success count to o_cnt for this key and day.
            if (iDataCnt > 0)
            {
                SaveCollect(_nRow, iDataCnt, 1);
                MsgRun(iDataCnt.ToString() + "건 매출넘김 성공");
            }
        }

        /// <summary>
        /// Transfers every order in the batch that has neither link, creating one sale per order
        /// through Trans_Main_Sale; iDataCnt counts only the orders that succeed.
        /// </summary>
        private void SaleTrans(System.Data.DataTable _dtTable, System.Data.DataRow _nRow, int _iScode, string _sOrderStatus, bool _bSevenAfterYn = false)
        {
            int icnt;
            double iDataCnt = 0;
            int iDateType = 1;


            // TransValid returns false when no unlinked order has a usable customer, and the loop
            // is skipped entirely.
            if (!TransValid(_dtTable, _nRow, _sOrderStatus))
            {
                return;
            }

            for (icnt = 0; icnt < _dtTable.Rows.Count; icnt++)
            {
                System.Data.DataRow nSLRow = _dtTable.Rows[icnt];

                // Same link test as TransValid, so only orders it counted are tried here.
                if (nSLRow["sale_midx"].ToString() == "" && nSLRow["ord_midx"].ToString() == "")
                {
                    if (Trans_Main_Sale(nSLRow, _nRow, _iScode, iDateType, _sOrderStatus, _bSevenAfterYn))
                    {
                        iDataCnt = iDataCnt + 1;
                    }
                }
            }

            // Successes are added to o_cnt through SaveCollect type 1 and reported on the form.
            if (iDataCnt > 0)
            {
                SaveCollect(_nRow, iDataCnt, 1);
                MsgRun(iDataCnt.ToString() + "건 주문넘김 성공");
            }
        }


        /// <summary>
        /// Gate for a batch: true when at least one unlinked order either falls under the key's
        /// fixed customer (ccode set) or maps to exactly one customer in godo5_cust. Unmapped
        /// orders are logged with type 1 but do not block the others.
        /// </summary>
        private bool TransValid(System.Data.DataTable _dtTable, System.Data.DataRow _nRow, string _sOrderStatus)
        {
            int icnt = 0;
            int iYesCnt = 0;
            string sCcode = string.Empty;


            if (_dtTable == null)
            {
                return false;
            }

            if (_dtTable.Rows.Count == 0)
            {
                return false;
            }

            iYesCnt = 0;
            // A non-blank ccode on the key sends every order to that one customer, so no per-order
            // lookup is done.
            sCcode = _nRow["ccode"].ToString();

            for (icnt = 0; icnt < _dtTable.Rows.Count; icnt++)
            {
                System.Data.DataRow nSLRow = _dtTable.Rows[icnt];

                if (nSLRow["sale_midx"].ToString() == "" && nSLRow["ord_midx"].ToString() == "")
                {
                    // Without a fixed customer each unlinked order needs its own godo5_cust
                    // mapping.
                    if (sCcode == "")
                    {
                        if (GetGodo5_Cust_Valid(nSLRow, _nRow) == -1)
                        {
                            SaveLog(nSLRow, _nRow, 1);
                        }
                        else
                        {
                            iYesCnt = iYesCnt + 1;
                        }
                    }
                    else
                    {
                        iYesCnt = iYesCnt + 1;
                    }
                }
            }

            // If no order qualifies the whole batch is skipped.
            if (iYesCnt == 0)
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Returns the ccode when exactly one godo5_cust row matches order name, member number,
        /// member ID and key; zero or several matches, or a failed query, give -1.
        /// </summary>
        private int GetGodo5_Cust_Valid(System.Data.DataRow _nSLRow, System.Data.DataRow _nRow)
        {
            string sSql = string.Empty;
            int iReturn = -1;
            System.Data.DataTable dtTable = null;


            sSql = "SELECT a.ccode FROM godo5_cust AS a WHERE";
            sSql += " a.ordername = '" + GMod.CnvSQLData(_nSLRow["orderName"].ToString()) + "'";
            sSql += " AND a.memno = '" + GMod.CnvSQLData(_nSLRow["memNo"].ToString()) + "'";
            sSql += " AND a.memid = '" + GMod.CnvSQLData(_nSLRow["memId"].ToString()) + "'";
            sSql += " AND a.g5_kcode = " + _nRow["code"].ToString();

            dtTable = GVar.Db.GetDataTable(sSql, true);

            if (dtTable == null)
            {
                return iReturn;
            }

            // Duplicate mappings count as unmapped, since only a single row is accepted.
            if (dtTable.Rows.Count == 1)
            {
                iReturn = int.Parse(dtTable.Rows[0]["ccode"].ToString());
            }

            return iReturn;
        }

        /// <summary>
        /// Chooses the customer for an order, then builds the order record. For key code 2 with the
        /// credit switch on, a customer whose user_define1 equals the member ID is tried first
        /// (synctype 1); otherwise, or if that finds nothing, the key's fixed ccode or the
        /// godo5_cust mapping is used (synctype 0).
        /// </summary>
        private bool Trans_Main(System.Data.DataRow _nSLRow, System.Data.DataRow _nRow, int _scode, int _iDateType, string _sOrderStatus, bool _bCreditYn)
        {
            System.Data.DataRow nRow_Cust = null;
            string sCcode_Link = string.Empty;


            sCcode_Link = _nRow["ccode"].ToString();

            bool bMootoYn = false;

            // Only the key row whose code is 2 takes the member-ID path, and only while the credit
            // switch is on.
            if (int.Parse(_nRow["code"].ToString()) == 2)
            {
                if (_bCreditYn)
                {
                    bMootoYn = true;
                }
            }

            // The member-ID lookup result decides whether the usual lookup below still runs.
            if (bMootoYn)
            {
                nRow_Cust = GetGodo5_Cust_Allalor(_nSLRow, false);

                if (nRow_Cust == null)
                {
                    bMootoYn = false;
                }
                else
                {
                    bMootoYn = true;
                }
            }

            // Fallback used when the member-ID path was not taken or found no single match.
            if (!bMootoYn)
            {
                if (sCcode_Link == "")
                {
                    nRow_Cust = GetGodo5_Cust(_nSLRow, _nRow, false);
                }
                else
                {
                    nRow_Cust = GetGodo5_LinkCust(sCcode_Link);
                }
            }

            // No customer means the order is skipped; nothing has been written at this point.
            if (nRow_Cust == null)
            {
                return false;
            }

            // TransOrdMain writes the order and its lines; its false result is passed straight
            // back.
            if (!TransOrdMain(_nSLRow, _nRow, _scode, _iDateType, nRow_Cust, _sOrderStatus))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds a free add-on product for an order from mootoday: rows for this key and shop date
        /// whose cost threshold is non-zero and at most the order amount, highest threshold first.
        /// A daytype 1 row is taken only while its qty is above zero; a daytype 0 row is taken
        /// without a qty check. Returns false for a bad date, no rows or no eligible row.
        /// </summary>
        private bool AllalorBombAddProdYn(string _sKey, string _sDate, double _dCost, out string _sAddProdName, out string _sShopDate_Return, out int _iDayType, out bool _bAddProdYn_Plus)
        {
            string sSql = string.Empty;
            string sShopDate_Convert = string.Empty;
            DataTable dtTable = null;

            _bAddProdYn_Plus = false;

            _sAddProdName = "";
            _sShopDate_Return = "";
            // Every out value is set before any return, so callers always see defined values;
            // _iDayType starts at 1.
            _iDayType = 1;

            DateTime dateTime;

            // string shopdate를 DateTime 형식으로 파싱
            if (DateTime.TryParseExact(_sDate, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out dateTime))
            {
                // 새로운 형식으로 변환하여 newShopDate 업데이트
                sShopDate_Convert = dateTime.ToString("yyyy-MM-dd");
                // The yyyyMMdd shop date becomes yyyy-MM-dd for the dealdate match, and is
                // returned so AllalorBombUpdate can match the same row.
                _sShopDate_Return = sShopDate_Convert;
            }
            else
            {
                return false;
            }

            // The key code is concatenated unquoted into the WHERE clause.
            sSql = "SELECT a.g5_kcode, a.dealdate, a.pcode, a.qty, a.cost, a.daytype, a.plusprod FROM mootoday AS a";
            sSql += " WHERE";
            sSql += " a.g5_kcode = " + _sKey;
            sSql += " AND a.dealdate = '" + sShopDate_Convert + "'";
            // daytype below 2 keeps types 0 and 1.
            sSql += " AND a.daytype < 2";
            sSql += " AND a.cost <= " + _dCost.ToString();
            sSql += " AND a.cost != 0";
            // Highest threshold first: an order of 30000 with rows costing 50000, 25000 and 10000
            // reads 25000 first, then 10000.
            sSql += " ORDER BY a.dealdate, a.cost DESC";

            dtTable = GVar.Db.GetDataTable(sSql, true);

            if (dtTable == null)
            {
                return false;
            }

            if (dtTable.Rows.Count == 0)
            {
                return false;
            }

            // _iDayType and _bAddProdYn_Plus are overwritten on every row examined, so they hold
            // the chosen row's values when the loop breaks, or the last row's values when nothing
            // qualifies.
            foreach (DataRow row in dtTable.Rows)
            {
                _iDayType = int.Parse(row["daytype"].ToString());

                if (int.Parse(row["plusprod"].ToString()) == 0)
                {
                    _bAddProdYn_Plus = false;
                }
                else
                {
                    _bAddProdYn_Plus = true;
                }

                // A first row of daytype 1 with qty 0 is passed over, and a following row of
                // daytype 0 is chosen regardless of its qty.
                if (row["daytype"].ToString() == "1")
                {
                    if (int.Parse(row["qty"].ToString()) > 0)
                    {
                        _sAddProdName = row["pcode"].ToString();
                        break;
                    }
                }
                else
                {
                    _sAddProdName = row["pcode"].ToString();
                    break;
                }
            }

            // An empty name means no row qualified.
            if (_sAddProdName == "")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lowers qty by one on the matched mootoday row, using up one unit of a limited add-on;
        /// the caller runs it only for daytype 1 after the add-on line was written. Key and product
        /// code go into the statement unquoted.
        /// </summary>
        private void AllalorBombUpdate(string _sKey, string _sDate, string _sPcode, int _iDayType)
        {
            string sSql = string.Empty;

            sSql = "UPDATE mootoday AS a SET";
            sSql += " a.qty = a.qty - 1";
            sSql += " WHERE";
            sSql += " a.g5_kcode = " + _sKey;
            sSql += " AND a.dealdate = '" + _sDate + "'";
            sSql += " AND a.pcode = " + _sPcode;
            sSql += " AND a.daytype = " + _iDayType.ToString();

            GVar.Db.ExecuteNonQuerySilent(sSql);
        }

        /// <summary>
        /// Builds one sale_ord_m order with lines from the order detail: product lines, then for
        /// keys without a fixed ccode a negative mileage line and a shipping line (fixed-ccode keys
        /// get shipping only), then optional zero-price extra lines. A failed line calls
        /// OrdDelRollBack and returns false, so the order is removed rather than left partial; on
        /// success the godo5_ord_m link is written and the order may be merged into an earlier one.
        /// </summary>
        private bool TransOrdMain(System.Data.DataRow _nSLRow, System.Data.DataRow _nKeyRow, int _scode, int _iDateType, System.Data.DataRow _nRow_Cust, string _sOrderStatus)
        {
            bool bFindresult = false;
            string sAddProdName = string.Empty;
            string sShopDate = string.Empty;
            double dNewSettlePrice = 0;

            bool bPromotionYn = false;
            string sShopDate_Result = string.Empty;
            string sPromotionKey = string.Empty;
            int iDayType = 1;
            string sKeyNo = string.Empty;

            sKeyNo = _nKeyRow["code"].ToString();

            bool bBillAddProdYn = false;
            string sBillAddProdName = string.Empty;

            // The shop date is '20' plus the first six characters of orderNo, so order numbers
            // must start with a yyMMdd date; settlePrice feeds only the add-on threshold here.
            if (_nSLRow["orderno"].ToString() != "")
            {
                sShopDate = "20" + _nSLRow["orderno"].ToString().Substring(0, 6);
                dNewSettlePrice = double.Parse(_nSLRow["settlePrice"].ToString());
            }

            if (sShopDate != "")
            {
                // Extra lines are considered only when the shop date falls inside the hard-coded
                // range of this condition; outside it none of the three extra-line flags is set.
                if (int.Parse(sShopDate) >= 20231108 && int.Parse(sShopDate) <= 20231110)
                {
                    bFindresult = AllalorBombAddProdYn(sKeyNo, sShopDate, dNewSettlePrice, out sAddProdName, out sShopDate_Result, out iDayType, out bPromotionYn);
                    bBillAddProdYn = true;
                    // Every order inside that range gets a zero-price line for this fixed product
                    // code.
                    sBillAddProdName = "4507";                    

                    // bPromotionYn comes from the plusprod column of the last mootoday row
                    // examined, and adds another fixed product line.
                    if (bPromotionYn)
                    {
                        sPromotionKey = "9832";
                    }
                }
            }

            int iDcode = 0;
            int iLooper = 0;

            System.Data.DataTable dtTable = null;
            bool bAllalorAddProdBillYn = false;

            int iNewOrderNo = -1;
            // The order date is G_Today; unlike TransSaleMain there is no next-day shift.
            System.DateTime destDate = System.Convert.ToDateTime(Program.G_Today);

            // Fetches the order detail and maps products; false means no line could be mapped, and
            // nothing has been written yet.
            if (!GetGodo5TableValid(_nSLRow, _nKeyRow, _nRow_Cust, out dtTable))
            {
                return false;
            }

            // For a synctype 1 customer (member-ID mapping) a receive row is created at the end,
            // unless the first detail line has status p2.
            if (int.Parse(_nRow_Cust["synctype"].ToString()) == 1)
            {
                if (dtTable.Rows[0]["detail_orderStatusCode"].ToString() != "p2")
                {
                    bAllalorAddProdBillYn = true;
                }
            }

            System.Data.DataRow nMaster = null;
            // Table helpers with empty DataTables supply new rows that carry the column layout for
            // the insert.
            TableBase dbMst = new SaleOrderMstTable(GVar.Db);
            System.Data.DataTable dtTableSalesOrderMst = GVar.Db.GetEmptyDataTable(dbMst.TableName);
            nMaster = dbMst.GetNewRow(dtTableSalesOrderMst);

            // The master is inserted before any line so its generated midx can be copied to each
            // line; -1 means validation or insert failed.
            iNewOrderNo = ExportToOrdMaster(dbMst, nMaster, dtTable.Rows[0], destDate, _nRow_Cust["code"].ToString(), _nSLRow, _nKeyRow);

            if (iNewOrderNo == -1)
            {
                return false;
            }

            TableBase dbDet = null;
            System.Data.DataTable dtTableOrderDet = null;
            dbDet = new SaleOrderDetTable(GVar.Db);
            dtTableOrderDet = GVar.Db.GetEmptyDataTable(dbDet.TableName);

            iLooper = 0;

            for (; iLooper < dtTable.Rows.Count; iLooper++)
            {
                DataRow dr = dtTable.Rows[iLooper];

                // Lines without detail_pcode were not mapped by GetGodo5TableValid and are
                // skipped; seq counts only written lines, so three lines with the middle one
                // unmapped give seq 1 and 2.
                if (dr["detail_pcode"].ToString() != "")
                {
                    iDcode++;
                    System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableOrderDet);

                    if (!ExportToOrdDetail(iDcode, dr, nDetail, nMaster, dbDet, _nRow_Cust, destDate, _nKeyRow))
                    {
                        OrdDelRollBack(_nSLRow, iNewOrderNo, _nKeyRow);
                        return false;
                    }
                }
            }

            double dGodoUseMileage = 0;
            double dGodoShipCharge = 0;

            // Blank ccode on the key: mileage used becomes a negative line, so 2000 mileage writes
            // price -2000, followed by shipping from deliveryCharge.
            if (_nKeyRow["ccode"].ToString() == "")
            {
                dGodoUseMileage = GMod.ConvertToDouble(dtTable.Rows[0]["useMileage"].ToString());
                if (dGodoUseMileage > 0)
                {
                    iDcode++;
                    System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableOrderDet);

                    if (!ExportToOrdDetail_Etc(iDcode, dtTable.Rows[0], nDetail, nMaster, dbDet, "사용마일리지", dGodoUseMileage * -1))
                    {
                        OrdDelRollBack(_nSLRow, iNewOrderNo, _nKeyRow);
                        return false;
                    }
                }

                // Shipping is written as the delivery product configured in G_DELIVER through
                // ExportToOrdDetail_Etc_Allalor.
                dGodoShipCharge = GMod.ConvertToDouble(dtTable.Rows[0]["deliveryCharge"].ToString());
                if (dGodoShipCharge > 0)
                {
                    iDcode++;
                    System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableOrderDet);
                    if (!ExportToOrdDetail_Etc_Allalor(iDcode, dtTable.Rows[0], nDetail, nMaster, dbDet, "배송비", dGodoShipCharge, _nRow_Cust, destDate, _nKeyRow, false))
                    {
                        OrdDelRollBack(_nSLRow, iNewOrderNo, _nKeyRow);
                        return false;
                    }
                }
            }
            else
            {
                // Fixed-ccode keys get no mileage line, only shipping.
                dGodoShipCharge = GMod.ConvertToDouble(dtTable.Rows[0]["deliveryCharge"].ToString());
                if (dGodoShipCharge > 0)
                {
                    iDcode++;
                    System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableOrderDet);
                    if (!ExportToOrdDetail_Etc_Allalor(iDcode, dtTable.Rows[0], nDetail, nMaster, dbDet, "배송비", dGodoShipCharge, _nRow_Cust, destDate, _nKeyRow, false))
                    {
                        OrdDelRollBack(_nSLRow, iNewOrderNo, _nKeyRow);
                        return false;
                    }
                }
            }

            // Extra lines use ExportToOrdDetail_Etc_Allalor with _AddProdYn true, which looks up
            // the product by code and writes price 0; a missing product fails the whole order.
            if (bBillAddProdYn)
            {
                iDcode++;
                System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableOrderDet);
                if (!ExportToOrdDetail_Etc_Allalor(iDcode, dtTable.Rows[0], nDetail, nMaster, dbDet, sBillAddProdName, 0, _nRow_Cust, destDate, _nKeyRow, true))
                {
                    OrdDelRollBack(_nSLRow, iNewOrderNo, _nKeyRow);
                    return false;
                }
            }

            // The second fixed product is added only when the chosen mootoday row had plusprod
            // set.
            if (bPromotionYn && sPromotionKey != "")
            {
                iDcode++;
                System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableOrderDet);
                if (!ExportToOrdDetail_Etc_Allalor(iDcode, dtTable.Rows[0], nDetail, nMaster, dbDet, sPromotionKey, 0, _nRow_Cust, destDate, _nKeyRow, true))
                {
                    OrdDelRollBack(_nSLRow, iNewOrderNo, _nKeyRow);
                    return false;
                }
            }

            // The add-on chosen by AllalorBombAddProdYn is written as another zero-price line.
            if (bFindresult == true)
            {
                iDcode++;
                System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableOrderDet);
                if (!ExportToOrdDetail_Etc_Allalor(iDcode, dtTable.Rows[0], nDetail, nMaster, dbDet, sAddProdName, 0, _nRow_Cust, destDate, _nKeyRow, true))
                {
                    OrdDelRollBack(_nSLRow, iNewOrderNo, _nKeyRow);
                    return false;
                }

                // Only daytype 1 rows are decremented; daytype 0 rows were taken without a qty
                // check and keep their qty.
                if (iDayType == 1)
                {
                    AllalorBombUpdate(sKeyNo, sShopDate_Result, sAddProdName, iDayType);
                }
            }

            // The receive row comes after every line exists, so its SUM of tot_amt covers all of
            // them.
            if (bAllalorAddProdBillYn)
            {
                SaveRecv_Allalor(iNewOrderNo, _nSLRow, destDate, _nRow_Cust);
            }

            // The godo5_ord_m link keeps later passes from transferring this order again; its
            // result is not checked.
            InsertGodoOrd(nMaster, _nSLRow, _nKeyRow);

            //20240214 통합수집로직 추가
            if (CheckOrdCopyYn())
            {
                // Merging runs last, after the link exists, because OrderCopyT repoints that link
                // to the target order.
                OrderCopyT(iNewOrderNo, _nSLRow, _nKeyRow);
            }

            return true;
        }

        /// <summary>
        /// Fills a new sale_ord_m row from the first detail row and inserts it, returning the
        /// generated midx or -1. remarks and consignee_name both take receiverName, and
        /// freight_term maps the shop's collect text to 1, 2, or 0 for anything else.
        /// </summary>
        private int ExportToOrdMaster(TableBase _dbMst, System.Data.DataRow _dtRowMst, System.Data.DataRow _nRow_Ord, System.DateTime _destDate, string _sCCode, System.Data.DataRow _dataRowGrid, System.Data.DataRow _nRow)
        {
            _dtRowMst["orddate"] = _destDate;
            // deliverydate is the local date of the run, while orddate is the G_Today value passed
            // in.
            _dtRowMst["deliverydate"] = DateTime.Today;

            _dtRowMst["route"] = 0;

            _dtRowMst["ccode"] = _sCCode;
            _dtRowMst["ocode"] = _nRow["ocode"].ToString();

            _dtRowMst["input_type"] = 0;


            // The recipient's name doubles as the order remark.
            _dtRowMst["remarks"] = _nRow_Ord["receiverName"].ToString();

            _dtRowMst["addfield1_moto"] = _dataRowGrid["addfield1"].ToString();
            _dtRowMst["addfield2_moto"] = _dataRowGrid["addfield2"].ToString();

            _dtRowMst["consignee_name"] = _nRow_Ord["receiverName"].ToString();
            _dtRowMst["consignee_zipcode"] = _nRow_Ord["receiverZonecode"].ToString();
            _dtRowMst["consignee_addr_m"] = _nRow_Ord["receiverAddress"].ToString();
            _dtRowMst["consignee_addr_d"] = _nRow_Ord["receiverAddressSub"].ToString();
            _dtRowMst["consignee_telno"] = _nRow_Ord["receiverPhone"].ToString();
            _dtRowMst["consignee_hpno"] = _nRow_Ord["receiverCellPhone"].ToString();
            // KorPad cuts the memo to 200 bytes in the system default encoding without splitting a
            // two-byte character, and Trim then removes the space padding.
            _dtRowMst["transport_msg"] = this.KorPad(_nRow_Ord["orderMemo"].ToString(), 200, false).Trim();
            _dtRowMst["data_creator"] = 0;
            _dtRowMst["data_updater"] = 0;
            _dtRowMst["tracking_number"] = _nRow_Ord["detail_invoiceNo"].ToString();

            //운임구분
            int iFreight_Term;
            // Only the two exact texts map to 1 and 2; an empty or other value stores 0.
            if (_nRow_Ord["deliveryCollectFl"].ToString() == "선불")
            {
                iFreight_Term = 1;
            }
            else if (_nRow_Ord["deliveryCollectFl"].ToString() == "착불")
            {
                iFreight_Term = 2;
            }
            else
            {
                iFreight_Term = 0;
            }

            _dtRowMst["freight_term"] = iFreight_Term;


            int iOrdState = 1;
            // Every imported order starts with ordstate 1.
            _dtRowMst["ordstate"] = iOrdState;


            // The table class validates the row before the insert; either failure returns -1 and
            // the caller writes nothing further.
            if (!_dbMst.IsValidInput(TableBase.SaveMode.ADDNEW, _dtRowMst))
            {
                return -1;
            }

            if (!_dbMst.InsertRow(_dtRowMst, true))
            {
                return -1;
            }

            // midx is read back from the row, so InsertRow must fill the generated key into it.
            return (int)_dtRowMst["midx"];
        }

        /// <summary>
        /// Writes one product line. Shop prices apply when the customer is synctype 1 or the key's
        /// sync_type is 0; otherwise the unit price comes from the customer's internal price list
        /// with no discount. FnPrice then splits the total into supply amount and VAT.
        /// </summary>
        private bool ExportToOrdDetail(int _OrdSeq, System.Data.DataRow _nRow, System.Data.DataRow _dtRowOrdDet, System.Data.DataRow _dtRowOrdMst, TableBase _dbOrdDet,
                                System.Data.DataRow _nRow_Cust, System.DateTime _destDate, System.Data.DataRow _nKeyRow)
        {
            double dQty;
            double dPrice;
            double dSupAmt;
            double dVat;
            double dDc;
            double dTotAmt;

            string sKeyNo;
            sKeyNo = _nKeyRow["code"].ToString();
            string strDcBigo = string.Empty;

            dQty = double.Parse(_nRow["detail_goodsCnt"].ToString());

            bool bValidYn_Credit = false;

            // A member-ID customer forces shop prices even when the key is set to internal price
            // lists.
            if (int.Parse(_nRow_Cust["synctype"].ToString()) == 1)
            {
                bValidYn_Credit = true;
            }

            // Shop pricing: unit price is goods price plus option price, and the discount sums ten
            // shop fields, including mileage, order coupon and deposit shares.
            if (bValidYn_Credit || int.Parse(_nKeyRow["sync_type"].ToString()) == 0)
            {
                dPrice = double.Parse(_nRow["detail_goodsPrice"].ToString()) + double.Parse(_nRow["detail_optionPrice"].ToString());
                // With goods 10000, option 1000, qty 2 and discounts totalling 1500, tot_amt is 2
                // × 11000 − 1500 = 20500.
                dDc = double.Parse(_nRow["detail_goodsDcPrice"].ToString()) + double.Parse(_nRow["detail_memberDcPrice"].ToString()) + double.Parse(_nRow["detail_memberOverlapDcPrice"].ToString()) + double.Parse(_nRow["detail_couponGoodsDcPrice"].ToString()) + double.Parse(_nRow["detail_enuri"].ToString()) + double.Parse(_nRow["detail_divisionUseMileage"].ToString()) + double.Parse(_nRow["detail_divisionCouponOrderDcPrice"].ToString()) + double.Parse(_nRow["detail_divisionUseDeposit"].ToString()) + double.Parse(_nRow["detail_divisionGoodsDeliveryUseMileage"].ToString()) + double.Parse(_nRow["detail_divisionGoodsDeliveryUseDeposit"].ToString());

                // dc_bigo lists which payment-type discounts were present, joined with ', ';
                // mileage and deposit both present give two labels.
                if (double.Parse(_nRow["detail_divisionUseMileage"].ToString()) != 0 || double.Parse(_nRow["detail_divisionGoodsDeliveryUseMileage"].ToString()) != 0)
                {
                    if (strDcBigo == "")
                    {
                        strDcBigo = "마일리지";
                    }
                    else
                    {
                        strDcBigo += ", 마일리지";
                    }
                }

                if (double.Parse(_nRow["detail_divisionCouponOrderDcPrice"].ToString()) != 0)
                {
                    if (strDcBigo == "")
                    {
                        strDcBigo = "주문쿠폰";
                    }
                    else
                    {
                        strDcBigo += ", 주문쿠폰";
                    }
                }

                if (double.Parse(_nRow["detail_divisionUseDeposit"].ToString()) != 0 || double.Parse(_nRow["detail_divisionGoodsDeliveryUseDeposit"].ToString()) != 0)
                {
                    if (strDcBigo == "")
                    {
                        strDcBigo = "예치금";
                    }
                    else
                    {
                        strDcBigo += ", 예치금";
                    }
                }

                // Every field in the sum is parsed with double.Parse, so a blank value throws.
                dTotAmt = (dQty * dPrice) - dDc;
            }
            else
            {
                // GetAllPrices supplies buy, sale and base price for the product at the customer's
                // office, zeros when no row exists, as inputs to GetCustPrice.
                double[] dbPrices = this.GetAllPrices(GVar.Db, int.Parse(_nRow["detail_pcode"].ToString()), int.Parse(_nRow_Cust["ocode"].ToString()));
                // Price-list mode: the price is looked up for the customer, office and date, and
                // the discount is zero.
                dPrice = FnPrice.GetCustPrice(GVar.Db, int.Parse(_nRow["detail_pcode"].ToString()), int.Parse(_nRow_Cust["code"].ToString()), TableBase.BizMode.SALE, int.Parse(_nRow_Cust["ocode"].ToString()),
                               _destDate, (int)_nRow_Cust["price_no"], dbPrices[0], dbPrices[1], dbPrices[2], false, false);
                dDc = 0;
                dTotAmt = (dQty * dPrice) - dDc;
            }

            // Tax type comes from product_m.tax_yn as copied onto the row by GetGodo5TableValid;
            // the customer's vattype decides how the total is split.
            TableBase.TaxType tax_type = (TableBase.TaxType)Convert.ToSByte(_nRow["detail_tax_type"]);
            TableBase.TaxCalculateType taxcal_type = (TableBase.TaxCalculateType)Convert.ToInt32(_nRow_Cust["vattype"]);

            // Supply and VAT are derived from the total, so they always add back to tot_amt as
            // FnPrice computes them.
            FnPrice.GetPriceAmtVatByTotal(dTotAmt, dQty, tax_type, taxcal_type, out _, out dSupAmt, out dVat);

            _dtRowOrdDet["midx"] = _dtRowOrdMst["midx"];
            _dtRowOrdDet["seq"] = _OrdSeq;

            _dtRowOrdDet["pcode"] = _nRow["detail_pcode"];
            _dtRowOrdDet["pname"] = _nRow["detail_pname"];
            _dtRowOrdDet["pnorm"] = _nRow["detail_pnorm"];
            _dtRowOrdDet["qty"] = dQty;
            _dtRowOrdDet["price"] = dPrice;
            _dtRowOrdDet["sup_amt"] = dSupAmt;
            _dtRowOrdDet["vat"] = dVat;
            _dtRowOrdDet["dc"] = dDc;
            _dtRowOrdDet["tot_amt"] = dTotAmt;
            _dtRowOrdDet["tax_type"] = _nRow["detail_tax_type"];
            _dtRowOrdDet["box_qty"] = 0;
            _dtRowOrdDet["bowl_qty"] = 0;
            _dtRowOrdDet["pce_qty"] = dQty;
            _dtRowOrdDet["remarks"] = "고도몰5에서 넘어온 자료";
            // input_type 98 and the remark mark the line as imported.
            _dtRowOrdDet["input_type"] = 98;
            _dtRowOrdDet["invoiceno_det_moto"] = _nRow["detail_invoiceNo"].ToString();

            //주문연동시 상세번호 없으면 넣기
            _dtRowOrdDet["godo5_orderno_mast"] = _nRow["orderNo"].ToString();
            // Shop order number and detail sno stay on the line; OrderCopyT's candidate search
            // requires godo5_orderno_mast to be non-empty.
            _dtRowOrdDet["godo5_orderno_det"] = _nRow["detail_sno"].ToString();
            _dtRowOrdDet["godo5_key_c"] = sKeyNo;
            _dtRowOrdDet["dc_bigo"] = strDcBigo;

            _dtRowOrdDet["data_creator"] = "0";
            _dtRowOrdDet["data_updater"] = "0";

            if (!_dbOrdDet.IsValidInput(TableBase.SaveMode.ADDNEW, _dtRowOrdDet))
            {
                return false;
            }

            // InsertRow is also given the master row, which ties the line to that order.
            if (!_dbOrdDet.InsertRow(_dtRowOrdDet, _dtRowOrdMst, true, false))
            {
                return false;
            }

            // With the option set to 1, stock for this product and the order's office is pushed as
            // soon as the line is saved; a non-integer option value throws.
            if (int.Parse(OptionGetValue("무토재고연동신방식", "0")) == 1)
            {
                StockCurrentTable.UpdateGodoProdQty_Allalor(GVar.Db, int.Parse(_nRow["detail_pcode"].ToString()), int.Parse(_dtRowOrdMst["ocode"].ToString()));
            }

            return true;
        }

        /// <summary>
        /// Writes a line with pcode 1, quantity 1 and the given price, with VAT 0 and supply equal
        /// to total, so a negative price such as used mileage lowers the order total.
        /// </summary>
        private bool ExportToOrdDetail_Etc(int _OrdSeq, System.Data.DataRow _nRow, System.Data.DataRow _dtRowOrdDet, System.Data.DataRow _dtRowOrdMst, TableBase _dbOrdDet, string _sName, double _dPrice)
        {
            double dQty = 1;
            double dPrice = _dPrice;
            double dSupAmt;
            double dVat = 0;
            double dDc = 0;
            double dTotAmt;

            dTotAmt = (dQty * dPrice) - dDc;
            // No tax split: the whole amount is supply.
            dSupAmt = dTotAmt;

            _dtRowOrdDet["midx"] = _dtRowOrdMst["midx"];
            _dtRowOrdDet["seq"] = _OrdSeq;

            // pcode 1 with _sName as the display name marks the line as a non-product entry.
            _dtRowOrdDet["pcode"] = 1;
            _dtRowOrdDet["pname"] = _sName;
            _dtRowOrdDet["pnorm"] = string.Empty;
            _dtRowOrdDet["qty"] = dQty;
            _dtRowOrdDet["price"] = dPrice;
            _dtRowOrdDet["sup_amt"] = dSupAmt;
            _dtRowOrdDet["vat"] = dVat;
            _dtRowOrdDet["dc"] = dDc;
            _dtRowOrdDet["tot_amt"] = dTotAmt;
            _dtRowOrdDet["tax_type"] = 0;
            _dtRowOrdDet["box_qty"] = 0;
            _dtRowOrdDet["bowl_qty"] = 0;
            _dtRowOrdDet["pce_qty"] = dQty;
            _dtRowOrdDet["remarks"] = "고도몰5에서 넘어온 자료";
            _dtRowOrdDet["godo5_orderno_mast"] = _nRow["orderNo"].ToString();
            _dtRowOrdDet["input_type"] = 98;

            _dtRowOrdDet["data_creator"] = "0";
            _dtRowOrdDet["data_updater"] = "0";

            if (!_dbOrdDet.IsValidInput(TableBase.SaveMode.ADDNEW, _dtRowOrdDet))
            {
                return false;
            }

            if (!_dbOrdDet.InsertRow(_dtRowOrdDet, _dtRowOrdMst, true, false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Three modes chosen by name and flag: the shipping name writes shipping as the product in
        /// G_DELIVER, or as pcode 1 if that product is missing; _AddProdYn treats _sName as a
        /// product code and writes a zero-price line; anything else prices one unit at _dPrice
        /// (sync_type 0) or from the customer price list.
        /// </summary>
        private bool ExportToOrdDetail_Etc_Allalor(int _OrdSeq, System.Data.DataRow _nRow, System.Data.DataRow _dtRowOrdDet, System.Data.DataRow _dtRowOrdMst, TableBase _dbOrdDet, string _sName, double _dPrice, System.Data.DataRow _nRow_Cust, System.DateTime _destDate, System.Data.DataRow _nKeyRow, bool _AddProdYn = false)
        {
            int iPcode = 1;
            string sPname = string.Empty;
            string sPnorm = string.Empty;
            string sSql;
            DataTable dtTable;
            int iTax_Type = 1;
            double dQty = 0;
            double dPrice = 0;
            double dSupAmt = 0;
            double dVat = 0;
            double dDc = 0;
            double dTotAmt = 0;

            dQty = 1;

            // Shipping mode is chosen by the exact name text passed by the caller.
            if (_sName == "배송비")
            {
                iPcode = 1;
                // G_DELIVER is concatenated as the product code; taxes follow that product's
                // tax_yn.
                sSql = "SELECT a.code, a.name, a.tax_yn FROM product_m AS a WHERE a.code = " + Program.G_DELIVER;
                dtTable = GVar.Db.GetDataTable(sSql, true);

                if (dtTable != null && dtTable.Rows.Count == 1)
                {
                    iPcode = int.Parse(dtTable.Rows[0]["code"].ToString());
                    sPname = dtTable.Rows[0]["name"].ToString();
                    iTax_Type = int.Parse(dtTable.Rows[0]["tax_yn"].ToString());
                    dPrice = _dPrice;
                    dDc = 0;
                    dTotAmt = (dQty * dPrice) - dDc;

                    TableBase.TaxType tax_type = (TableBase.TaxType)iTax_Type;
                    TableBase.TaxCalculateType taxcal_type = (TableBase.TaxCalculateType)Convert.ToInt32(_nRow_Cust["vattype"]);

                    FnPrice.GetPriceAmtVatByTotal(dTotAmt, dQty, tax_type, taxcal_type, out _, out dSupAmt, out dVat);
                }

                // iPcode stays 1 when the lookup did not return exactly one row, and the line
                // falls back to an untaxed entry with the given price.
                if (iPcode == 1)
                {
                    sPname = _sName;
                    dPrice = _dPrice;
                    dDc = 0;
                    dTotAmt = (dQty * dPrice) - dDc;
                    dSupAmt = dTotAmt;
                    dVat = 0;
                    iTax_Type = 0;
                }
            }
            else if (_AddProdYn)
            {
                DataTable dtTable_Prod = null;
                // Here _sName carries a product code, such as the add-on pcode from mootoday, and
                // goes in unquoted; no row or a failed query returns false, and the caller rolls
                // back the order.
                sSql = "SELECT a.code AS pcode, a.name AS pname, a.norm AS pnorm, a.tax_yn FROM product_m AS a WHERE a.code = " + _sName;
                dtTable_Prod = GVar.Db.GetDataTable(sSql, true);
                if (dtTable_Prod != null)
                {
                    if (dtTable_Prod.Rows.Count > 0)
                    {
                        iPcode = int.Parse(dtTable_Prod.Rows[0]["pcode"].ToString());
                        sPname = dtTable_Prod.Rows[0]["pname"].ToString();
                        sPnorm = dtTable_Prod.Rows[0]["pnorm"].ToString();
                        iTax_Type = int.Parse(dtTable_Prod.Rows[0]["tax_yn"].ToString());
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
                // Extra product lines are free: price, totals and VAT are all zero.
                dPrice = 0;
                dDc = 0;
                dTotAmt = 0;
                dSupAmt = 0;
                dVat = 0;
                dQty = 1;
            }
            else
            {
                // Remaining mode: sync_type 0 uses the passed price untaxed.
                if (int.Parse(_nKeyRow["sync_type"].ToString()) == 0)
                {
                    dPrice = _dPrice;
                    dDc = 0;
                    dTotAmt = (dQty * dPrice) - dDc;
                    dSupAmt = dTotAmt;
                    dVat = 0;
                    iTax_Type = 0;
                }
                else
                {
                    // Price-list mode reads detail_pcode from _nRow, the first detail row passed
                    // by the caller.
                    double[] dbPrices = this.GetAllPrices(GVar.Db, int.Parse(_nRow["detail_pcode"].ToString()), int.Parse(_nRow_Cust["ocode"].ToString()));
                    dPrice = FnPrice.GetCustPrice(GVar.Db, int.Parse(_nRow["detail_pcode"].ToString()), int.Parse(_nRow_Cust["code"].ToString()), TableBase.BizMode.SALE, int.Parse(_nRow_Cust["ocode"].ToString()),
                                  _destDate, (int)_nRow_Cust["price_no"], dbPrices[0], dbPrices[1], dbPrices[2], false, false);
                    dDc = 0;
                    dTotAmt = (dQty * dPrice) - dDc;

                    TableBase.TaxType tax_type = TableBase.TaxType.NORMAL_TAX;
                    TableBase.TaxCalculateType taxcal_type = (TableBase.TaxCalculateType)Convert.ToInt32(_nRow_Cust["vattype"]);

                    FnPrice.GetPriceAmtVatByTotal(dTotAmt, dQty, tax_type, taxcal_type, out _, out dSupAmt, out dVat);
                    iTax_Type = 1;
                }
            }

            // Line fields follow the same layout as ExportToOrdDetail.
            _dtRowOrdDet["midx"] = _dtRowOrdMst["midx"];
            _dtRowOrdDet["seq"] = _OrdSeq;

            _dtRowOrdDet["pcode"] = iPcode;
            _dtRowOrdDet["pname"] = sPname;
            _dtRowOrdDet["pnorm"] = sPnorm;
            _dtRowOrdDet["qty"] = dQty;
            _dtRowOrdDet["price"] = dPrice;
            _dtRowOrdDet["sup_amt"] = dSupAmt;
            _dtRowOrdDet["vat"] = dVat;
            _dtRowOrdDet["dc"] = dDc;
            _dtRowOrdDet["tot_amt"] = dTotAmt;
            _dtRowOrdDet["tax_type"] = iTax_Type;
            _dtRowOrdDet["box_qty"] = 0;
            _dtRowOrdDet["bowl_qty"] = 0;
            _dtRowOrdDet["pce_qty"] = dQty;
            _dtRowOrdDet["remarks"] = "고도몰5에서 넘어온 자료";
            _dtRowOrdDet["godo5_orderno_mast"] = _nRow["orderNo"].ToString();
            _dtRowOrdDet["input_type"] = 98;

            _dtRowOrdDet["data_creator"] = "0";
            _dtRowOrdDet["data_updater"] = "0";

            if (!_dbOrdDet.IsValidInput(TableBase.SaveMode.ADDNEW, _dtRowOrdDet))
            {
                return false;
            }

            if (!_dbOrdDet.InsertRow(_dtRowOrdDet, _dtRowOrdMst, true, false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Records the shop order to internal midx link and mirrors it onto the in-memory row, so
        /// later checks in the same batch see the order as linked.
        /// </summary>
        private bool InsertGodoOrd(System.Data.DataRow _OrdRow, System.Data.DataRow _GodoRow, System.Data.DataRow _nKeyRow)
        {
            string sSql = string.Empty;

            sSql = "INSERT INTO `godo5_ord_m` (`g5_kcode`, `midx`, `orderNo`) VALUES (";
            sSql += _nKeyRow["code"].ToString();
            sSql += " , " + _OrdRow["midx"]?.ToString();
            sSql += " , '" + GMod.CnvSQLData(_GodoRow["orderNo"]?.ToString()) + "'";
            sSql += ")";

            // Only a negative return from ExecuteNonQuerySilent counts as failure; zero affected
            // rows is accepted.
            if (GVar.Db.ExecuteNonQuerySilent(sSql) < 0)
            {
                return false;
            }

            // The in-memory row gets the same link the database now holds.
            _GodoRow["ord_midx"] = _OrdRow["midx"];
            _GodoRow["order_trans"] = "처리";

            _GodoRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Undoes a partly written order: deletes each sale_ord_d line of the midx through the
        /// table class, deletes the master once no lines remain, then removes any godo5_ord_m link
        /// for that midx and key.
        /// </summary>
        private void OrdDelRollBack(System.Data.DataRow _nRow, int _iNidx, System.Data.DataRow _nKeyRow)
        {
            string sSql = string.Empty;
            bool bEmpty = false;
            DataTable dt = null;

            sSql = "SELECT b.midx, b.seq";
            sSql += " FROM sale_ord_m AS a";
            sSql += " INNER JOIN sale_ord_d AS b ON a.midx = b.midx";
            sSql += " WHERE";
            sSql += " b.midx = " + _iNidx.ToString();
            dt = GVar.Db.GetDataTable(sSql, true);

            // If the query fails, the master and any lines stay in place.
            if (dt == null)
            {
                return;
            }

            // No lines found means only the master was written.
            if (dt.Rows.Count == 0)
            {
                bEmpty = true;
            }
            SaleOrderMstTable _dbMst = new SaleOrderMstTable(GVar.Db);
            SaleOrderDetTable _dbDet = new SaleOrderDetTable(GVar.Db);

            if (bEmpty)
            {
                // The master is deleted only when the line count is zero.
                if (GVar.Db.GetRowCount(_dbDet.TableName, "midx = " + _iNidx.ToString()) == 0)
                {
                    _dbMst.DeleteEmptyMaster(_iNidx);
                }

                sSql = "DELETE FROM godo5_ord_m";
                sSql += " WHERE";
                sSql += " midx = " + _iNidx.ToString();
                sSql += " AND g5_kcode = " + _nKeyRow["code"].ToString();
                GVar.Db.ExecuteNonQuerySilent(sSql);
            }
            else
            {
                // Lines are deleted one by one by midx and seq so the table class can apply its
                // own side effects.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    _dbDet.DeleteRow(_iNidx.ToString(), dt.Rows[i]["seq"].ToString(), true);
                }

                if (GVar.Db.GetRowCount(_dbDet.TableName, "midx = " + _iNidx.ToString()) == 0)
                {
                    _dbMst.DeleteEmptyMaster(_iNidx);
                }

                sSql = "DELETE FROM godo5_ord_m";
                sSql += " WHERE";
                sSql += " midx = " + _iNidx.ToString();
                sSql += " AND g5_kcode = " + _nKeyRow["code"].ToString();

                GVar.Db.ExecuteNonQuerySilent(sSql);
            }
        }

        /// <summary>
        /// Customer choice for the sale path: the key's fixed ccode if set, else the godo5_cust
        /// mapping; bMootoYn starts false, so the member-ID lookup block below is not entered.
        /// </summary>
        private bool Trans_Main_Sale(System.Data.DataRow _nSLRow, System.Data.DataRow _nRow, int _scode, int _iDateType, string _sOrderStatus, bool _bSevenAfterYn = false)
        {
            System.Data.DataRow nRow_Cust = null;
            string sCcode_Link = string.Empty;


            sCcode_Link = _nRow["ccode"].ToString();

            bool bMootoYn = false;

            // Entered only when bMootoYn is true.
            if (bMootoYn)
            {
                nRow_Cust = GetGodo5_Cust_Allalor(_nSLRow, false);

                if (nRow_Cust == null)
                {
                    bMootoYn = false;
                }
                else
                {
                    bMootoYn = true;
                }
            }

            // The usual lookup runs for every order on this path.
            if (!bMootoYn)
            {
                if (sCcode_Link == "")
                {
                    nRow_Cust = GetGodo5_Cust(_nSLRow, _nRow, false);
                }
                else
                {
                    nRow_Cust = GetGodo5_LinkCust(sCcode_Link);
                }
            }

            if (nRow_Cust == null)
            {
                return false;
            }

            if (!TransSaleMain(_nSLRow, _nRow, _scode, _iDateType, nRow_Cust, _sOrderStatus, _bSevenAfterYn))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates one sale (sale_m and sale_d), a receive row and the godo5_sale_m link for an
        /// order. Lines are written as in the order path but with box and piece quantities, and a
        /// failed line deletes what was written through SaleDelRollBack.
        /// </summary>
        private bool TransSaleMain(System.Data.DataRow _nSLRow, System.Data.DataRow _nKeyRow, int _scode, int _iDateType, System.Data.DataRow _nRow_Cust, string _sOrderStatus, bool _bSevenAfterYn = false)
        {
            int iDcode = 0;
            int iLooper = 0;
            System.Data.DataTable dtTable = null;

            int iNewOrderNo = -1;
            System.DateTime destDate;

            // The sale date is G_Today, or the day after when the database hour was 7 or later; an
            // order collected at 08:00 is dated tomorrow.
            if (_bSevenAfterYn == false)
            {
                destDate = System.Convert.ToDateTime(Program.G_Today);
            }
            else
            {
                destDate = System.Convert.ToDateTime(Program.G_Today).AddDays(1);
            }

            if (!GetGodo5TableValid(_nSLRow, _nKeyRow, _nRow_Cust, out dtTable))
            {
                return false;
            }

            //이미 처리된 자료가 존재하는지 확인
            System.Data.DataTable dtCheckNow = null;
            string sSql = string.Empty;

            // Second duplicate check right before writing, against godo5_sale_m; a hit logs type 4
            // at most once a day and skips the order.
            sSql = "SELECT a.midx";
            sSql += " FROM godo5_sale_m AS a";
            sSql += " WHERE a.g5_kcode = " + _nKeyRow["code"].ToString();
            sSql += "   AND a.orderNo = '" + GMod.CnvSQLData(_nSLRow["orderNo"]?.ToString()) + "'";

            dtCheckNow = GVar.Db.GetDataTable(sSql, true);

            // A null result is treated as no duplicate.
            if (dtCheckNow != null && dtCheckNow.Rows.Count > 0)
            {
                SaveLog(_nSLRow, _nKeyRow, 4);
                return false;
            }


            System.Data.DataRow nMaster = null;

            // Sale tables are opened in SALE mode for the master and lines.
            TableBase dbMst = new SaleMstTable(GVar.Db, TableBase.BizMode.SALE);

            System.Data.DataTable dtTableSaleMst = GVar.Db.GetEmptyDataTable(dbMst.TableName);
            nMaster = dbMst.GetNewRow(dtTableSaleMst);

            iNewOrderNo = ExportToSaleMaster(dbMst, nMaster, dtTable.Rows[0], destDate, _nRow_Cust["code"].ToString(), _nSLRow, _nKeyRow);
            if (iNewOrderNo == -1)
            {
                return false;
            }

            TableBase dbDet = null;
            System.Data.DataTable dtTableSaleDet = null;
            dbDet = new SaleDetTable(GVar.Db, TableBase.BizMode.SALE);
            dtTableSaleDet = GVar.Db.GetEmptyDataTable(dbDet.TableName);

            iLooper = 0;

            // Unmapped lines are skipped, and seq numbers only the written ones.
            for (; iLooper < dtTable.Rows.Count; iLooper++)
            {
                DataRow dr = dtTable.Rows[iLooper];

                if (dr["detail_pcode"].ToString() != "")
                {
                    iDcode++;
                    System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableSaleDet);

                    if (!ExportToSaleDetail(iDcode, dr, nDetail, nMaster, dbDet, _nRow_Cust, destDate, _nKeyRow))
                    {
                        SaleDelRollBack(_nSLRow, iNewOrderNo, _nKeyRow);
                        return false;
                    }
                }
            }

            double dGodoUseMileage = 0;
            double dGodoShipCharge = 0;

            // Keys without a fixed ccode add mileage and shipping lines, here shipping from
            // totalDeliveryCharge, whereas the order path reads deliveryCharge; fixed-ccode keys
            // get neither line.
            if (_nKeyRow["ccode"].ToString() == "")
            {
                dGodoUseMileage = GMod.ConvertToDouble(dtTable.Rows[0]["useMileage"].ToString());
                if (dGodoUseMileage > 0)
                {
                    iDcode++;
                    System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableSaleDet);
                    if (!ExportToSaleDetail_Etc(iDcode, dtTable.Rows[0], nDetail, nMaster, dbDet, 1, "사용마일리지", dGodoUseMileage * -1, _nRow_Cust))
                    {
                        SaleDelRollBack(_nSLRow, iNewOrderNo, _nKeyRow);
                        return false;
                    }
                }
                // Shipping of 3000 writes a pseudo-line priced 3000 with normal tax.
                dGodoShipCharge = GMod.ConvertToDouble(dtTable.Rows[0]["totalDeliveryCharge"].ToString());
                if (dGodoShipCharge > 0)
                {
                    iDcode++;
                    System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableSaleDet);
                    if (!ExportToSaleDetail_Etc(iDcode, dtTable.Rows[0], nDetail, nMaster, dbDet, 1, "배송비", dGodoShipCharge, _nRow_Cust))
                    {
                        SaleDelRollBack(_nSLRow, iNewOrderNo, _nKeyRow);
                        return false;
                    }
                }
            }

            // The receive row and the link are written after all lines; neither result changes the
            // true return.
            SaveRecv(iNewOrderNo, _nSLRow, destDate, _nRow_Cust, _nKeyRow);
            // InsertGodoSale also clears signup_ing, which ExportToSaleMaster set to 1.
            InsertGodoSale(nMaster, _nSLRow, _nKeyRow);

            return true;
        }

        /// <summary>
        /// Inserts sale_m with deal date, customer, office and a remark built from the memo;
        /// signup_ing is set to 1 here and cleared to 0 by InsertGodoSale once the link is written.
        /// </summary>
        private int ExportToSaleMaster(TableBase _dbMst, System.Data.DataRow _dtRowMst, System.Data.DataRow _nRow_Ord, System.DateTime _destDate, string _sCCode, System.Data.DataRow _dataRowGrid, System.Data.DataRow _nRow)
        {
            string sRemarks = string.Empty;

            _dtRowMst["dealdate"] = _destDate;
            _dtRowMst["ccode"] = _sCCode;
            _dtRowMst["ocode"] = _nRow["ocode"].ToString();
            // input_type ORDER_EXPORT marks sales created from shop orders.
            _dtRowMst["input_type"] = DataInputPath.ORDER_EXPORT;

            // The flag stays 1 from this insert until InsertGodoSale runs.
            _dtRowMst["signup_ing"] = 1;

            sRemarks = _nRow_Ord["orderMemo"].ToString();
            if (sRemarks != "")
            {
                //비고에 대괄호 "[]" 글귀가 있으면 그 안의 값으로 넣고, 없으면 "고도몰5 주문자료"로 생성
                System.Text.RegularExpressions.Match match = Regex.Match(sRemarks, @"\[(.*?)\]");
                // The first bracketed text in the memo is kept as a prefix; memo 'call first [B12]
                // thanks' gives '[B12]' followed by the plain label, and no brackets or an empty
                // memo give the plain label alone.
                if (match.Success)
                {
                    string sRemarks_Bracket = match.Groups[1].Value;
                    sRemarks = "[" + sRemarks_Bracket + "] 고도몰5 주문자료";
                }
                else
                {
                    sRemarks = "고도몰5 주문자료";
                }
            }
            else
            {
                sRemarks = "고도몰5 주문자료";
            }

            _dtRowMst["remarks"] = sRemarks;


            _dtRowMst["data_creator"] = 0;
            _dtRowMst["data_updater"] = 0;

            if (!_dbMst.IsValidInput(TableBase.SaveMode.ADDNEW, _dtRowMst))
            {
                return -1;
            }

            if (!_dbMst.InsertRow(_dtRowMst, true))
            {
                return -1;
            }

            return (int)_dtRowMst["midx"];
        }


        /// <summary>
        /// Writes one sale_d line: shop price when sync_type is 0, with a discount of five shop
        /// fields that leaves out the mileage, order-coupon and deposit shares, otherwise the
        /// customer price list with no discount; quantity is split into boxes and pieces by
        /// packqty.
        /// </summary>
        private bool ExportToSaleDetail(int _saleSeq, System.Data.DataRow _nRow, System.Data.DataRow _dtRowSaleDet, System.Data.DataRow _dtRowSaleMst, TableBase _dbSaleDet, System.Data.DataRow _nRow_Cust, System.DateTime _destDate, System.Data.DataRow _nKeyRow)
        {
            double dQty;
            double dPrice;
            double dSupAmt;
            double dVat;
            double dDc;
            double dTotAmt;

            double dBoxQty = 0;
            double dBowlQty = 0;
            double dPceQty;
            int iPackQty;
            int iBowlPackQty;

            dQty = double.Parse(_nRow["detail_goodsCnt"].ToString());

            // Unlike the order path, a member-ID customer does not force shop prices here.
            if (int.Parse(_nKeyRow["sync_type"].ToString()) == 0)
            {
                dPrice = double.Parse(_nRow["detail_goodsPrice"].ToString()) + double.Parse(_nRow["detail_optionPrice"].ToString());
                // Price 11000, qty 3, goods discount 500 and member discount 500 give tot_amt
                // 33000 − 1000 = 32000.
                dDc = double.Parse(_nRow["detail_goodsDcPrice"].ToString()) + double.Parse(_nRow["detail_memberDcPrice"].ToString()) + double.Parse(_nRow["detail_memberOverlapDcPrice"].ToString()) + double.Parse(_nRow["detail_couponGoodsDcPrice"].ToString()) + double.Parse(_nRow["detail_enuri"].ToString());
                dTotAmt = (dQty * dPrice) - dDc;
            }
            else
            {
                // Price-list mode, same lookup as ExportToOrdDetail.
                double[] dbPrices = this.GetAllPrices(GVar.Db, int.Parse(_nRow["detail_pcode"].ToString()), int.Parse(_nRow_Cust["ocode"].ToString()));
                dPrice = FnPrice.GetCustPrice(GVar.Db, int.Parse(_nRow["detail_pcode"].ToString()), int.Parse(_nRow_Cust["code"].ToString()), TableBase.BizMode.SALE, int.Parse(_nRow_Cust["ocode"].ToString()),
                               _destDate, (int)_nRow_Cust["price_no"], dbPrices[0], dbPrices[1], dbPrices[2], false, false);
                dDc = 0;
                dTotAmt = (dQty * dPrice) - dDc;
            }

            TableBase.TaxType tax_type = (TableBase.TaxType)Convert.ToSByte(_nRow["detail_tax_type"]);
            TableBase.TaxCalculateType taxcal_type = (TableBase.TaxCalculateType)Convert.ToInt32(_nRow_Cust["vattype"]);

            FnPrice.GetPriceAmtVatByTotal(dTotAmt, dQty, tax_type, taxcal_type, out _, out dSupAmt, out dVat);

            // packqty and bowlpackqty come from product_m through GetGodo5TableValid and are
            // parsed as int, so they must be present on each line that reaches here.
            iPackQty = int.Parse(_nRow["packqty"].ToString());
            iBowlPackQty = int.Parse(_nRow["bowlpackqty"].ToString());

            // CalculateQtyToBox splits qty by the pack size into box_qty and pce_qty; bowl_qty is
            // set to 0 here.
            GMod.CalculateQtyToBox(dQty, iPackQty, out dBoxQty, out dPceQty);

            _dtRowSaleDet["midx"] = _dtRowSaleMst["midx"];
            _dtRowSaleDet["seq"] = _saleSeq;

            _dtRowSaleDet["pcode"] = _nRow["detail_pcode"];
            _dtRowSaleDet["pname"] = _nRow["detail_pname"];
            _dtRowSaleDet["pnorm"] = _nRow["detail_pnorm"];
            _dtRowSaleDet["qty"] = dQty;
            _dtRowSaleDet["price"] = dPrice;
            _dtRowSaleDet["sup_amt"] = dSupAmt;
            _dtRowSaleDet["vat"] = dVat;
            _dtRowSaleDet["dc"] = dDc;
            _dtRowSaleDet["tot_amt"] = dTotAmt;
            _dtRowSaleDet["tax_type"] = _nRow["detail_tax_type"];
            _dtRowSaleDet["box_qty"] = dBoxQty;
            _dtRowSaleDet["bowl_qty"] = dBowlQty;
            _dtRowSaleDet["pce_qty"] = dPceQty;
            _dtRowSaleDet["remarks"] = "고도몰5에서 넘어온 자료 [" + _nRow["orderNo"].ToString() + "]";
            // Product lines get scode 1, while the extra lines take the scode passed in.
            _dtRowSaleDet["scode"] = 1;
            _dtRowSaleDet["input_type"] = DataInputPath.ORDER_EXPORT;
            _dtRowSaleDet["shop_type"] = ShopType.GODO5;

            // Delivery fields are copied to each line only with the sale-delivery add-on on; the
            // memo is cut to 100 bytes here against 200 on order masters.
            if (Program.G_AddonSaleDelivery)
            {
                _dtRowSaleDet["consignee_name"] = _nRow["receiverName"].ToString();
                _dtRowSaleDet["consignee_zipcode"] = _nRow["receiverZonecode"].ToString();
                _dtRowSaleDet["consignee_addr_m"] = _nRow["receiverAddress"].ToString();
                _dtRowSaleDet["consignee_addr_d"] = _nRow["receiverAddressSub"].ToString();
                _dtRowSaleDet["consignee_telno"] = _nRow["receiverPhone"].ToString();
                _dtRowSaleDet["consignee_hpno"] = _nRow["receiverCellPhone"].ToString();
                // Same byte cut as in ExportToOrdMaster, at half the length.
                _dtRowSaleDet["transport_msg"] = this.KorPad(_nRow["orderMemo"].ToString(), 100, false).Trim();
                _dtRowSaleDet["tracking_number"] = _nRow["detail_invoiceNo"].ToString(); ;

                int iFreight_Term;

                if (_nRow["deliveryCollectFl"].ToString() == "선불")
                {
                    iFreight_Term = 1;
                }
                else if (_nRow["deliveryCollectFl"].ToString() == "착불")
                {
                    iFreight_Term = 2;
                }
                else
                {
                    iFreight_Term = 0;
                }

                _dtRowSaleDet["freight_term"] = iFreight_Term;

            }

            _dtRowSaleDet["data_creator"] = 0;
            _dtRowSaleDet["data_updater"] = 0;

            if (!_dbSaleDet.IsValidInput(TableBase.SaveMode.ADDNEW, _dtRowSaleDet))
            {
                return false;
            }

            if (!_dbSaleDet.InsertRow(_dtRowSaleDet, _dtRowSaleMst, true, false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sale counterpart of OrdDelRollBack: removes sale_d lines, the emptied sale_m and the
        /// godo5_sale_m link for that midx and key.
        /// </summary>
        private void SaleDelRollBack(System.Data.DataRow _nRow, int _iNidx, System.Data.DataRow _nKeyRow)
        {
            string sSql = string.Empty;
            bool bEmpty = false;
            DataTable dt = null;

            sSql = "SELECT b.midx, b.seq";
            sSql += " FROM sale_m AS a";
            sSql += " INNER JOIN sale_d AS b ON a.midx = b.midx";
            sSql += " WHERE";
            sSql += " b.midx = " + _iNidx.ToString();
            dt = GVar.Db.GetDataTable(sSql, true);

            if (dt == null)
            {
                return;
            }

            if (dt.Rows.Count == 0)
            {
                bEmpty = true;
            }

            SaleMstTable _dbMst = new SaleMstTable(GVar.Db, TableBase.BizMode.SALE);
            SaleDetTable _dbDet = new SaleDetTable(GVar.Db, TableBase.BizMode.SALE);

            if (bEmpty)
            {
                if (GVar.Db.GetRowCount(_dbDet.TableName, "midx = " + _iNidx.ToString()) == 0)
                {
                    _dbMst.DeleteEmptyMaster(_iNidx);
                }

                sSql = "DELETE FROM godo5_sale_m";
                sSql += " WHERE";
                sSql += " midx = " + _iNidx.ToString();
                sSql += " AND g5_kcode = " + _nKeyRow["code"].ToString();
                GVar.Db.ExecuteNonQuerySilent(sSql);
            }
            else
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    _dbDet.DeleteRow(_iNidx.ToString(), dt.Rows[i]["seq"].ToString(), true);
                }

                if (GVar.Db.GetRowCount(_dbDet.TableName, "midx = " + _iNidx.ToString()) == 0)
                {
                    _dbMst.DeleteEmptyMaster(_iNidx);
                }

                sSql = "DELETE FROM godo5_sale_m";
                sSql += " WHERE";
                sSql += " midx = " + _iNidx.ToString();
                sSql += " AND g5_kcode = " + _nKeyRow["code"].ToString();

                GVar.Db.ExecuteNonQuerySilent(sSql);
            }
        }

        /// <summary>
        /// Extra sale line with pcode 1 for mileage (negative) or shipping; the amount is split as
        /// normal tax with the customer's vattype, unlike the zero-VAT extra lines of the order
        /// path.
        /// </summary>
        private bool ExportToSaleDetail_Etc(int _saleSeq, System.Data.DataRow _nRow, System.Data.DataRow _dtRowSaleDet, System.Data.DataRow _dtRowSaleMst, TableBase _dbSaleDet,
                                    int _scode, string _sName, double _dPrice, System.Data.DataRow _nRow_Cust)
        {
            double dQty;
            double dPrice;
            double dSupAmt;
            double dVat;
            double dDc;
            double dTotAmt;
            double dBoxQty = 0;
            double dBowlQty = 0;
            double dPceQty;

            dQty = 1;
            dPrice = _dPrice;
            dDc = 0;

            dTotAmt = (dQty * dPrice) - dDc;

            // Mileage of -2000 is split into a negative supply amount and VAT by the same rule as
            // a positive charge.
            TableBase.TaxType tax_type = TableBase.TaxType.NORMAL_TAX;
            TableBase.TaxCalculateType taxcal_type = (TableBase.TaxCalculateType)Convert.ToInt32(_nRow_Cust["vattype"]);

            FnPrice.GetPriceAmtVatByTotal(dTotAmt, dQty, tax_type, taxcal_type, out _, out dSupAmt, out dVat);

            dPceQty = dQty;

            _dtRowSaleDet["midx"] = _dtRowSaleMst["midx"];
            _dtRowSaleDet["seq"] = _saleSeq;

            _dtRowSaleDet["pcode"] = 1;
            _dtRowSaleDet["pname"] = _sName;
            _dtRowSaleDet["pnorm"] = string.Empty;
            _dtRowSaleDet["qty"] = dQty;
            _dtRowSaleDet["price"] = dPrice;
            _dtRowSaleDet["sup_amt"] = dSupAmt;
            _dtRowSaleDet["vat"] = dVat;
            _dtRowSaleDet["dc"] = dDc;
            _dtRowSaleDet["tot_amt"] = dTotAmt;

            // tax_type 1 goes with the NORMAL_TAX split above.
            _dtRowSaleDet["tax_type"] = 1; 
            _dtRowSaleDet["box_qty"] = dBoxQty;
            _dtRowSaleDet["bowl_qty"] = dBowlQty;
            _dtRowSaleDet["pce_qty"] = dPceQty;

            _dtRowSaleDet["remarks"] = "고도몰5에서 넘어온 자료 [" + _nRow["orderNo"].ToString() + "]";
            // scode is taken from the caller, which passes 1.
            _dtRowSaleDet["scode"] = _scode;
            _dtRowSaleDet["input_type"] = DataInputPath.ORDER_EXPORT;
            _dtRowSaleDet["shop_type"] = ShopType.GODO5;


            if (Program.G_AddonSaleDelivery)
            {
                _dtRowSaleDet["consignee_name"] = _nRow["receiverName"].ToString();
                _dtRowSaleDet["consignee_zipcode"] = _nRow["receiverZonecode"].ToString();
                _dtRowSaleDet["consignee_addr_m"] = _nRow["receiverAddress"].ToString();
                _dtRowSaleDet["consignee_addr_d"] = _nRow["receiverAddressSub"].ToString();
                _dtRowSaleDet["consignee_telno"] = _nRow["receiverPhone"].ToString();
                _dtRowSaleDet["consignee_hpno"] = _nRow["receiverCellPhone"].ToString();
                _dtRowSaleDet["transport_msg"] = this.KorPad(_nRow["orderMemo"].ToString(), 100, false).Trim();
                _dtRowSaleDet["tracking_number"] = _nRow["detail_invoiceNo"].ToString(); ;

                int iFreight_Term = 0;

                if (_nRow["deliveryCollectFl"].ToString() == "선불")
                {
                    iFreight_Term = 1;
                }
                else if (_nRow["deliveryCollectFl"].ToString() == "착불")
                {
                    iFreight_Term = 2;
                }
                else
                {
                    iFreight_Term = 0;
                }

                _dtRowSaleDet["freight_term"] = iFreight_Term;

            }

            _dtRowSaleDet["data_creator"] = 0;
            _dtRowSaleDet["data_updater"] = 0;

            if (!_dbSaleDet.IsValidInput(TableBase.SaveMode.ADDNEW, _dtRowSaleDet))
            {
                return false;
            }

            if (!_dbSaleDet.InsertRow(_dtRowSaleDet, _dtRowSaleMst, true, false))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Creates a receive row settling the sale: the amount is the shop settlePrice when
        /// sync_type is 0, else the sum of tot_amt on the sale's lines. It loads an empty layout,
        /// fills one new row and, once the insert succeeds, posts it to the account through
        /// SetAccount.
        /// </summary>
        private void SaveRecv(int _iSaleKey, System.Data.DataRow nRow, System.DateTime _DestDate, System.Data.DataRow _nRow_Cust, System.Data.DataRow _nKeyRow, int _iCharge_code = 0)
        {
            RecvPayTable dbRecv = new RecvPayTable(GVar.Db);

            DataTable dtTableRecv = null;

            string sSql = string.Empty;
            double dbTotalAmt = 0;

            double dbSavePoint = 0;

            // sync_type 0 takes the amount the customer paid in the shop, so line discounts and
            // shipping are already included.
            if (int.Parse(_nKeyRow["sync_type"].ToString()) == 0)
            {
                dbTotalAmt = double.Parse(nRow["settlePrice"].ToString());
            }
            else
            {
                sSql = "";
                sSql = "SELECT";
                sSql += " IFNULL(SUM(a.tot_amt),0) AS tot_amt "; // 합계
                sSql += " FROM sale_d AS a";
                sSql += " WHERE";
                sSql += " a.midx = " + _iSaleKey.ToString();

                // Price-list mode sums the written lines; a sale with no lines gives 0.
                dbTotalAmt = double.Parse(GVar.Db.ExecuteScalar(sSql, true));
            }

            // The nidx = -1 filter returns no rows, only the column layout for the new receive
            // row.
            sSql = " select  m.nidx, m.dealdate,  m.ocode, m.ccode, c.comp_alias, c.comp_name,  m.amount, m.total, m.dc, m.dealtype,  m.fee, m.subcode, m.submemo,  m.expiredate, m.charge_code,  e3.name as charge_name, m.remarks,  m.dealidx, m.input_type,  m.billnote_code, bi.code as billnote_name,  m.card_code, cc.name as card_name,  m.bankbook_code, bb.name as bank_name,  m.`savepoint`,  m.usepoint,  m.amount + m.dc + m.usepoint as oldtot,  m.usepoint - m.`savepoint` as oldpoint, m.gcode, ct.const_name as const_name, m.accountbook_code, m.data_creator, e2.name as data_creator_name,  m.data_updater, e3.name as data_updater_name,  m.data_updated, m.data_created, c.cur_arrear - c.cur_recvbl as cur_arrear, c.cur_recvbl - c.cur_arrear  as cur_recvbl, m.ret_pair_nidx, m.approvaltype, 0 as vat, '00' as allot, m.changemoney, m.userstype from receive as m  inner join customers as c on m.ccode = c.code  left join employees as e1 on m.data_updater = e1.code  left join employees as e2 on m.data_creator = e2.code  left join employees as e3 on m.charge_code = e3.code  LEFT JOIN billnote as bi ON m.billnote_code = bi.code  LEFT JOIN credit_card as cc on m.card_code = cc.nidx  LEFT JOIN bankbook as bb on m.bankbook_code = bb.nidx  LEFT JOIN constrt as ct ON m.gcode = ct.code  where m.nidx = -1 ";

            dtTableRecv = GVar.Db.GetDataTable(sSql, true, true);

            if (dtTableRecv == null)
            {
                return;
            }

            // GetNewRow adds the single row that every assignment below fills.
            dbRecv.GetNewRow(dtTableRecv);
            dtTableRecv.Rows[0].AcceptChanges();

            System.Data.DataRow nRow_Receipt = dtTableRecv.Rows[0];

            // cur_recvbl is the customer's current receivable minus this amount, from Get_cur;
            // 50000 owed and a 12000 receipt store 38000.
            TableBase.ChangedAssign(nRow_Receipt, "cur_recvbl", Get_cur(_nRow_Cust["code"].ToString(), dbTotalAmt));
            TableBase.ChangedAssign(nRow_Receipt, "ocode", int.Parse(_nRow_Cust["ocode"].ToString()));
            // The receipt date is the shop payment date when present, else the sale date; MySQL's
            // zero datetime text counts as missing.
            if (nRow["paymentDt"] == DBNull.Value || nRow["paymentDt"].ToString() == "0000-00-00 00:00:00")
            {
                TableBase.ChangedAssign(nRow_Receipt, "dealdate", _DestDate);
            }
            else
            {
                TableBase.ChangedAssign(nRow_Receipt, "dealdate", System.Convert.ToDateTime(nRow["paymentDt"].ToString()).ToString("yyyy-MM-dd"));
            }
            TableBase.ChangedAssign(nRow_Receipt, "ccode", int.Parse(_nRow_Cust["code"].ToString()));
            TableBase.ChangedAssign(nRow_Receipt, "gcode", 0);
            TableBase.ChangedAssign(nRow_Receipt, "dealtype", 0);

            // amount and total both take the full sum; dc, usepoint and savepoint stay 0.
            TableBase.ChangedAssign(nRow_Receipt, "amount", dbTotalAmt);

            TableBase.ChangedAssign(nRow_Receipt, "dc", 0);

            TableBase.ChangedAssign(nRow_Receipt, "usepoint", 0);
            TableBase.ChangedAssign(nRow_Receipt, "total", dbTotalAmt);

            TableBase.ChangedAssign(nRow_Receipt, "savepoint", dbSavePoint);

            TableBase.ChangedAssign(nRow_Receipt, "charge_code", _iCharge_code);
            TableBase.ChangedAssign(nRow_Receipt, "remarks", "고도몰4 주문번호 : " + nRow["orderNo"].ToString());
            TableBase.ChangedAssign(nRow_Receipt, "dealidx", _iSaleKey);
            TableBase.ChangedAssign(nRow_Receipt, "input_type", DataInputPath.BASIC);
            TableBase.ChangedAssign(nRow_Receipt, "data_creator", 0);
            TableBase.ChangedAssign(nRow_Receipt, "data_creator_name", "(미지정)");
            TableBase.ChangedAssign(nRow_Receipt, "data_updater", 0);
            TableBase.ChangedAssign(nRow_Receipt, "data_updater_name", "(미지정)");

            // SetAccount runs only after a successful insert.
            if (dbRecv.InsertRow_Biz(nRow_Receipt, true, TableBase.BizMode.SALE, false))
            {
                dbRecv.SetAccount(GVar.Db, dtTableRecv, TableBase.BizMode.SALE, TableBase.SaveMode.ADDNEW, -1);
            }
        }

        /// <summary>
        /// Writes the godo5_sale_m link, mirrors it onto the order row, then sets signup_ing back
        /// to 0 on the sale.
        /// </summary>
        private bool InsertGodoSale(System.Data.DataRow _SaleRow, System.Data.DataRow _GodoRow, System.Data.DataRow _nKeyRow)
        {
            string sSql = string.Empty;

            sSql = "INSERT INTO `godo5_sale_m` (`g5_kcode`, `midx`, `orderNo`) VALUES (";
            sSql += _nKeyRow["code"].ToString();
            sSql += " , " + _SaleRow["midx"]?.ToString();
            sSql += " , '" + GMod.CnvSQLData(_GodoRow["orderNo"]?.ToString()) + "'";
            sSql += ")";

            // A negative return is failure; the flag then stays 1 on the sale.
            if (GVar.Db.ExecuteNonQuerySilent(sSql) < 0)
            {
                return false;
            }

            // The in-memory row is marked linked for the rest of the batch.
            _GodoRow["sale_midx"] = _SaleRow["midx"];
            _GodoRow["sale_trans"] = "처리";

            _GodoRow.AcceptChanges();

            //무조건 감면플래그 해제

            sSql = "UPDATE sale_m AS a SET";
            sSql += " a.signup_ing = 0";
            // data_updated is assigned its own value so it keeps its old value; in MySQL an
            // explicit assignment stops an ON UPDATE timestamp from changing.
            sSql += " , a.data_updated = a.data_updated";
            sSql += " WHERE";
            sSql += " a.midx = " + _SaleRow["midx"]?.ToString();

            GVar.Db.ExecuteNonQuerySilent(sSql);


            return true;
        }

        /// <summary>
        /// Returns buy, sale and base price of a product at one office, or three zeros when no
        /// product_d row exists.
        /// </summary>
        private double[] GetAllPrices(MjLib.DB.Database _db, int _code, int _ocode)
        {
            double[] prices = new double[3];

            string strSql = "SELECT buyprice, saleprice, baseprice FROM product_d WHERE pcode = " + _code.ToString() + " AND ocode = " + _ocode.ToString();
            System.Data.DataRow row = _db.GetDataRow(strSql);

            // The casts need the three columns to come back as double.
            if (row != null)
            {
                prices[0] = (double)row["buyprice"];
                prices[1] = (double)row["saleprice"];
                prices[2] = (double)row["baseprice"];

            }

            return prices;
        }

        /// <summary>
        /// Two steps: find the single godo5_cust mapping for name, member number, member ID and
        /// key, then load that customer with synctype 0. Zero or several mappings, or a customer
        /// row not found exactly once, return null.
        /// </summary>
        private System.Data.DataRow GetGodo5_Cust(System.Data.DataRow _nSLRow, System.Data.DataRow _nRow, bool _bValid = false)
        {
            string sSql = string.Empty;
            int iReturn = -1;
            System.Data.DataTable dtTable = null;
            System.Data.DataRow nRow = null;

            sSql = "SELECT a.ccode FROM godo5_cust AS a WHERE";
            sSql += " a.ordername = '" + GMod.CnvSQLData(_nSLRow["orderName"].ToString()) + "'";
            sSql += " AND a.memno = '" + GMod.CnvSQLData(_nSLRow["memNo"].ToString()) + "'";
            sSql += " AND a.memid = '" + GMod.CnvSQLData(_nSLRow["memId"].ToString()) + "'";
            sSql += " AND a.g5_kcode = " + _nRow["code"].ToString();

            dtTable = GVar.Db.GetDataTable(sSql, true);

            // More than one mapping row is treated like none.
            if (dtTable != null && dtTable.Rows.Count == 1)
            {
                iReturn = int.Parse(dtTable.Rows[0]["ccode"].ToString());
            }

            if (iReturn == -1)
            {
                return null;
            }

            // synctype is a constant 0 in the SELECT; later steps use it to tell this customer
            // source from the member-ID lookup.
            sSql = "SELECT a.code, a.code1, a.ocode, a.comp_name, a.comp_alias, a.vattype, a.sale_price_no as price_no, 0 as synctype FROM customers AS a";
            sSql += " WHERE ";
            sSql += " a.code = " + iReturn.ToString();

            dtTable = GVar.Db.GetDataTable(sSql, true);

            if (dtTable == null)
            {
                return null;
            }

            if (dtTable.Rows.Count == 1)
            {
                nRow = dtTable.Rows[0];
            }

            return nRow;
        }

        /// <summary>
        /// Maps by member ID alone through customers.user_define1 and returns that customer with
        /// synctype 1; a blank member ID or zero or several matches return null.
        /// </summary>
        private System.Data.DataRow GetGodo5_Cust_Allalor(System.Data.DataRow _nSLRow, bool _bValid = false)
        {
            string sSql = string.Empty;
            int iReturn = -1;
            System.Data.DataTable dtTable = null;
            System.Data.DataRow nRow = null;

            // Guest orders without a member ID cannot use this path.
            if (_nSLRow["memId"].ToString() == "")
            {
                return null;
            }

            //회원ID로 매핑된 거래처 찾기
            sSql = "SELECT a.code FROM customers AS a WHERE";
            // Exactly one customer must carry the member ID.
            sSql += " a.user_define1 = '" + GMod.CnvSQLData(_nSLRow["memId"].ToString()) + "'";

            dtTable = GVar.Db.GetDataTable(sSql, true);

            if (dtTable != null && dtTable.Rows.Count == 1)
            {
                iReturn = int.Parse(dtTable.Rows[0]["code"].ToString());
            }

            if (iReturn == -1)
            {
                return null;
            }

            // The constant 1 marks the customer as member-ID mapped, which turns on shop pricing,
            // p2 exception handling and the receive row.
            sSql = "SELECT a.code, a.code1, a.ocode, a.comp_name, a.comp_alias, a.vattype, a.sale_price_no as price_no, 1 as synctype FROM customers AS a";
            sSql += " WHERE ";
            sSql += " a.code = " + iReturn.ToString();

            dtTable = GVar.Db.GetDataTable(sSql, true);

            if (dtTable == null)
            {
                return null;
            }

            if (dtTable.Rows.Count == 1)
            {
                nRow = dtTable.Rows[0];
            }

            return nRow;
        }

        /// <summary>
        /// Loads the key's fixed customer with synctype 0; null unless exactly one row is found.
        /// The code is concatenated unquoted.
        /// </summary>
        private System.Data.DataRow GetGodo5_LinkCust(string _sCcode_Link)
        {
            string sSql = string.Empty;
            System.Data.DataTable dtTable = null;
            System.Data.DataRow nRow = null;

            sSql = "SELECT a.code, a.code1, a.ocode, a.comp_name, a.comp_alias, a.vattype, a.sale_price_no as price_no, 0 as synctype FROM customers AS a";
            sSql += " WHERE ";
            sSql += " a.code = " + _sCcode_Link;

            dtTable = GVar.Db.GetDataTable(sSql, true);

            if (dtTable == null)
            {
                return null;
            }

            if (dtTable.Rows.Count == 1)
            {
                nRow = dtTable.Rows[0];
            }

            return nRow;
        }

        /// <summary>
        /// Fetches the order's detail lines from ModGodo5 and fills detail_pcode, name, spec, tax
        /// type and pack sizes from the product mapping. Lines with a status outside the nine
        /// accepted codes are logged (type 0); p2 lines are excluded for synctype 0 customers and
        /// stored in allalor_except_order, or excluded for synctype 1 customers already stored
        /// there. Returns true if at least one line ended with a detail_pcode.
        /// </summary>
        private bool GetGodo5TableValid(System.Data.DataRow _nSLRow, System.Data.DataRow _nRow, System.Data.DataRow _nRow_Cust, out System.Data.DataTable _dtReturn)
        {
            bool bReturn = false;
            bool bReturn_Search = false;
            string sSql = string.Empty;
            int icnt = 0;
            System.Data.DataTable dtTable_Ord = null;


            _dtReturn = null;

            // The detail search takes only the order number; all other filters are empty.
            _dtReturn = ModGodo5.GodoOrderSearchDetail(_nRow["partner_key"].ToString(), _nRow["api_key"].ToString(),
                                                        _nSLRow["orderNo"].ToString(), "", "", "", "", "", "", "", false);


            if (_dtReturn == null)
            {
                return false;
            }

            if (_dtReturn.Rows.Count == 0)
            {
                return false;
            }

            icnt = 0;
            for (; icnt < _dtReturn.Rows.Count; icnt++)
            {
                System.Data.DataRow nRow_Ord = _dtReturn.Rows[icnt];

                // The same nine status codes as RepairStart_Godo's list.
                if (nRow_Ord["detail_orderStatusCode"].ToString() == "p1"
                || nRow_Ord["detail_orderStatusCode"].ToString() == "g1"
                || nRow_Ord["detail_orderStatusCode"].ToString() == "g2"
                || nRow_Ord["detail_orderStatusCode"].ToString() == "g3"
                || nRow_Ord["detail_orderStatusCode"].ToString() == "g4"
                || nRow_Ord["detail_orderStatusCode"].ToString() == "d1"
                || nRow_Ord["detail_orderStatusCode"].ToString() == "d2"
                || nRow_Ord["detail_orderStatusCode"].ToString() == "s1"
                || nRow_Ord["detail_orderStatusCode"].ToString() == "p2")
                {
                    if (nRow_Ord["detail_orderStatusCode"].ToString() == "p2")
                    {
                        // synctype 0: the p2 line is logged, added to the exception list and
                        // skipped.
                        if (int.Parse(_nRow_Cust["synctype"].ToString()) == 0)
                        {
                            SaveLog(_nSLRow, _nRow, 0, nRow_Ord);

                            InsertExceptOrd(_nSLRow["orderNo"].ToString(), nRow_Ord["detail_sno"].ToString());
                            // 본건 데이터 건너뜀
                            continue;
                        }
                        else
                        {
                            // synctype 1: a p2 line is skipped only if it is already on the
                            // exception list.
                            if (ExceptOrdYn(_nSLRow["orderNo"].ToString(), nRow_Ord["detail_sno"].ToString()))
                            {
                                SaveLog(_nSLRow, _nRow, 3, nRow_Ord);
                                // 본건 데이터 건너뜀
                                continue;
                            }
                        }
                    }

                    bReturn_Search = false;
                    dtTable_Ord = null;

                    sSql = string.Empty;
                    //돌리고 그나마 못찾은 상품은 혹시나 일반상품일수 있으므로 로그 남기지 않은 채로 쿼리날 예정
                    sSql = "SELECT b.code, b.code1, b.name, b.norm, b.tax_yn, b.code2, b.packqty, b.bowlpackqty FROM godo5_prod AS a";
                    sSql += " INNER JOIN product_m AS b ON a.pcode = b.code";
                    sSql += " WHERE";
                    sSql += " a.g5_kcode = " + _nRow["code"].ToString();
                    sSql += " AND a.g5_pmcode = '" + GMod.CnvSQLData(nRow_Ord["detail_goodsNo"].ToString()) + "'";

                    // The option filter is added only for a real option number.
                    if (nRow_Ord["detail_optionSno"].ToString() != "0")
                    {
                        sSql += " AND a.g5_pdcode = '" + GMod.CnvSQLData(nRow_Ord["detail_optionSno"].ToString()) + "'";
                    }

                    dtTable_Ord = GVar.Db.GetDataTable(sSql, true);

                    if (dtTable_Ord == null)
                    {
                        bReturn_Search = true;
                    }
                    else if (dtTable_Ord.Rows.Count == 0)
                    {
                        bReturn_Search = true;
                    }

                    // Second try, by goodsCd with the same option rule.
                    if (bReturn_Search)
                    {
                        dtTable_Ord = null;

                        sSql = string.Empty;
                        //돌리고 그나마 못찾은 상품은 혹시나 일반상품일수 있으므로 로그 남기지 않은 채로 쿼리날 예정
                        sSql = "SELECT b.code, b.code1, b.name, b.norm, b.tax_yn, b.code2, b.packqty, b.bowlpackqty FROM godo5_prod AS a";
                        sSql += " INNER JOIN product_m AS b ON a.pcode = b.code";
                        sSql += " WHERE";
                        sSql += " a.g5_kcode = " + _nRow["code"].ToString();
                        sSql += " AND a.g5_pmcode = '" + GMod.CnvSQLData(nRow_Ord["detail_goodsCd"].ToString()) + "'";

                        if (nRow_Ord["detail_optionSno"].ToString() != "0")
                        {
                            sSql += " AND a.g5_pdcode = '" + GMod.CnvSQLData(nRow_Ord["detail_optionSno"].ToString()) + "'";
                        }

                        dtTable_Ord = GVar.Db.GetDataTable(sSql, true);
                        bReturn_Search = false;
                    }

                    if (dtTable_Ord == null)
                    {
                        bReturn_Search = true;
                    }
                    else if (dtTable_Ord.Rows.Count == 0)
                    {
                        bReturn_Search = true;
                    }

                    // Third try, goodsNo without any option filter.
                    if (bReturn_Search)
                    {
                        dtTable_Ord = null;

                        sSql = string.Empty;
                        //돌리고 그나마 못찾은 상품은 혹시나 일반상품일수 있으므로 로그 남기지 않은 채로 쿼리날 예정
                        sSql = "SELECT b.code, b.code1, b.name, b.norm, b.tax_yn, b.code2, b.packqty, b.bowlpackqty FROM godo5_prod AS a";
                        sSql += " INNER JOIN product_m AS b ON a.pcode = b.code";
                        sSql += " WHERE";
                        sSql += " a.g5_kcode = " + _nRow["code"].ToString();
                        sSql += " AND a.g5_pmcode = '" + GMod.CnvSQLData(nRow_Ord["detail_goodsNo"].ToString()) + "'";
                        dtTable_Ord = GVar.Db.GetDataTable(sSql, true);
                        bReturn_Search = false;
                    }

                    if (dtTable_Ord == null)
                    {
                        bReturn_Search = true;
                    }
                    else if (dtTable_Ord.Rows.Count == 0)
                    {
                        bReturn_Search = true;
                    }

                    // Last try, goodsCd without an option filter.
                    if (bReturn_Search)
                    {
                        dtTable_Ord = null;
                        sSql = string.Empty;
                        //돌리고 그나마 못찾은 상품은 혹시나 일반상품일수 있으므로 로그 남기지 않은 채로 쿼리날 예정
                        sSql = "SELECT b.code, b.code1, b.name, b.norm, b.tax_yn, b.code2, b.packqty, b.bowlpackqty FROM godo5_prod AS a";
                        sSql += " INNER JOIN product_m AS b ON a.pcode = b.code";
                        sSql += " WHERE";
                        sSql += " a.g5_kcode = " + _nRow["code"].ToString();
                        sSql += " AND a.g5_pmcode = '" + GMod.CnvSQLData(nRow_Ord["detail_goodsCd"].ToString()) + "'";

                        dtTable_Ord = GVar.Db.GetDataTable(sSql, true);
                    }

                    // Lines whose detail_type is the regular-product value need exactly one mapped
                    // product; otherwise they are logged as type 2 and left without detail_pcode,
                    // so they are not written.
                    if (nRow_Ord["detail_type"].ToString() == "일반상품")
                    {
                        if (dtTable_Ord == null)
                        {
                            SaveLog(_nSLRow, _nRow, 2, nRow_Ord);
                        }
                        else if (dtTable_Ord.Rows.Count != 1)
                        {
                            SaveLog(_nSLRow, _nRow, 2, nRow_Ord);
                        }
                        else
                        {
                            nRow_Ord["detail_pcode"] = dtTable_Ord.Rows[0]["code"].ToString();
                            nRow_Ord["detail_pname"] = dtTable_Ord.Rows[0]["name"].ToString();
                            nRow_Ord["detail_pnorm"] = dtTable_Ord.Rows[0]["norm"].ToString();
                            nRow_Ord["detail_tax_type"] = dtTable_Ord.Rows[0]["tax_yn"].ToString();

                            nRow_Ord["packqty"] = dtTable_Ord.Rows[0]["packqty"].ToString();
                            nRow_Ord["bowlpackqty"] = dtTable_Ord.Rows[0]["bowlpackqty"].ToString();

                            nRow_Ord.AcceptChanges();
                        }
                    }
                    else
                    {
                        //상품명은 보여지는조건만 되면 됨,
                        if (dtTable_Ord == null)
                        {
                            // Other detail types with no match or several matches become pcode 1
                            // carrying the shop's goods and option names, so they still produce a
                            // line.
                            nRow_Ord["detail_pcode"] = 1;
                            nRow_Ord["detail_pname"] = nRow_Ord["detail_goodsNm"].ToString();
                            nRow_Ord["detail_pnorm"] = nRow_Ord["detail_optionNm"].ToString();
                            nRow_Ord.AcceptChanges();
                        }
                        else if (dtTable_Ord.Rows.Count == 1)
                        {
                            // A single match fills the line from product_m as for regular
                            // products.
                            nRow_Ord["detail_pcode"] = dtTable_Ord.Rows[0]["code"].ToString();
                            nRow_Ord["detail_pname"] = dtTable_Ord.Rows[0]["name"].ToString();
                            nRow_Ord["detail_pnorm"] = dtTable_Ord.Rows[0]["norm"].ToString();
                            nRow_Ord["detail_tax_type"] = dtTable_Ord.Rows[0]["tax_yn"].ToString();

                            nRow_Ord["packqty"] = dtTable_Ord.Rows[0]["packqty"].ToString();
                            nRow_Ord["bowlpackqty"] = dtTable_Ord.Rows[0]["bowlpackqty"].ToString();

                            nRow_Ord.AcceptChanges();
                        }
                        else
                        {
                            nRow_Ord["detail_pcode"] = 1;
                            nRow_Ord["detail_pname"] = nRow_Ord["detail_goodsNm"].ToString();
                            nRow_Ord["detail_pnorm"] = nRow_Ord["detail_optionNm"].ToString();
                            nRow_Ord.AcceptChanges();
                        }
                    }
                }
                else
                {
                    //다른건은 loglist로 쌓기
                    SaveLog(_nSLRow, _nRow, 0, nRow_Ord);
                }
            }

            // Only lines carrying detail_pcode are written later; this scan decides whether any
            // exist.
            icnt = 0;
            while (icnt < _dtReturn.Rows.Count)
            {
                if (_dtReturn.Rows[icnt]["detail_pcode"].ToString() != "")
                {
                    bReturn = true;
                    break;
                }

                icnt++;
            }

            return bReturn;
        }

        /// <summary>
        /// Writes one melsavia_real_log entry per key, day, order number and type; an existing
        /// entry with the same four values suppresses a repeat, so each issue is logged at most
        /// once a day. Exceptions are caught and dropped.
        /// </summary>
        private void SaveLog(System.Data.DataRow _nOrdRow, System.Data.DataRow _nRow, int _iType, System.Data.DataRow _nProdRow = null)
        {
            string sSql = string.Empty;
            string sRemarks = string.Empty;

            try
            {
                // The count is taken against G_Today, so a new day logs the same issue again.
                sSql = "SELECT COUNT(*) AS cnt FROM melsavia_real_log AS a";
                sSql += " WHERE";
                sSql += " a.g5_kcode = " + _nRow["code"].ToString();
                sSql += " AND a.dealdate = '" + Program.G_Today + "'";
                sSql += " AND a.orderno = '" + GMod.CnvSQLData(_nOrdRow["orderNo"].ToString()) + "'";
                sSql += " AND a.inttype = " + _iType.ToString();

                if (int.Parse(GVar.Db.ExecuteScalar(sSql, false)) == 0)
                {
                    // Types: 0 status not handled, 1 no customer mapping, 2 no product mapping, 3
                    // excluded p2 line, 4 already transferred. Types 0, 2 and 3 read detail_sno
                    // from _nProdRow, so they need that argument.
                    switch (_iType)
                    {
                        case 0:
                            sRemarks = "주문번호: [" + _nOrdRow["orderNo"].ToString() + "], 상세주문번호 : [" + _nProdRow["detail_sno"].ToString() + "]는 자료를 처리할 주문상태가 아닙니다.처리가능주문상태 : 결제완료, 상품준비중, 구매발주, 상품입고, 상품출고, 배송중, 배송완료, 구매확정";
                            break;
                        case 1:
                            sRemarks = "주문자명: [" + _nOrdRow["ordername"]?.ToString() + "]에 대한 거래처를 설정하지 않았습니다.";
                            break;
                        case 2:
                            sRemarks = "주문번호: [" + _nOrdRow["orderNo"].ToString() + "], 상세주문번호 : [" + _nProdRow["detail_sno"].ToString() + "]에 매핑상품이 없기때문에 해당 상품은 건너뜁니다.";
                            break;
                        case 3:
                            sRemarks = "주문번호: [" + _nOrdRow["orderNo"].ToString() + "], 상세주문번호 : [" + _nProdRow["detail_sno"].ToString() + "]는 자료는 수집에서 제외되었습니다※ 수집시점에 [외상결제+회원ID미매핑]건은 계속수집제외";
                            break;

                        //매출이 넘어간 건이 또 발견될시 실행로그에 무조건 남김
                        case 4:
                            sRemarks = "주문번호: [" + _nOrdRow["orderNo"]?.ToString() + "]는 이미 매출처리 된 주문번호 입니다.";
                            break;
                    }

                     //이력 저장
                    sSql = "";
                    // Both the order number and the remark pass through CnvSQLData.
                    sSql = "INSERT INTO melsavia_real_log (g5_kcode, dealdate, orderno, inttype, remarks)";
                    sSql += " VALUES (";
                    sSql += " " + _nRow["code"].ToString();
                    sSql += ", '" + Program.G_Today + "'";
                    sSql += ", '" + GMod.CnvSQLData(_nOrdRow["orderNo"].ToString()) + "'";
                    sSql += ", " + _iType.ToString();
                    sSql += ", '" + GMod.CnvSQLData(sRemarks) + "'";
                    sSql += " )";

                    GVar.Db.ExecuteNonQuerySilent(sSql);
                }
            }
            catch (Exception ex)
            {
                // The exception text is kept only in the local variable.
                sRemarks = ex.Message.ToString();
            }
        }

        /// <summary>
        /// Hourly counter in melsavia_collect_log per key, day and hour. Type 0 sets c_cnt to the
        /// collected count, inserting the row if needed; type 1 sets o_cnt to the day's highest
        /// o_cnt plus the new transfers, but only when a row for this hour exists.
        /// </summary>
        private void SaveCollect(System.Data.DataRow _nRow, double _dCnt, int _iType)
        {
            //고도몰수집자동실행
            string sSql = string.Empty;
            string sErrRemark = string.Empty;
            double dCountNow = 0;
            int iHour = 0;
            System.Data.DataTable dtTable = null;

            // The local hour, 0 to 23, is the time_c bucket.
            iHour = int.Parse(System.DateTime.Now.ToString("HH"));

            try
            {
                // At most one row per key, day and hour is expected; only the first is updated.
                sSql = "SELECT a.code FROM melsavia_collect_log AS a";
                sSql += " WHERE";
                sSql += " a.g5_kcode = " + _nRow["code"].ToString();
                sSql += " AND a.time_c = " + iHour.ToString();
                sSql += " AND a.dealdate = '" + Program.G_Today + "'";
                dtTable = GVar.Db.GetDataTable(sSql, true);


                if (dtTable == null)
                {
                    return;
                }

                if (dtTable.Rows.Count == 0)
                {
                    // Type 1 with no row for the current hour writes nothing.
                    if (_iType == 0)
                    {
                        //이력 저장
                        sSql = "";
                        sSql = "INSERT INTO melsavia_collect_log (g5_kcode, dealdate, time_c, c_cnt)";
                        sSql += " VALUES (";
                        sSql += " " + _nRow["code"].ToString();
                        sSql += ", '" + Program.G_Today + "'";
                        sSql += ", " + iHour.ToString();
                        sSql += ", " + _dCnt.ToString();
                        sSql += " )";

                        GVar.Db.ExecuteNonQuerySilent(sSql);
                    }
                }
                else
                {
                    // Type 0 overwrites c_cnt with the latest count for this status rather than
                    // adding to it.
                    if (_iType == 0)
                    {
                        //이력 저장
                        sSql = "";
                        sSql += "UPDATE melsavia_collect_log SET";
                        sSql += " c_cnt = " + _dCnt.ToString();
                        sSql += " WHERE";
                        sSql += " code = " + dtTable.Rows[0]["code"]?.ToString();

                        GVar.Db.ExecuteNonQuerySilent(sSql);
                    }
                    else
                    {
                        sSql = "";
                        // Running daily total: earlier hours holding 4 and 6 with 3 new transfers
                        // make this hour's row 9.
                        sSql += "SELECT IFNULL(MAX(o_cnt),0) AS o_cnt FROM melsavia_collect_log AS a";
                        sSql += " WHERE";
                        sSql += " a.g5_kcode = " + _nRow["code"].ToString();
                        sSql += " AND a.dealdate = '" + Program.G_Today + "'";

                        // MAX over the day, not the sum, carries the total forward from hour to
                        // hour.
                        dCountNow = double.Parse(GVar.Db.ExecuteScalar(sSql, true));
                        dCountNow = dCountNow + _dCnt;

                        //이력 저장
                        sSql = "";
                        sSql += "UPDATE melsavia_collect_log SET";
                        sSql += " o_cnt = " + dCountNow.ToString();
                        sSql += " WHERE";
                        sSql += " code = " + dtTable.Rows[0]["code"]?.ToString();

                        GVar.Db.ExecuteNonQuerySilent(sSql);
                    }
                }

            }
            catch (Exception ex)
            {
                string strMsg = ex.Message.ToString();
            }
        }

        /// <summary>
        /// True only when the merge option is exactly '1'; a missing row is created as '0', and a
        /// failed query gives false.
        /// </summary>
        private bool CheckOrdCopyYn()
        {
            bool bCopyYn_Check = false;
            string sSql = string.Empty;
            DataTable dt = null;

            sSql = "SELECT optvalue FROM options AS a WHERE a.optname = '현동자동통합수집여부'";
            dt = GVar.Db.GetDataTable(sSql, true);

            if (dt == null) return bCopyYn_Check;

            if (dt.Rows.Count == 0)
            {
                GVar.Db.ExecuteNonQuerySilent("INSERT INTO options (optname, optvalue) VALUES('현동자동통합수집여부', '0')");
                dt = null;
                return bCopyYn_Check;
            }

            // Any value other than '1' leaves merging off.
            if (dt.Rows[0]["optvalue"].ToString() == "1")
            {
                dt = null;
                bCopyYn_Check = true;
            }

            return bCopyYn_Check;
        }


        /// <summary>
        /// Merges a just-created order into an earlier open order for the same customer and
        /// recipient: reads the new order's lines, finds candidates from the same or previous day
        /// with the same name, zip and address that are unprinted and came from the shop, picks one
        /// through GetOrderCopy, copies each line there with DataRowCopy, repoints the godo5_ord_m
        /// link and deletes the emptied source. If a copy fails, the lines already moved are put
        /// back through midx_rollback and seq_rollback.
        /// </summary>
        private void OrderCopyT(int _iMidx, System.Data.DataRow _GodoRow, System.Data.DataRow _nKeyRow)
        {
            string sSql = string.Empty;
            string sCopy_Midx = string.Empty;
            System.Data.DataTable dtTable = null;
            System.Data.DataTable dtTable_List = null;

            //앞서 돌린 주문데이터를 읽어서 수령인, 우편, 등급, 일자 같으면 하나로 묶기

            sSql = "SELECT";
            sSql += " b.midx, b.seq,";
            sSql += " a.orddate, a.ccode, a.consignee_name,";
            sSql += " a.consignee_zipcode, a.consignee_addr_m, a.consignee_addr_d, b.qty, p.ordersum_except";
            sSql += " FROM sale_ord_m AS a";
            sSql += " INNER JOIN sale_ord_d AS b ON a.midx = b.midx";
            sSql += " INNER JOIN product_m AS p ON b.pcode = p.code";
            sSql += " WHERE";
            sSql += " a.midx = " + _iMidx.ToString();
            // Orders with no recipient name, or with every address field empty, are never merged.
            sSql += " AND (a.consignee_name <> '' AND CONCAT(a.consignee_zipcode, a.consignee_zipcode, a.consignee_addr_m, a.consignee_addr_d) <> '')";
            sSql += " ORDER BY b.seq";

            dtTable = GVar.Db.GetDataTable(sSql, true);

            if (dtTable == null)
            {
                return;
            }

            if (dtTable.Rows.Count == 0)
            {
                return;
            }

            //음수 수량건이 있다면 취소
            if (dtTable.Select(" qty < 0 ").Length != 0) { return; }

            //묶음 처리 예외 상품이 있다면 중지
            if (dtTable.Select(" ordersum_except = 1 ").Length != 0) { return; }

            // Every line shares the master's fields, so row 0 supplies the matching keys.
            int iMidx = (int)dtTable.Rows[0]["midx"];
            int iCcode = (int)dtTable.Rows[0]["ccode"];
            string sOrddate = System.Convert.ToDateTime(dtTable.Rows[0]["orddate"].ToString()).ToString("yyyy-MM-dd");
            string sConsigneeName = dtTable.Rows[0]["consignee_name"].ToString();
            string sConsigneeZipcode = dtTable.Rows[0]["consignee_zipcode"].ToString();
            string sConsigneeAddrM = dtTable.Rows[0]["consignee_addr_m"].ToString();
            string sConsigneeAddrD = dtTable.Rows[0]["consignee_addr_d"].ToString();

            sSql = "SELECT a.midx FROM sale_ord_m AS a ";
            sSql += " INNER JOIN sale_ord_d AS b ON a.midx = b.midx";
            sSql += " WHERE 1 = 1";
            sSql += string.Format(" AND a.midx <> {0}", iMidx);
            sSql += string.Format(" AND a.ccode = {0}", iCcode);
            // The window is the order date and the day before it; an order on the 10th matches
            // candidates dated the 9th or 10th.
            sSql += string.Format(" AND a.orddate between ADDDATE('{0}',-1) AND '{1}'", sOrddate, sOrddate);
            sSql += string.Format(" AND a.consignee_name = '{0}'", GMod.CnvSQLData(sConsigneeName));
            sSql += string.Format(" AND a.consignee_zipcode = '{0}'", GMod.CnvSQLData(sConsigneeZipcode));
            sSql += string.Format(" AND a.consignee_addr_m = '{0}'", GMod.CnvSQLData(sConsigneeAddrM));
            sSql += string.Format(" AND a.consignee_addr_d = '{0}'", GMod.CnvSQLData(sConsigneeAddrD));


            //출력물이 인쇄된 건은 재취합 되지 않음
            sSql += " AND a.print_moto_yn = 0 ";

            // Only candidates with lines from this shop's import qualify, and only masters whose
            // print flag is 0.
            sSql += " AND b.godo5_orderno_mast <> ''";

            sSql += " GROUP BY a.midx";
            // Newest candidate first, so GetOrderCopy prefers the latest order.
            sSql += " ORDER BY a.midx desc";

            dtTable_List = GVar.Db.GetDataTable(sSql, true);
            if (dtTable_List == null)
            {
                return;
            }

            if (dtTable_List.Rows.Count == 0)
            {
                return;
            }

            // An empty result means no candidate passed the line checks.
            sCopy_Midx = GetOrderCopy(dtTable_List);

            if (sCopy_Midx == "")
            {
                return;
            }

            // Cleared by the first failed copy; the loop stops there.
            bool bCopyOkYn = true;

            SaleOrderMstTable MainTable_Mst = new SaleOrderMstTable(GVar.Db);
            SaleOrderDetTable MainTable_Det = new SaleOrderDetTable(GVar.Db);

            for (int i = 0; i < dtTable.Rows.Count; i++)
            {
                DataRow dataRowGrid = dtTable.Rows[i];

                // The rollback branch below assumes each copied line now sits under sCopy_Midx
                // with its old midx and seq in midx_rollback and seq_rollback.
                if (!MainTable_Det.DataRowCopy(sCopy_Midx, dataRowGrid))
                {
                    bCopyOkYn = false;
                    break;
                }
            }

            if (bCopyOkYn)
            {
                // The link now points at the merged order, so later link checks still find the
                // shop order.
                sSql = "UPDATE godo5_ord_m AS a";
                sSql += " SET";
                sSql += " a.midx = " + sCopy_Midx;
                sSql += " WHERE";
                sSql += " a.g5_kcode = " + _nKeyRow["code"].ToString();
                sSql += " AND a.midx = " + _iMidx.ToString();
                sSql += " AND a.orderNo = '" + GMod.CnvSQLData(_GodoRow["orderNo"].ToString()) + "'";

                GVar.Db.ExecuteNonQuerySilent(sSql);

                //최종 내부 주문건 체크함수

                if (GVar.Db.GetRowCount("sale_ord_d", "midx = " + _iMidx.ToString()) == 0)
                {
                    // The source master is deleted only when no lines remain under it.
                    MainTable_Mst.DeleteEmptyMaster(_iMidx);
                    return;
                }
            }
            else
            {
                // Lines already copied are moved back to the source order with their remarks
                // cleared; then the rollback columns on the source lines are zeroed.
                sSql = "UPDATE sale_ord_d AS a SET";
                sSql += " a.midx = a.midx_rollback";
                sSql += " , a.seq = a.seq_rollback";
                sSql += " , a.remarks = ''";
                sSql += " WHERE";
                sSql += " a.midx = " + sCopy_Midx;
                sSql += " AND a.midx_rollback = " + _iMidx.ToString();

                if (GVar.Db.ExecuteNonQuerySilent(sSql) > 0)
                {
                    // Runs only when some lines were actually moved back.
                    sSql = "UPDATE sale_ord_d AS a SET";
                    sSql += " a.midx_rollback = 0";
                    sSql += " , a.seq_rollback = 0";
                    sSql += " WHERE";
                    sSql += " a.midx = " + _iMidx.ToString();

                    GVar.Db.ExecuteNonQuerySilent(sSql);
                }
            }
        }

        /// <summary>
        /// Returns the first candidate midx, newest first, whose lines all allow merging, or an
        /// empty string. A candidate is rejected when any line has |qty| ≤ |out_tot_qty| with a
        /// non-zero delivery_qty, a negative qty, a printed picking list, or a product excluded
        /// from merging; candidates whose line query fails or is empty are passed over.
        /// </summary>
        private string GetOrderCopy(System.Data.DataTable _dtTable)
        {
            string sReturn = "";
            string strSql = string.Empty;
            System.Data.DataTable dtCheck = null;

            bool bBreakYn = false;

            double dbqty = 0;
            double dbout_tot_qty = 0;
            double dbdelivery_qty = 0;

            foreach (System.Data.DataRow nRow in _dtTable.Rows)
            {
                dtCheck = null;
                strSql = "SELECT b.qty, b.godo5_orderno_mast, b.picking_printyn, p.ordersum_except, b.out_tot_qty, b.delivery_qty";
                strSql += " FROM sale_ord_m AS a";
                strSql += " INNER JOIN sale_ord_d AS b ON a.midx = b.midx";
                strSql += " INNER JOIN product_m AS p ON b.pcode = p.code";
                strSql += " WHERE";
                strSql += " a.midx = " + nRow["midx"].ToString();
                strSql += " ORDER BY b.seq";

                dtCheck = GVar.Db.GetDataTable(strSql, true);

                if (dtCheck != null && dtCheck.Rows.Count > 0)
                {
                    bBreakYn = false;

                    foreach (System.Data.DataRow rowG in dtCheck.Rows)
                    {
                        // qty 5, out_tot_qty 5 and delivery_qty 5 reject the candidate; qty 5 with
                        // out_tot_qty 2 passes this test.
                        dbqty = double.Parse(rowG["qty"].ToString());
                        dbout_tot_qty = double.Parse(rowG["out_tot_qty"].ToString());
                        dbdelivery_qty = double.Parse(rowG["delivery_qty"].ToString());

                        // qty <= out_tot_qty 이고, delivery_qty != 0이면 공백으로 생성
                        if (Math.Abs(dbqty) <= Math.Abs(dbout_tot_qty) && dbdelivery_qty != 0) 
                        {
                            bBreakYn = true;
                            break;
                        }

                        // A negative quantity on any line rejects the candidate.
                        if (double.Parse(rowG["qty"].ToString()) < 0)
                        {
                            bBreakYn = true;
                            break;
                        }

                        // Any non-zero print count rejects the candidate.
                        if (int.Parse(rowG["picking_printyn"].ToString()) > 0) //출력된 모든 건의 경우 제완료로직이 타므로 체크
                        {
                            bBreakYn = true;
                            break;
                        }

                        // ordersum_except is compared as the text 'True', the ToString of a
                        // boolean column.
                        if (rowG["ordersum_except"].ToString() == "True")
                        {
                            bBreakYn = true;
                            break;
                        }
                    }

                    // Only a candidate whose every line passed is chosen.
                    if (!bBreakYn)
                    {
                        sReturn = nRow["midx"].ToString();
                    }

                    // The search stops at the first accepted candidate.
                    if (sReturn != "")
                    {
                        break;
                    }
                }
            }

            return sReturn;
        }

        #endregion

        #region "카페24 Task"

        /// <summary>
        /// Loads cafe24_key rows into m_DtTable_Api_Cafe24; the Cafe24 paths identify a shop by
        /// shop_no, while the add-on and promotion lookups use code.
        /// </summary>
        private void SetApiCodeSetting_Cafe()
        {
            m_DtTable_Api_Cafe24 = null;
            string sSql = string.Empty;

            // Token columns are loaded with the rest, though login goes through RequestLoginCafe24
            // with shop_no.
            sSql = "SELECT a.code, a.shop_no, a.name, a.mall_id, a.redirect, a.client_id, a.secret_key,";
            sSql += " a.accesstoken, a.refreshtoken, a.expires_at, a.refresh_expires_at, ";
            sSql += " a.ocode, a.ccode, a.sync_type ";
            sSql += " FROM cafe24_key AS a";

            m_DtTable_Api_Cafe24 = GVar.Db.GetDataTable(sSql, true);
        }

        /// <summary>
        /// Cafe24 counterpart of RepairStart_Godo: for each key it logs in with RequestLoginCafe24
        /// for its shop_no and, if that succeeds, searches each of eight status codes; a failed
        /// login posts two messages and skips that key.
        /// </summary>
        private void RepairStart_Cafe24()
        {
            MsgRun_Last("카페24 주문 수집중");
            //iTemp는 돌아가는 Index
            int iTemp = 0;
            int iTemp_2 = 0;

            // Eight codes, the same list GetCafe24TableValid accepts for detail lines.
            string[] arrOrderStatuses = { "N10", "N20", "N21", "N22", "N30", "N40", "N50", "E40" };

            iTemp = 0;
            // No null check; m_DtTable_Api_Cafe24 must be loaded before this runs.
            while (iTemp < m_DtTable_Api_Cafe24.Rows.Count)
            {
                System.Data.DataRow nRow = m_DtTable_Api_Cafe24.Rows[iTemp];

                // Login happens per key on every pass, before any search for that key.
                if (!(m_modCafe24.RequestLoginCafe24(GVar.Db, int.Parse(nRow["shop_no"].ToString()))))
                {
                    MsgRun("카페24사이트[" + nRow["name"].ToString() + "] 인증정보 오류");
                    MsgRun("토큰 유효기간 및 토큰생성여부를 확인하여 주십시오.");
                }
                else
                {
                    iTemp_2 = 0;
                    while (iTemp_2 < arrOrderStatuses.Length)
                    {
                        //카페24 주문수집
                        GetCafe24Refresh(nRow, arrOrderStatuses[iTemp_2]);

                        iTemp_2++;
                    }
                }

                iTemp++;
            }

            GVar.logGlobal.WriteLineConsole("고도몰 주문 수집시작");
        }

        /// <summary>
        /// Same flow as GetGodo5Refresh through m_modCafe24, without the seven-o'clock shift;
        /// transfer builds order records through OrdTrans_Cafe24.
        /// </summary>
        private void GetCafe24Refresh(System.Data.DataRow _nRow, string _sOrderStatus)
        {
            string sPgmID = string.Empty;
            string sSql = string.Empty;
            string sCafe24Code = _nRow["shop_no"].ToString();
            string sCompanyName = _nRow["name"].ToString();
            int iOcode = int.Parse(_nRow["ocode"].ToString());
            int iSyncType = int.Parse(_nRow["sync_type"].ToString());

            int iStoreCd = 0;

            //G_GetType = order, claim
            string sGetType = "order";

            //G_Date_Start = 수집시작일자 Ymd
            string sDate_Start = Program.G_Today_Bf;
            //G_Date_End = 수집종료일자 Ymd
            string sDate_End = Program.G_Today;

            //G_OrderCode = 주문번호(+2년월일 8자리). 다건은 || 구분으로 전송 ex) G_OrderCode=2016110103231||2016110289452222
            string sOrderCode = string.Empty;
            //G_OrderStatus = 주문상태코드. 다건은 |로 구분. g2|g3|g4…
            string sOrderStatus = _sOrderStatus;
            //G_GoodsNo = 상품코드. 다건은 , 구분
            string sGoodsNo = string.Empty;
            //G_PaymentDt = 결제일[pay IN (11,13) 상태의 주문 건 검색] Ymd
            string sPaymentDt = string.Empty;
            //G_GoodsMuleYn = 실물상품만 보기 없이 전송 안함 (실물상품만 recv 필요케이스) y
            string sGoodsMuleYn = string.Empty;
            //G_MemberNo = 개별회원 주문내역. 모든상태 주문내역 포함. 숫자만
            string sMemberNo = string.Empty;

            System.Data.DataTable dtReturn = null;

            // Same warehouse lookup as the Godo path; -1 skips this status.
            sSql = "SELECT IFNULL(MIN(scode), -1) AS scode FROM office_x_storehouse AS a WHERE a.ocode = " + iOcode.ToString();
            iStoreCd = int.Parse(GVar.Db.ExecuteScalar(sSql, true));
            if (iStoreCd == -1)
            {
                return;
            }

            // The search gets the Db handle instead of key strings, after RequestLoginCafe24 ran
            // for this key in RepairStart_Cafe24.
            dtReturn = m_modCafe24.Cafe24OrderSearchTotal(GVar.Db,  sGetType, sDate_Start, sDate_End, sOrderCode, sOrderStatus, sGoodsNo, sPaymentDt, sMemberNo, true);

            if (dtReturn != null && dtReturn.Rows.Count > 0)
            {
                for (int i = 0; i < dtReturn.Rows.Count; i++)
                {
                    System.Data.DataRow nRow = dtReturn.Rows[i];
                    CheckSyncMain_Cafe24(nRow, sCafe24Code);
                }

                dtReturn.AcceptChanges();

                string sMsg = "사이트명 [ " + sCompanyName + "] : " + dtReturn.Rows.Count.ToString() + "건[금일누적]의 주문자료 수집처리";

                MsgRun(sMsg);

                //로그 남기기
                SaveCollect_Cafe24(_nRow, dtReturn.Rows.Count, 0);

                // The same transfer switch gates the Cafe24 path.
                if (OrderSyncClose())
                {
                    MsgRun("카페24 주문동기화 실시..");
                    OrdTrans_Cafe24(dtReturn, _nRow, iStoreCd, _sOrderStatus);
                }
            }
        }

        /// <summary>
        /// Runs both Cafe24 link lookups for one order row.
        /// </summary>
        private void CheckSyncMain_Cafe24(System.Data.DataRow _nRow, string _sCafe24Code)
        {
            CheckSyncSale_Cafe(_nRow, _sCafe24Code);
            CheckSyncOrd_Cafe(_nRow, _sCafe24Code);
        }

        /// <summary>
        /// Looks up cafe24_sale_m by order_id and c24_kcode, which holds shop_no; a match stores
        /// midx in sale_midx.
        /// </summary>
        private void CheckSyncSale_Cafe(System.Data.DataRow _nRow, string _sCafe24Code)
        {
            string sSql = string.Empty;
            DataTable dtTable = null;

            sSql = "SELECT a.midx";
            sSql += " FROM cafe24_sale_m AS a";
            sSql += " WHERE";
            sSql += " a.order_id = '" + GMod.CnvSQLData(_nRow["order_id"]?.ToString()) + "'";
            sSql += " AND a.c24_kcode = " + _sCafe24Code;

            dtTable = GVar.Db.GetDataTable(sSql, true);

            if (dtTable == null)
            {
                return;
            }

            if (dtTable.Rows.Count > 0)
            {
                _nRow["sale_midx"] = dtTable.Rows[0]["midx"].ToString();
                _nRow["sale_trans"] = "처리";
            }
            else
            {
                _nRow["sale_trans"] = "미처리";
            }
        }

        private void CheckSyncOrd_Cafe(System.Data.DataRow _nRow, string _sCafe24Code)
        {
            string sSql = string.Empty;
            DataTable dtTable = null;

            sSql = "SELECT a.midx";
            sSql += " FROM cafe24_ord_m AS a";
            sSql += " WHERE";
            sSql += " a.order_id = '" + GMod.CnvSQLData(_nRow["order_id"]?.ToString()) + "'";
            sSql += " AND a.c24_kcode = " + _sCafe24Code;

            dtTable = GVar.Db.GetDataTable(sSql, true);

            if (dtTable == null)
            {
                return;
            }

            if (dtTable.Rows.Count > 0)
            {
                _nRow["ord_midx"] = dtTable.Rows[0]["midx"].ToString();
                _nRow["order_trans"] = "처리";
            }
            else
            {
                _nRow["order_trans"] = "미처리";
            }
        }

        /// <summary>
        /// Same hourly counter as SaveCollect, in melsavia_collect_log_cafe24 keyed by shop_no.
        /// </summary>
        private void SaveCollect_Cafe24(System.Data.DataRow _nRow, double _dCnt, int _iType)
        {
            //cafe24수집자동실행
            string sSql = string.Empty;
            string sErrRemark = string.Empty;
            double dCountNow = 0;
            int iHour = 0;
            System.Data.DataTable dtTable = null;

            iHour = int.Parse(System.DateTime.Now.ToString("HH"));

            try
            {
                sSql = "SELECT a.code FROM melsavia_collect_log_cafe24 AS a";
                sSql += " WHERE";
                // shop_no is concatenated unquoted and must be numeric.
                sSql += " a.c24_kcode = " + _nRow["shop_no"].ToString();
                sSql += " AND a.time_c = " + iHour.ToString();
                sSql += " AND a.dealdate = '" + Program.G_Today + "'";
                dtTable = GVar.Db.GetDataTable(sSql, true);


                if (dtTable == null)
                {
                    return;
                }

                if (dtTable.Rows.Count == 0)
                {
                    if (_iType == 0)
                    {
                        //이력 저장
                        sSql = "";
                        sSql = "INSERT INTO melsavia_collect_log_cafe24 (c24_kcode, dealdate, time_c, c_cnt)";
                        sSql += " VALUES (";
                        sSql += " " + _nRow["shop_no"].ToString();
                        sSql += ", '" + Program.G_Today + "'";
                        sSql += ", " + iHour.ToString();
                        sSql += ", " + _dCnt.ToString();
                        sSql += " )";

                        GVar.Db.ExecuteNonQuerySilent(sSql);
                    }
                }
                else
                {
                    if (_iType == 0)
                    {
                        //이력 저장
                        sSql = "";
                        sSql += "UPDATE melsavia_collect_log_cafe24 SET";
                        sSql += " c_cnt = " + _dCnt.ToString();
                        sSql += " WHERE";
                        sSql += " code = " + dtTable.Rows[0]["code"]?.ToString();

                        GVar.Db.ExecuteNonQuerySilent(sSql);
                    }
                    else
                    {
                        sSql = "";
                        sSql += "SELECT IFNULL(MAX(o_cnt),0) AS o_cnt FROM melsavia_collect_log_cafe24 AS a";
                        sSql += " WHERE";
                        sSql += " a.c24_kcode = " + _nRow["shop_no"].ToString();
                        sSql += " AND a.dealdate = '" + Program.G_Today + "'";

                        dCountNow = double.Parse(GVar.Db.ExecuteScalar(sSql, true));
                        dCountNow = dCountNow + _dCnt;

                        //이력 저장
                        sSql = "";
                        sSql += "UPDATE melsavia_collect_log_cafe24 SET";
                        sSql += " o_cnt = " + dCountNow.ToString();
                        sSql += " WHERE";
                        sSql += " code = " + dtTable.Rows[0]["code"]?.ToString();

                        GVar.Db.ExecuteNonQuerySilent(sSql);
                    }
                }

            }
            catch (Exception ex)
            {
                string strMsg = ex.Message.ToString();
            }
        }

        /// <summary>
        /// Same as OrdTrans, using TransValid_Cafe24 and Trans_Main_Cafe24; the credit switch is
        /// read and passed on.
        /// </summary>
        private void OrdTrans_Cafe24(System.Data.DataTable _dtTable, System.Data.DataRow _nRow, int _iScode, string _sOrderStatus)
        {
            int icnt;
            double iDataCnt = 0;
            int iDateType = 1;


            bool bCreditYn = GetCreditYn();

            // False when no unlinked order has a usable customer.
            if (!TransValid_Cafe24(_dtTable, _nRow, _sOrderStatus))
            {
                return;
            }

            for (icnt = 0; icnt < _dtTable.Rows.Count; icnt++)
            {
                System.Data.DataRow nSLRow = _dtTable.Rows[icnt];

                if (nSLRow["sale_midx"].ToString() == "" && nSLRow["ord_midx"].ToString() == "")
                {
                    if (Trans_Main_Cafe24(nSLRow, _nRow, _iScode, iDateType, _sOrderStatus, bCreditYn))
                    {
                        iDataCnt = iDataCnt + 1;
                    }
                }
            }

            if (iDataCnt > 0)
            {
                SaveCollect_Cafe24(_nRow, iDataCnt, 1);
                MsgRun(iDataCnt.ToString() + "건 주문넘김 성공");
            }
        }

        /// <summary>
        /// Same rule as TransValid: true when any unlinked order has the fixed ccode or exactly one
        /// cafe24_cust mapping; unmapped orders log type 1.
        /// </summary>
        private bool TransValid_Cafe24(System.Data.DataTable _dtTable, System.Data.DataRow _nRow, string _sOrderStatus)
        {
            int icnt = 0;
            int iYesCnt = 0;
            string sCcode = string.Empty;


            if (_dtTable == null)
            {
                return false;
            }

            if (_dtTable.Rows.Count == 0)
            {
                return false;
            }

            iYesCnt = 0;
            sCcode = _nRow["ccode"].ToString();

            for (icnt = 0; icnt < _dtTable.Rows.Count; icnt++)
            {
                System.Data.DataRow nSLRow = _dtTable.Rows[icnt];

                if (nSLRow["sale_midx"].ToString() == "" && nSLRow["ord_midx"].ToString() == "")
                {
                    if (sCcode == "")
                    {
                        if (GetCafe24_Cust_Valid(nSLRow, _nRow) == -1)
                        {
                            SaveLog_Cafe24(nSLRow, _nRow, 1);
                        }
                        else
                        {
                            iYesCnt = iYesCnt + 1;
                        }
                    }
                    else
                    {
                        iYesCnt = iYesCnt + 1;
                    }
                }
            }

            if (iYesCnt == 0)
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Matches cafe24_cust on order name, member email, member ID and shop_no; exactly one row
        /// gives its ccode, otherwise -1.
        /// </summary>
        private int GetCafe24_Cust_Valid(System.Data.DataRow _nSLRow, System.Data.DataRow _nRow)
        {
            string sSql = string.Empty;
            int iReturn = -1;
            System.Data.DataTable dtTable = null;


            sSql = "SELECT a.ccode FROM cafe24_cust AS a WHERE";
            sSql += " a.ordername = '" + GMod.CnvSQLData(_nSLRow["orderName"].ToString()) + "'";
            sSql += " AND a.member_email = '" + GMod.CnvSQLData(_nSLRow["member_email"].ToString()) + "'";
            sSql += " AND a.member_id = '" + GMod.CnvSQLData(_nSLRow["member_id"].ToString()) + "'";
            sSql += " AND a.c24_kcode = " + _nRow["shop_no"].ToString();

            dtTable = GVar.Db.GetDataTable(sSql, true);

            if (dtTable == null)
            {
                return iReturn;
            }

            if (dtTable.Rows.Count == 1)
            {
                iReturn = int.Parse(dtTable.Rows[0]["ccode"].ToString());
            }

            return iReturn;
        }

        /// <summary>
        /// Customer choice is only the fixed ccode or the cafe24_cust mapping; the credit flag
        /// parameter does not change it.
        /// </summary>
        private bool Trans_Main_Cafe24(System.Data.DataRow _nSLRow, System.Data.DataRow _nRow, int _scode, int _iDateType, string _sOrderStatus, bool _bCreditYn)
        {
            System.Data.DataRow nRow_Cust = null;
            string sCcode_Link = string.Empty;


            sCcode_Link = _nRow["ccode"].ToString();

            // A blank ccode on the key means a per-order mapping lookup.
            if (sCcode_Link == "")
            {
                nRow_Cust = GetCafe24_Cust(_nSLRow, _nRow, false);
            }
            else
            {
                nRow_Cust = GetCafe24_LinkCust(sCcode_Link);
            }

            if (nRow_Cust == null)
            {
                return false;
            }

            if (!TransOrdMain_Cafe24(_nSLRow, _nRow, _scode, _iDateType, nRow_Cust, _sOrderStatus))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a sale_ord_m order for a Cafe24 order: product lines, then negative lines for
        /// shipping coupons plus shipping discount, credits, points and coupon discount, then
        /// shipping, then promotion and add-on lines. Unlike the Godo path there is no fixed extra
        /// product line and no receive row.
        /// </summary>
        private bool TransOrdMain_Cafe24(System.Data.DataRow _nSLRow, System.Data.DataRow _nKeyRow, int _scode, int _iDateType, System.Data.DataRow _nRow_Cust, string _sOrderStatus)
        {
            bool bFindresult = false;
            string sAddProdName = string.Empty;
            string sShopDate = string.Empty;
            double dNewSettlePrice = 0;

            bool bPromotionYn = false;
            string sShopDate_Result = string.Empty;
            string sPromotionKey = string.Empty;
            int iDayType = 1;
            string sKeyNo = string.Empty;

            sKeyNo = _nKeyRow["code"].ToString();

            if (_nSLRow["order_id"].ToString() != "")
            {
                // The shop date takes six characters from index 2 of order_id, prefixed with '20',
                // so order_id must be at least eight characters long.
                sShopDate = "20" + _nSLRow["order_id"].ToString().Substring(2, 6);
                dNewSettlePrice = double.Parse(_nSLRow["order_price_amount"].ToString());
            }

            if (sShopDate != "")
            {
                // The same hard-coded date range as the Godo path gates add-on lookups.
                if (int.Parse(sShopDate) >= 20231108 && int.Parse(sShopDate) <= 20231110)
                {
                    bFindresult = AllalorBombAddProdYn(sKeyNo, sShopDate, dNewSettlePrice, out sAddProdName, out sShopDate_Result, out iDayType, out bPromotionYn);

                    if (bPromotionYn)
                    {
                        sPromotionKey = "9832";
                    }
                }
            }

            int iDcode = 0;
            int iLooper = 0;

            System.Data.DataTable dtTable = null;

            int iNewOrderNo = -1;
            // The order date is G_Today with no next-day shift.
            System.DateTime destDate = System.Convert.ToDateTime(Program.G_Today);

            // No mapped line means nothing is written.
            if (!GetCafe24TableValid(_nSLRow, _nKeyRow, _nRow_Cust, out dtTable))
            {
                return false;
            }

            System.Data.DataRow nMaster = null;
            TableBase dbMst = new SaleOrderMstTable(GVar.Db);
            System.Data.DataTable dtTableSalesOrderMst = GVar.Db.GetEmptyDataTable(dbMst.TableName);
            nMaster = dbMst.GetNewRow(dtTableSalesOrderMst);

            // -1 means the master failed and no lines were attempted.
            iNewOrderNo = ExportToOrdMaster_Cafe24(dbMst, nMaster, dtTable.Rows[0], destDate, _nRow_Cust["code"].ToString(), _nSLRow, _nKeyRow);

            if (iNewOrderNo == -1)
            {
                return false;
            }

            TableBase dbDet = null;
            System.Data.DataTable dtTableOrderDet = null;
            dbDet = new SaleOrderDetTable(GVar.Db);
            dtTableOrderDet = GVar.Db.GetEmptyDataTable(dbDet.TableName);

            iLooper = 0;

            for (; iLooper < dtTable.Rows.Count; iLooper++)
            {
                DataRow dr = dtTable.Rows[iLooper];

                // Only mapped lines are written, numbered in order.
                if (dr["detail_pcode"].ToString() != "")
                {
                    iDcode++;
                    System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableOrderDet);

                    if (!ExportToOrdDetail_Cafe24(iDcode, dr, nDetail, nMaster, dbDet, _nRow_Cust, destDate, _nKeyRow))
                    {
                        OrdDelRollBack_Cafe24(_nSLRow, iNewOrderNo, _nKeyRow);
                        return false;
                    }
                }
            }

            double dCafe24UseMileage = 0;
            double dCafe24ShipCharge = 0;

            // Shipping coupon and shipping discount are summed into one negative line; 2500 plus
            // 500 writes price -3000.
            dCafe24UseMileage = GMod.ConvertToDouble(_nSLRow["coupon_shipping_fee_amount"].ToString()) + GMod.ConvertToDouble(_nSLRow["shipping_fee_discount_amount"].ToString());
            if (dCafe24UseMileage > 0)
            {
                iDcode++;
                System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableOrderDet);

                if (!ExportToOrdDetail_Cafe24_Etc(iDcode, dtTable.Rows[0], nDetail, nMaster, dbDet, "할인모음", dCafe24UseMileage * -1, _nRow_Cust))
                {
                    OrdDelRollBack_Cafe24(_nSLRow, iNewOrderNo, _nKeyRow);
                    return false;
                }
            }

            // Credits spent become a separate negative line.
            dCafe24UseMileage = GMod.ConvertToDouble(_nSLRow["credits_spent_amount"].ToString());
            if (dCafe24UseMileage > 0)
            {
                iDcode++;
                System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableOrderDet);

                if (!ExportToOrdDetail_Cafe24_Etc(iDcode, dtTable.Rows[0], nDetail, nMaster, dbDet, "예치금", dCafe24UseMileage * -1, _nRow_Cust))
                {
                    OrdDelRollBack_Cafe24(_nSLRow, iNewOrderNo, _nKeyRow);
                    return false;
                }
            }

            // Points spent become another negative line.
            dCafe24UseMileage = GMod.ConvertToDouble(_nSLRow["points_spent_amount"].ToString());
            if (dCafe24UseMileage > 0)
            {
                iDcode++;
                System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableOrderDet);

                if (!ExportToOrdDetail_Cafe24_Etc(iDcode, dtTable.Rows[0], nDetail, nMaster, dbDet, "적립금", dCafe24UseMileage * -1, _nRow_Cust))
                {
                    OrdDelRollBack_Cafe24(_nSLRow, iNewOrderNo, _nKeyRow);
                    return false;
                }
            }

            // Coupon discount is read from the first detail row and written negative.
            if (GMod.ConvertToDouble(dtTable.Rows[0]["coupon_discount_total"].ToString()) > 0)
            {
                iDcode++;
                System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableOrderDet);
                if (!ExportToOrdDetail_Cafe24_Etc(iDcode, dtTable.Rows[0], nDetail, nMaster, dbDet, "쿠폰할인", GMod.ConvertToDouble(dtTable.Rows[0]["coupon_discount_total"].ToString()) * -1, _nRow_Cust))
                {
                    OrdDelRollBack_Cafe24(_nSLRow, iNewOrderNo, _nKeyRow);
                    return false;
                }
            }


            // Shipping uses the G_DELIVER product when it exists.
            dCafe24ShipCharge = GMod.ConvertToDouble(dtTable.Rows[0]["shipping_fee"].ToString());
            if (dCafe24ShipCharge > 0)
            {
                iDcode++;
                System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableOrderDet);
                if (!ExportToOrdDetail_Cafe24_Etc_Allalor(iDcode, dtTable.Rows[0], nDetail, nMaster, dbDet, "배송비", dCafe24ShipCharge, _nRow_Cust, destDate, _nKeyRow, false))
                {
                    OrdDelRollBack_Cafe24(_nSLRow, iNewOrderNo, _nKeyRow);
                    return false;
                }
            }

            // Promotion and add-on lines follow the same zero-price rules as in TransOrdMain.
            if (bPromotionYn && sPromotionKey != "")
            {
                iDcode++;
                System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableOrderDet);
                if (!ExportToOrdDetail_Cafe24_Etc_Allalor(iDcode, dtTable.Rows[0], nDetail, nMaster, dbDet, sPromotionKey, 0, _nRow_Cust, destDate, _nKeyRow, true))
                {
                    OrdDelRollBack(_nSLRow, iNewOrderNo, _nKeyRow);
                    return false;
                }
            }

            if (bFindresult == true)
            {
                iDcode++;
                System.Data.DataRow nDetail = dbDet.GetNewRow(dtTableOrderDet);
                if (!ExportToOrdDetail_Cafe24_Etc_Allalor(iDcode, dtTable.Rows[0], nDetail, nMaster, dbDet, sAddProdName, 0, _nRow_Cust, destDate, _nKeyRow, true))
                {
                    OrdDelRollBack(_nSLRow, iNewOrderNo, _nKeyRow);
                    return false;
                }

                // Only daytype 1 add-ons reduce mootoday qty.
                if (iDayType == 1)
                {
                    AllalorBombUpdate(sKeyNo, sShopDate_Result, sAddProdName, iDayType);
                }
            }

            // The cafe24_ord_m link is written once every line exists.
            InsertCafe24Ord(nMaster, _nSLRow, _nKeyRow);

            // Merging uses the same option as the Godo path.
            if (CheckOrdCopyYn())
            {
                OrderCopyT_Cafe24(iNewOrderNo, _nSLRow, _nKeyRow);
            }

            return true;
        }

        /// <summary>
        /// Fills and inserts a sale_ord_m row for a Cafe24 order; freight_term maps
        /// shipping_fee_type 'X' to 1, 'F' to 2 and anything else to 0, and no memo field is set.
        /// </summary>
        private int ExportToOrdMaster_Cafe24(TableBase _dbMst, System.Data.DataRow _dtRowMst, System.Data.DataRow _nRow_Ord, System.DateTime _destDate, string _sCCode, System.Data.DataRow _dataRowGrid, System.Data.DataRow _nRow)
        {
            _dtRowMst["orddate"] = _destDate;
            _dtRowMst["deliverydate"] = DateTime.Today;

            _dtRowMst["route"] = 0;

            _dtRowMst["ccode"] = _sCCode;
            _dtRowMst["ocode"] = _nRow["ocode"].ToString();

            _dtRowMst["input_type"] = 0;

            _dtRowMst["remarks"] = _nRow_Ord["receiverName"].ToString();

            _dtRowMst["consignee_name"] = _nRow_Ord["receiverName"].ToString();
            _dtRowMst["consignee_zipcode"] = _nRow_Ord["receiverZipcode"].ToString();
            _dtRowMst["consignee_addr_m"] = _nRow_Ord["receiverAddress"].ToString();
            _dtRowMst["consignee_addr_d"] = _nRow_Ord["receiverAddressSub"].ToString();
            _dtRowMst["consignee_telno"] = _nRow_Ord["receiverPhone"].ToString();
            _dtRowMst["consignee_hpno"] = _nRow_Ord["receiverCellPhone"].ToString();
            _dtRowMst["data_creator"] = 0;
            _dtRowMst["data_updater"] = 0;
            _dtRowMst["tracking_number"] = _nRow_Ord["shipping_code"].ToString();

            //운임구분
            int iFreight_Term;
            // Only the two exact letters map to 1 and 2.
            if (_nRow_Ord["shipping_fee_type"].ToString() == "X")
            {
                iFreight_Term = 1;
            }
            else if (_nRow_Ord["shipping_fee_type"].ToString() == "F")
            {
                iFreight_Term = 2;
            }
            else
            {
                iFreight_Term = 0;
            }

            _dtRowMst["freight_term"] = iFreight_Term;


            int iOrdState = 1;
            _dtRowMst["ordstate"] = iOrdState;


            if (!_dbMst.IsValidInput(TableBase.SaveMode.ADDNEW, _dtRowMst))
            {
                return -1;
            }

            if (!_dbMst.InsertRow(_dtRowMst, true))
            {
                return -1;
            }

            return (int)_dtRowMst["midx"];
        }

        /// <summary>
        /// Writes one Cafe24 product line: sync_type 0 uses product plus option price with five
        /// discount fields, otherwise the customer price list; dc_bigo stays empty.
        /// </summary>
        private bool ExportToOrdDetail_Cafe24(int _OrdSeq, System.Data.DataRow _nRow, System.Data.DataRow _dtRowOrdDet, System.Data.DataRow _dtRowOrdMst, TableBase _dbOrdDet,
                                System.Data.DataRow _nRow_Cust, System.DateTime _destDate, System.Data.DataRow _nKeyRow)
        {
            double dQty;
            double dPrice;
            double dSupAmt;
            double dVat;
            double dDc;
            double dTotAmt;

            string sKeyNo;
            string strDcBigo = string.Empty;
            sKeyNo = _nKeyRow["shop_no"].ToString();


            dQty = double.Parse(_nRow["quantity"].ToString());

            // Unlike ExportToOrdDetail, customer synctype does not force shop prices here.
            if (int.Parse(_nKeyRow["sync_type"].ToString()) == 0)
            {
                dPrice = double.Parse(_nRow["product_price"].ToString()) + double.Parse(_nRow["option_price"].ToString());
                // Discounts use GMod.ConvertToDouble, so blank fields count as 0 instead of
                // throwing.
                dDc = GMod.ConvertToDouble(_nRow["app_discount_amount"].ToString()) + GMod.ConvertToDouble(_nRow["additional_discount_price"].ToString()) + GMod.ConvertToDouble(_nRow["app_item_discount_amount"].ToString()) + GMod.ConvertToDouble(_nRow["coupon_discount_price"].ToString()) + GMod.ConvertToDouble(_nRow["market_discount_amount"].ToString());
                dTotAmt = (dQty * dPrice) - dDc;
            }
            else
            {
                double[] dbPrices = this.GetAllPrices(GVar.Db, int.Parse(_nRow["detail_pcode"].ToString()), int.Parse(_nRow_Cust["ocode"].ToString()));
                dPrice = FnPrice.GetCustPrice(GVar.Db, int.Parse(_nRow["detail_pcode"].ToString()), int.Parse(_nRow_Cust["code"].ToString()), TableBase.BizMode.SALE,
                                                                int.Parse(_nRow_Cust["ocode"].ToString()),
                                                                _destDate, (int)_nRow_Cust["price_no"], dbPrices[0], dbPrices[1], dbPrices[2], false, false);
                dDc = 0;
                dTotAmt = (dQty * dPrice) - dDc;
            }

            // Tax type comes from product_m.tax_yn set by GetCafe24TableValid.
            TableBase.TaxType tax_type = (TableBase.TaxType)Convert.ToSByte(_nRow["detail_tax_type"]);
            TableBase.TaxCalculateType taxcal_type = (TableBase.TaxCalculateType)Convert.ToInt32(_nRow_Cust["vattype"]);

            FnPrice.GetPriceAmtVatByTotal(dTotAmt, dQty, tax_type, taxcal_type, out _, out dSupAmt, out dVat);

            int.Parse(_nRow["packqty"].ToString());
            int.Parse(_nRow["bowlpackqty"].ToString());

            _dtRowOrdDet["midx"] = _dtRowOrdMst["midx"];
            _dtRowOrdDet["seq"] = _OrdSeq;

            _dtRowOrdDet["pcode"] = _nRow["detail_pcode"];

            _dtRowOrdDet["pname"] = _nRow["detail_pname"];
            _dtRowOrdDet["pnorm"] = _nRow["detail_pnorm"];

            _dtRowOrdDet["qty"] = dQty;
            _dtRowOrdDet["price"] = dPrice;
            _dtRowOrdDet["sup_amt"] = dSupAmt;
            _dtRowOrdDet["vat"] = dVat;
            _dtRowOrdDet["dc"] = dDc;
            _dtRowOrdDet["tot_amt"] = dTotAmt;
            _dtRowOrdDet["tax_type"] = _nRow["detail_tax_type"];
            _dtRowOrdDet["box_qty"] = 0;
            _dtRowOrdDet["bowl_qty"] = 0;
            _dtRowOrdDet["pce_qty"] = dQty;
            _dtRowOrdDet["remarks"] = "카페24에서 넘어온 자료";
            _dtRowOrdDet["input_type"] = 98;
            _dtRowOrdDet["invoiceno_det_moto"] = _nRow["tracking_no"].ToString();

            //주문연동시 상세번호 없으면 넣기
            _dtRowOrdDet["cafe24_orderno_mast"] = _nRow["order_id"].ToString();
            // order_item_code is stored as the detail number, and shop_no as the key.
            _dtRowOrdDet["cafe24_orderno_det"] = _nRow["order_item_code"].ToString();
            _dtRowOrdDet["cafe24_key_c"] = sKeyNo;
            _dtRowOrdDet["dc_bigo"] = strDcBigo;

            _dtRowOrdDet["data_creator"] = "0";
            _dtRowOrdDet["data_updater"] = "0";

            if (!_dbOrdDet.IsValidInput(TableBase.SaveMode.ADDNEW, _dtRowOrdDet))
            {
                return false;
            }

            if (!_dbOrdDet.InsertRow(_dtRowOrdDet, _dtRowOrdMst, true, false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Extra line with pcode 1; unlike the Godo extra line, VAT is computed with tax type 1 and
        /// the customer's vattype, and tax_type 1 is stored.
        /// </summary>
        private bool ExportToOrdDetail_Cafe24_Etc(int _OrdSeq, System.Data.DataRow _nRow, System.Data.DataRow _dtRowOrdDet, System.Data.DataRow _dtRowOrdMst, TableBase _dbOrdDet, string _sName, double _dPrice, System.Data.DataRow _nRow_Cust)
        {
            int iTax = 1;
            double dQty = 1;
            double dPrice = _dPrice;
            double dSupAmt;
            double dVat = 0;
            double dDc = 0;
            double dTotAmt;

            dQty = 1;
            dPrice = _dPrice;
            dDc = 0;

            // Quantity is 1, so the total equals the price passed in, negative for discounts.
            dTotAmt = (dQty * dPrice) - dDc;

            // A fixed tax type of 1 is cast for the split.
            TableBase.TaxType tax_type = (TableBase.TaxType)iTax;
            TableBase.TaxCalculateType taxcal_type = (TableBase.TaxCalculateType)Convert.ToInt32(_nRow_Cust["vattype"]);

            FnPrice.GetPriceAmtVatByTotal(dTotAmt, dQty, tax_type, taxcal_type, out _, out dSupAmt, out dVat);

            _dtRowOrdDet["midx"] = _dtRowOrdMst["midx"];
            _dtRowOrdDet["seq"] = _OrdSeq;

            _dtRowOrdDet["pcode"] = 1;
            _dtRowOrdDet["pname"] = _sName;
            _dtRowOrdDet["pnorm"] = string.Empty;
            _dtRowOrdDet["qty"] = dQty;
            _dtRowOrdDet["price"] = dPrice;
            _dtRowOrdDet["sup_amt"] = dSupAmt;
            _dtRowOrdDet["vat"] = dVat;
            _dtRowOrdDet["dc"] = dDc;
            _dtRowOrdDet["tot_amt"] = dTotAmt;
            _dtRowOrdDet["tax_type"] = iTax;
            _dtRowOrdDet["box_qty"] = 0;
            _dtRowOrdDet["bowl_qty"] = 0;
            _dtRowOrdDet["pce_qty"] = dQty;
            _dtRowOrdDet["remarks"] = "카페24에서 넘어온 자료";
            _dtRowOrdDet["cafe24_orderno_mast"] = _nRow["order_id"].ToString();
            _dtRowOrdDet["input_type"] = 98;

            _dtRowOrdDet["data_creator"] = "0";
            _dtRowOrdDet["data_updater"] = "0";

            if (!_dbOrdDet.IsValidInput(TableBase.SaveMode.ADDNEW, _dtRowOrdDet))
            {
                return false;
            }

            if (!_dbOrdDet.InsertRow(_dtRowOrdDet, _dtRowOrdMst, true, false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same three modes as ExportToOrdDetail_Etc_Allalor, labelled as Cafe24 data and keyed by
        /// order_id.
        /// </summary>
        private bool ExportToOrdDetail_Cafe24_Etc_Allalor(int _OrdSeq, System.Data.DataRow _nRow, System.Data.DataRow _dtRowOrdDet, System.Data.DataRow _dtRowOrdMst, TableBase _dbOrdDet, string _sName, double _dPrice, System.Data.DataRow _nRow_Cust, System.DateTime _destDate, System.Data.DataRow _nKeyRow, bool _AddProdYn = false)
        {
            int iPcode = 1;
            string sPname = string.Empty;
            string sPnorm = string.Empty;
            string sSql;
            DataTable dtTable;
            int iTax_Type = 1;
            double dQty = 0;
            double dPrice = 0;
            double dSupAmt = 0;
            double dVat = 0;
            double dDc = 0;
            double dTotAmt = 0;

            dQty = 1;

            // Shipping mode uses the G_DELIVER product, or pcode 1 when it is missing.
            if (_sName == "배송비")
            {
                iPcode = 1;
                sSql = "SELECT a.code, a.name, a.tax_yn FROM product_m AS a WHERE a.code = " + Program.G_DELIVER;
                dtTable = GVar.Db.GetDataTable(sSql, true);

                if (dtTable != null && dtTable.Rows.Count == 1)
                {
                    iPcode = int.Parse(dtTable.Rows[0]["code"].ToString());
                    sPname = dtTable.Rows[0]["name"].ToString();
                    iTax_Type = int.Parse(dtTable.Rows[0]["tax_yn"].ToString());
                    dPrice = _dPrice;
                    dDc = 0;
                    dTotAmt = (dQty * dPrice) - dDc;

                    TableBase.TaxType tax_type = (TableBase.TaxType)iTax_Type;
                    TableBase.TaxCalculateType taxcal_type = (TableBase.TaxCalculateType)Convert.ToInt32(_nRow_Cust["vattype"]);

                    FnPrice.GetPriceAmtVatByTotal(dTotAmt, dQty, tax_type, taxcal_type, out _, out dSupAmt, out dVat);
                }

                if (iPcode == 1)
                {
                    sPname = _sName;
                    dPrice = _dPrice;
                    dDc = 0;
                    dTotAmt = (dQty * dPrice) - dDc;
                    dSupAmt = dTotAmt;
                    dVat = 0;
                    iTax_Type = 0;
                }
            }
            else if (_AddProdYn)
            {
                // Add-on mode: _sName is a product code; no match returns false.
                DataTable dtTable_Prod = null;
                sSql = "SELECT a.code AS pcode, a.name AS pname, a.norm AS pnorm, a.tax_yn FROM product_m AS a WHERE a.code = " + _sName;
                dtTable_Prod = GVar.Db.GetDataTable(sSql, true);
                if (dtTable_Prod != null)
                {
                    if (dtTable_Prod.Rows.Count > 0)
                    {
                        iPcode = int.Parse(dtTable_Prod.Rows[0]["pcode"].ToString());
                        sPname = dtTable_Prod.Rows[0]["pname"].ToString();
                        sPnorm = dtTable_Prod.Rows[0]["pnorm"].ToString();
                        iTax_Type = int.Parse(dtTable_Prod.Rows[0]["tax_yn"].ToString());
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
                dPrice = 0;
                dDc = 0;
                dTotAmt = 0;
                dSupAmt = 0;
                dVat = 0;
                dQty = 1;
            }
            else
            {
                // Other names: sync_type 0 uses the passed price untaxed, otherwise the price list
                // by detail_pcode.
                if (int.Parse(_nKeyRow["sync_type"].ToString()) == 0)
                {
                    dPrice = _dPrice;
                    dDc = 0;
                    dTotAmt = (dQty * dPrice) - dDc;
                    dSupAmt = dTotAmt;
                    dVat = 0;
                    iTax_Type = 0;
                }
                else
                {
                    double[] dbPrices = this.GetAllPrices(GVar.Db, int.Parse(_nRow["detail_pcode"].ToString()), int.Parse(_nRow_Cust["ocode"].ToString()));
                    dPrice = FnPrice.GetCustPrice(GVar.Db, int.Parse(_nRow["detail_pcode"].ToString()), int.Parse(_nRow_Cust["code"].ToString()), TableBase.BizMode.SALE, int.Parse(_nRow_Cust["ocode"].ToString()),
                                  _destDate, (int)_nRow_Cust["price_no"], dbPrices[0], dbPrices[1], dbPrices[2], false, false);
                    dDc = 0;
                    dTotAmt = (dQty * dPrice) - dDc;

                    TableBase.TaxType tax_type = TableBase.TaxType.NORMAL_TAX;
                    TableBase.TaxCalculateType taxcal_type = (TableBase.TaxCalculateType)Convert.ToInt32(_nRow_Cust["vattype"]);

                    FnPrice.GetPriceAmtVatByTotal(dTotAmt, dQty, tax_type, taxcal_type, out _, out dSupAmt, out dVat);
                    iTax_Type = 1;
                }
            }

            _dtRowOrdDet["midx"] = _dtRowOrdMst["midx"];
            _dtRowOrdDet["seq"] = _OrdSeq;

            _dtRowOrdDet["pcode"] = iPcode;
            _dtRowOrdDet["pname"] = sPname;
            _dtRowOrdDet["pnorm"] = sPnorm;
            _dtRowOrdDet["qty"] = dQty;
            _dtRowOrdDet["price"] = dPrice;
            _dtRowOrdDet["sup_amt"] = dSupAmt;
            _dtRowOrdDet["vat"] = dVat;
            _dtRowOrdDet["dc"] = dDc;
            _dtRowOrdDet["tot_amt"] = dTotAmt;
            _dtRowOrdDet["tax_type"] = iTax_Type;
            _dtRowOrdDet["box_qty"] = 0;
            _dtRowOrdDet["bowl_qty"] = 0;
            _dtRowOrdDet["pce_qty"] = dQty;
            _dtRowOrdDet["remarks"] = "카페24에서 넘어온 자료";
            _dtRowOrdDet["cafe24_orderno_mast"] = _nRow["order_id"].ToString();
            _dtRowOrdDet["input_type"] = 98;

            _dtRowOrdDet["data_creator"] = "0";
            _dtRowOrdDet["data_updater"] = "0";

            if (!_dbOrdDet.IsValidInput(TableBase.SaveMode.ADDNEW, _dtRowOrdDet))
            {
                return false;
            }

            if (!_dbOrdDet.InsertRow(_dtRowOrdDet, _dtRowOrdMst, true, false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the cafe24_ord_m link with shop_no and order_id and mirrors it onto the order
        /// row.
        /// </summary>
        private bool InsertCafe24Ord(System.Data.DataRow _OrdRow, System.Data.DataRow _GodoRow, System.Data.DataRow _nKeyRow)
        {
            string sSql = string.Empty;

            // shop_no and midx go in unquoted; order_id passes through CnvSQLData.
            sSql = "INSERT INTO `cafe24_ord_m` (`c24_kcode`, `midx`, `order_id`) VALUES (";
            sSql += _nKeyRow["shop_no"].ToString();
            sSql += " , " + _OrdRow["midx"]?.ToString();
            sSql += " , '" + GMod.CnvSQLData(_GodoRow["order_id"]?.ToString()) + "'";
            sSql += ")";

            if (GVar.Db.ExecuteNonQuerySilent(sSql) < 0)
            {
                return false;
            }

            _GodoRow["ord_midx"] = _OrdRow["midx"];
            _GodoRow["order_trans"] = "처리";

            _GodoRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Cafe24 counterpart of OrdDelRollBack, removing lines, the emptied master and the
        /// cafe24_ord_m link for that midx and shop.
        /// </summary>
        private void OrdDelRollBack_Cafe24(System.Data.DataRow _nRow, int _iNidx, System.Data.DataRow _nKeyRow)
        {
            string sSql = string.Empty;
            bool bEmpty = false;
            DataTable dt = null;

            sSql = "SELECT b.midx, b.seq";
            sSql += " FROM sale_ord_m AS a";
            sSql += " INNER JOIN sale_ord_d AS b ON a.midx = b.midx";
            sSql += " WHERE";
            sSql += " b.midx = " + _iNidx.ToString();
            dt = GVar.Db.GetDataTable(sSql, true);

            if (dt == null)
            {
                return;
            }

            if (dt.Rows.Count == 0)
            {
                bEmpty = true;
            }
            SaleOrderMstTable _dbMst = new SaleOrderMstTable(GVar.Db);
            SaleOrderDetTable _dbDet = new SaleOrderDetTable(GVar.Db);

            if (bEmpty)
            {
                if (GVar.Db.GetRowCount(_dbDet.TableName, "midx = " + _iNidx.ToString()) == 0)
                {
                    _dbMst.DeleteEmptyMaster(_iNidx);
                }

                sSql = "DELETE FROM cafe24_ord_m";
                sSql += " WHERE";
                sSql += " midx = " + _iNidx.ToString();
                sSql += " AND c24_kcode = " + _nKeyRow["shop_no"].ToString();
                GVar.Db.ExecuteNonQuerySilent(sSql);
            }
            else
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    _dbDet.DeleteRow(_iNidx.ToString(), dt.Rows[i]["seq"].ToString(), true);
                }

                if (GVar.Db.GetRowCount(_dbDet.TableName, "midx = " + _iNidx.ToString()) == 0)
                {
                    _dbMst.DeleteEmptyMaster(_iNidx);
                }

                sSql = "DELETE FROM cafe24_ord_m";
                sSql += " WHERE";
                sSql += " midx = " + _iNidx.ToString();
                sSql += " AND c24_kcode = " + _nKeyRow["shop_no"].ToString();

                GVar.Db.ExecuteNonQuerySilent(sSql);
            }
        }

        /// <summary>
        /// Fetches Cafe24 detail lines for the order within G_Today_Bf to G_Today. Lines with one
        /// of the eight statuses are mapped to a product, first by product_no with product_code and
        /// an option code in cafe24_prod, then by product and option name in cafe24_prod_sync;
        /// unmapped lines log type 2, other statuses type 0.
        /// </summary>
        private bool GetCafe24TableValid(System.Data.DataRow _nSLRow, System.Data.DataRow _nRow, System.Data.DataRow _nRow_Cust, out System.Data.DataTable _dtReturn)
        {
            bool bReturn = false;
            bool bReturn_Search = false;
            string sSql = string.Empty;
            int icnt = 0;
            // Same eight codes as RepairStart_Cafe24.
            System.Collections.Generic.List<string> arrOrderStatuses = new System.Collections.Generic.List<string> { "N10", "N20", "N21", "N22", "N30", "N40", "N50", "E40" };
            System.Data.DataTable dtTable_Ord = null;


            _dtReturn = null;

            // The detail search is filtered by order_id and the current date range.
            _dtReturn = m_modCafe24.Cafe24OrderSearchDetail(GVar.Db, _nSLRow["order_id"].ToString(), "", Program.G_Today_Bf, Program.G_Today, "", "", "", "", false);


            if (_dtReturn == null)
            {
                return false;
            }

            if (_dtReturn.Rows.Count == 0)
            {
                return false;
            }

            icnt = 0;
            while (icnt < _dtReturn.Rows.Count)
            {
                System.Data.DataRow nRow_Ord = _dtReturn.Rows[icnt];

                // Lines with other statuses are logged as type 0 and keep an empty detail_pcode.
                if (arrOrderStatuses.Contains(nRow_Ord["order_status"].ToString()))
                {
                    bReturn_Search = false;
                    dtTable_Ord = null;

                    sSql = string.Empty;
                    // First lookup in cafe24_prod by product_no for this shop.
                    sSql = "SELECT b.code, b.code1, b.name, b.norm, b.tax_yn, b.cafe24_code, b.code2, b.packqty, b.bowlpackqty FROM cafe24_prod AS a";
                    sSql += " INNER JOIN product_m AS b ON a.pcode = b.code";
                    sSql += " WHERE";
                    sSql += " a.c24_kcode = " + _nRow["shop_no"].ToString();
                    sSql += " AND a.product_no = '" + GMod.CnvSQLData(nRow_Ord["product_no"].ToString()) + "'";

                    // product_code narrows the match only when present.
                    if (nRow_Ord["product_code"].ToString() != "")
                    {
                        sSql += " AND a.product_code = '" + GMod.CnvSQLData(nRow_Ord["product_code"].ToString()) + "'";
                    }

                    // The option code is the custom variant code when present; otherwise
                    // product_code plus option_id when both option id and value are set, so
                    // 'P000A' and '001' give 'P000A001'.
                    if (nRow_Ord["custom_variant_code"].ToString() != "")
                    {
                        sSql += " AND a.option_code = '" + GMod.CnvSQLData(nRow_Ord["custom_variant_code"].ToString()) + "'";

                    }
                    else if (nRow_Ord["option_id"].ToString() != "" && nRow_Ord["option_value"].ToString() != "")
                    {
                        sSql += " AND a.option_code = '" + GMod.CnvSQLData(nRow_Ord["product_code"].ToString() + nRow_Ord["option_id"].ToString()) + "'";
                    }

                    dtTable_Ord = GVar.Db.GetDataTable(sSql, true);

                    // Exactly one match is required at each step.
                    if (dtTable_Ord != null && dtTable_Ord.Rows.Count == 1)
                    {
                        bReturn_Search = true;
                    }

                    // Second lookup by product and option name in cafe24_prod_sync.
                    if (!bReturn_Search)
                    {
                        sSql = "SELECT b.code, b.code1, b.name, b.norm, b.tax_yn, b.cafe24_code, b.code2, b.packqty, b.bowlpackqty";
                        sSql += " FROM cafe24_prod_sync AS a";
                        sSql += " INNER JOIN product_m AS b ON a.pcode = b.code";
                        sSql += " WHERE";
                        sSql += " a.prodname = '" + GMod.CnvSQLData(nRow_Ord["product_name"].ToString()) + "'";
                        sSql += " AND a.optionname = '" + GMod.CnvSQLData(nRow_Ord["option_value"].ToString()) + "'";

                        dtTable_Ord = GVar.Db.GetDataTable(sSql, true);

                        if (dtTable_Ord != null && dtTable_Ord.Rows.Count == 1)
                        {
                            bReturn_Search = true;
                        }
                    }

                    // Still unmatched lines log type 2 and are not written.
                    if (!bReturn_Search)
                    {
                        SaveLog_Cafe24(_nSLRow, _nRow, 2, nRow_Ord);
                    }
                    else
                    {
                        // A matched line takes code, name, spec, tax type and pack sizes from
                        // product_m.
                        nRow_Ord["detail_pcode"] = dtTable_Ord.Rows[0]["code"].ToString();
                        nRow_Ord["detail_pname"] = dtTable_Ord.Rows[0]["name"].ToString();
                        nRow_Ord["detail_pnorm"] = dtTable_Ord.Rows[0]["norm"].ToString();
                        nRow_Ord["detail_tax_type"] = dtTable_Ord.Rows[0]["tax_yn"].ToString();

                        nRow_Ord["packqty"] = dtTable_Ord.Rows[0]["packqty"].ToString();
                        nRow_Ord["bowlpackqty"] = dtTable_Ord.Rows[0]["bowlpackqty"].ToString();

                        nRow_Ord.AcceptChanges();
                    }
                }
                else
                {
                    //다른건은 loglist로 쌓기
                    SaveLog_Cafe24(_nSLRow, _nRow, 0, nRow_Ord);
                }

                icnt++;
            }

            // True when at least one line carries detail_pcode.
            icnt = 0;
            while (icnt < _dtReturn.Rows.Count)
            {
                if (_dtReturn.Rows[icnt]["detail_pcode"].ToString() != "")
                {
                    bReturn = true;
                    break;
                }

                icnt++;
            }

            return bReturn;
        }

        /// <summary>
        /// Same two-step lookup as GetGodo5_Cust, using cafe24_cust with member email and member
        /// ID; returns the customer with synctype 0.
        /// </summary>
        private System.Data.DataRow GetCafe24_Cust(System.Data.DataRow _nSLRow, System.Data.DataRow _nRow, bool _bValid = false)
        {
            string sSql = string.Empty;
            int iReturn = -1;
            System.Data.DataTable dtTable = null;
            System.Data.DataRow nRow = null;

            sSql = "SELECT a.ccode FROM cafe24_cust AS a WHERE";
            sSql += " a.ordername = '" + GMod.CnvSQLData(_nSLRow["orderName"].ToString()) + "'";
            sSql += " AND a.member_email = '" + GMod.CnvSQLData(_nSLRow["member_email"].ToString()) + "'";
            sSql += " AND a.member_id = '" + GMod.CnvSQLData(_nSLRow["member_id"].ToString()) + "'";
            sSql += " AND a.c24_kcode = " + _nRow["shop_no"].ToString();

            dtTable = GVar.Db.GetDataTable(sSql, true);

            if (dtTable != null && dtTable.Rows.Count == 1)
            {
                iReturn = int.Parse(dtTable.Rows[0]["ccode"].ToString());
            }

            if (iReturn == -1)
            {
                return null;
            }

            sSql = "SELECT a.code, a.code1, a.ocode, a.comp_name, a.comp_alias, a.vattype, a.sale_price_no as price_no, 0 as synctype FROM customers AS a";
            sSql += " WHERE ";
            sSql += " a.code = " + iReturn.ToString();

            dtTable = GVar.Db.GetDataTable(sSql, true);

            if (dtTable == null)
            {
                return null;
            }

            if (dtTable.Rows.Count == 1)
            {
                nRow = dtTable.Rows[0];
            }

            return nRow;
        }

        /// <summary>
        /// Loads the fixed customer for a Cafe24 key; null unless exactly one row.
        /// </summary>
        private System.Data.DataRow GetCafe24_LinkCust(string _sCcode_Link)
        {
            string sSql = string.Empty;
            System.Data.DataTable dtTable = null;
            System.Data.DataRow nRow = null;

            sSql = "SELECT a.code, a.code1, a.ocode, a.comp_name, a.comp_alias, a.vattype, a.sale_price_no as price_no, 0 as synctype FROM customers AS a";
            sSql += " WHERE ";
            sSql += " a.code = " + _sCcode_Link;

            dtTable = GVar.Db.GetDataTable(sSql, true);

            if (dtTable == null)
            {
                return null;
            }

            if (dtTable.Rows.Count == 1)
            {
                nRow = dtTable.Rows[0];
            }

            return nRow;
        }

        /// <summary>
        /// Same once-a-day log rule as SaveLog in melsavia_real_log_cafe24; types 0 to 3 have
        /// texts, so any other type writes an empty remark.
        /// </summary>
        private void SaveLog_Cafe24(System.Data.DataRow _nOrdRow, System.Data.DataRow _nRow, int _iType, System.Data.DataRow _nProdRow = null)
        {
            string sSql = string.Empty;
            string sRemarks = string.Empty;

            try
            {
                sSql = "SELECT COUNT(*) AS cnt FROM melsavia_real_log_cafe24 AS a";
                sSql += " WHERE";
                sSql += " a.c24_kcode = " + _nRow["shop_no"].ToString();
                sSql += " AND a.dealdate = '" + Program.G_Today + "'";
                sSql += " AND a.orderno = '" + GMod.CnvSQLData(_nOrdRow["order_id"].ToString()) + "'";
                sSql += " AND a.inttype = " + _iType.ToString();

                if (int.Parse(GVar.Db.ExecuteScalar(sSql, false)) == 0)
                {
                    // Types 0, 2 and 3 read order_item_code from _nProdRow.
                    switch (_iType)
                    {
                        case 0:
                            sRemarks = "주문번호: [" + _nOrdRow["order_id"].ToString() + "], 상세주문번호 : [" + _nProdRow["order_item_code"].ToString() + "]는 자료를 처리할 주문상태가 아닙니다.처리가능주문상태 : 상품준비중, 배송준비중, 배송대기, 배송보류, 배송중, 배송완료, 구매확정 ,교환완료";
                            break;
                        case 1:
                            sRemarks = "주문자명: [" + _nOrdRow["ordername"]?.ToString() + "]에 대한 거래처를 설정하지 않았습니다.";
                            break;
                        case 2:
                            sRemarks = "주문번호: [" + _nOrdRow["order_id"].ToString() + "], 상세주문번호 : [" + _nProdRow["order_item_code"].ToString() + "]에 매핑상품이 없기때문에 해당 상품은 건너뜁니다.";
                            break;
                        case 3:
                            sRemarks = "주문번호: [" + _nOrdRow["order_id"].ToString() + "], 상세주문번호 : [" + _nProdRow["order_item_code"].ToString() + "]는 자료는 수집에서 제외되었습니다※ 수집시점에 [외상결제+회원ID미매핑]건은 계속수집제외";
                            break;
                    }

                    //이력 저장
                    sSql = "";
                    sSql = "INSERT INTO melsavia_real_log_cafe24 (c24_kcode, dealdate, orderno, inttype, remarks)";
                    sSql += " VALUES (";
                    sSql += " " + _nRow["shop_no"].ToString();
                    sSql += ", '" + Program.G_Today + "'";
                    sSql += ", '" + GMod.CnvSQLData(_nOrdRow["order_id"].ToString()) + "'";
                    sSql += ", " + _iType.ToString();
                    sSql += ", '" + GMod.CnvSQLData(sRemarks) + "'";
                    sSql += " )";

                    GVar.Db.ExecuteNonQuerySilent(sSql);
                }
            }
            catch (Exception ex)
            {
                sRemarks = ex.Message.ToString();
            }
        }

        /// <summary>
        /// 재고조정
        /// </summary>
        private void UpdateProdQty_Allalor_Cafe24(bool _bMainYn = true)
        {
            System.Data.DataTable dtTable = null;
            string strSql = string.Empty;

            // Same queue walk as UpdateProdQty_Allalor over the Cafe24 tables, pushing through
            // UpdateCafe24ProdQty_Allalor.
            strSql = "SELECT a.code, a.pcode, a.ocode";
            if (_bMainYn)
            {
                strSql += " FROM allalor_cafe24up_list AS a";
            }
            else
            {
                strSql += " FROM allalor_cafe24up_list_test AS a";
            }
            strSql += " WHERE";
            strSql += " a.godo_state = 0";
            strSql += " ORDER BY a.data_created";

            dtTable = GVar.Db.GetDataTable(strSql, true);

            if (dtTable == null)
            {
                return;
            }

            if (dtTable.Rows.Count == 0)
            {
                return;
            }

            for (int i = 0; i < dtTable.Rows.Count; i++)
            {
                System.Data.DataRow rowGrid = dtTable.Rows[i];

                // The queue row is deleted after the push call without checking its result.
                StockCurrentTable.UpdateCafe24ProdQty_Allalor(GVar.Db, int.Parse(rowGrid["pcode"].ToString()), int.Parse(rowGrid["ocode"].ToString()));

                strSql = string.Empty;

                if (_bMainYn)
                {
                    strSql = "DELETE FROM allalor_cafe24up_list WHERE code = " + rowGrid["code"].ToString();
                }
                else
                {
                    strSql = "DELETE FROM allalor_cafe24up_list_test WHERE code = " + rowGrid["code"].ToString();
                }

                if (strSql != "")
                {
                    GVar.Db.ExecuteNonQuerySilent(strSql);
                }
            }
        }

        /// <summary>
        /// Rebuilds allalor_cafe24up_list_test with one row per distinct product and office from
        /// cafe24_prod.
        /// </summary>
        private void SetTodayProdQtyTestSetting_Cafe24()
        {
            string sSql = string.Empty;
            string strSql_Insert = string.Empty;
            DataTable dt = null;

            //작업관리DB 초기화
            sSql = "DELETE FROM allalor_cafe24up_list_test";
            // Emptied first so old entries are not pushed again.
            GVar.Db.ExecuteNonQuerySilent(sSql);

            sSql = "SELECT CONCAT(' (',a.pcode,',',b.ocode,',','NOW()',')') AS insert_word FROM cafe24_prod AS a";
            // The join is on shop_no, the same key used in c24_kcode.
            sSql += " INNER JOIN cafe24_key AS b ON a.c24_kcode = b.shop_no";
            sSql += " GROUP BY a.pcode, b.ocode";
            dt = GVar.Db.GetDataTable(sSql, true);

            if (dt == null)
            {
                return;
            }

            if (dt.Rows.Count == 0)
            {
                return;
            }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (i == 0)
                {
                    strSql_Insert = dt.Rows[i]["insert_word"].ToString();
                }
                else
                {
                    strSql_Insert = strSql_Insert + " , " + dt.Rows[i]["insert_word"].ToString();
                }
            }

            if (strSql_Insert != "")
            {
                sSql = "INSERT INTO  `allalor_cafe24up_list_test` (`pcode`, `ocode`, `data_created`) VALUES ";
                sSql += strSql_Insert;
                GVar.Db.ExecuteNonQuerySilent(sSql);
            }
        }

        /// <summary>
        /// Same merge as OrderCopyT for Cafe24 orders, requiring cafe24_orderno_mast on candidates
        /// and repointing the cafe24_ord_m link.
        /// </summary>
        private void OrderCopyT_Cafe24(int _iMidx, System.Data.DataRow _GodoRow, System.Data.DataRow _nKeyRow)
        {
            string sSql = string.Empty;
            string sCopy_Midx = string.Empty;
            System.Data.DataTable dtTable = null;
            System.Data.DataTable dtTable_List = null;

            //앞서 돌린 주문데이터를 읽어서 수령인, 우편, 등급, 일자 같으면 하나로 묶기

            sSql = "SELECT";
            sSql += " b.midx, b.seq,";
            sSql += " a.orddate, a.ccode, a.consignee_name,";
            sSql += " a.consignee_zipcode, a.consignee_addr_m, a.consignee_addr_d, b.qty, p.ordersum_except";
            sSql += " FROM sale_ord_m AS a";
            sSql += " INNER JOIN sale_ord_d AS b ON a.midx = b.midx";
            sSql += " INNER JOIN product_m AS p ON b.pcode = p.code";
            sSql += " WHERE";
            sSql += " a.midx = " + _iMidx.ToString();
            sSql += " AND (a.consignee_name <> '' AND CONCAT(a.consignee_zipcode, a.consignee_zipcode, a.consignee_addr_m, a.consignee_addr_d) <> '')";
            sSql += " ORDER BY b.seq";

            dtTable = GVar.Db.GetDataTable(sSql, true);

            if (dtTable == null)
            {
                return;
            }

            if (dtTable.Rows.Count == 0)
            {
                return;
            }

            //음수 수량건이 있다면 취소
            if (dtTable.Select(" qty < 0 ").Length != 0) { return; }

            //묶음 처리 예외 상품이 있다면 중지
            if (dtTable.Select(" ordersum_except = 1 ").Length != 0) { return; }

            int iMidx = (int)dtTable.Rows[0]["midx"];
            int iCcode = (int)dtTable.Rows[0]["ccode"];
            string sOrddate = System.Convert.ToDateTime(dtTable.Rows[0]["orddate"].ToString()).ToString("yyyy-MM-dd");
            string sConsigneeName = dtTable.Rows[0]["consignee_name"].ToString();
            string sConsigneeZipcode = dtTable.Rows[0]["consignee_zipcode"].ToString();
            string sConsigneeAddrM = dtTable.Rows[0]["consignee_addr_m"].ToString();
            string sConsigneeAddrD = dtTable.Rows[0]["consignee_addr_d"].ToString();

            sSql = "SELECT a.midx FROM sale_ord_m AS a ";
            sSql += " INNER JOIN sale_ord_d AS b ON a.midx = b.midx";
            sSql += " WHERE 1 = 1";
            sSql += string.Format(" AND a.midx <> {0}", iMidx);
            sSql += string.Format(" AND a.ccode = {0}", iCcode);
            sSql += string.Format(" AND a.orddate between ADDDATE('{0}',-1) AND '{1}'", sOrddate, sOrddate);
            sSql += string.Format(" AND a.consignee_name = '{0}'", GMod.CnvSQLData(sConsigneeName));
            sSql += string.Format(" AND a.consignee_zipcode = '{0}'", GMod.CnvSQLData(sConsigneeZipcode));
            sSql += string.Format(" AND a.consignee_addr_m = '{0}'", GMod.CnvSQLData(sConsigneeAddrM));
            sSql += string.Format(" AND a.consignee_addr_d = '{0}'", GMod.CnvSQLData(sConsigneeAddrD));


            //출력물이 인쇄된 건은 재취합 되지 않음
            sSql += " AND a.print_moto_yn = 0 ";

            // Only candidates with lines imported from Cafe24 qualify.
            sSql += " AND b.cafe24_orderno_mast <> ''";

            sSql += " GROUP BY a.midx";
            sSql += " ORDER BY a.midx desc";

            dtTable_List = GVar.Db.GetDataTable(sSql, true);
            if (dtTable_List == null)
            {
                return;
            }

            if (dtTable_List.Rows.Count == 0)
            {
                return;
            }

            // Candidate choice follows the same line checks as GetOrderCopy.
            sCopy_Midx = GetOrderCopy_Cafe24(dtTable_List);

            if (sCopy_Midx == "")
            {
                return;
            }

            bool bCopyOkYn = true;

            SaleOrderMstTable MainTable_Mst = new SaleOrderMstTable(GVar.Db);
            SaleOrderDetTable MainTable_Det = new SaleOrderDetTable(GVar.Db);

            for (int i = 0; i < dtTable.Rows.Count; i++)
            {
                DataRow dataRowGrid = dtTable.Rows[i];

                if (!MainTable_Det.DataRowCopy(sCopy_Midx, dataRowGrid))
                {
                    bCopyOkYn = false;
                    break;
                }
            }

            if (bCopyOkYn)
            {
                // On success the link follows the lines to the merged order.
                sSql = "UPDATE cafe24_ord_m AS a";
                sSql += " SET";
                sSql += " a.midx = " + sCopy_Midx;
                sSql += " WHERE";
                sSql += " a.c24_kcode = " + _nKeyRow["shop_no"].ToString();
                sSql += " AND a.midx = " + _iMidx.ToString();
                sSql += " AND a.order_id = '" + GMod.CnvSQLData(_GodoRow["order_id"].ToString()) + "'";

                GVar.Db.ExecuteNonQuerySilent(sSql);

                //최종 내부 주문건 체크함수

                if (GVar.Db.GetRowCount("sale_ord_d", "midx = " + _iMidx.ToString()) == 0)
                {
                    MainTable_Mst.DeleteEmptyMaster(_iMidx);
                    return;
                }
            }
            else
            {
                // On failure the moved lines go back through the rollback columns.
                sSql = "UPDATE sale_ord_d AS a SET";
                sSql += " a.midx = a.midx_rollback";
                sSql += " , a.seq = a.seq_rollback";
                sSql += " , a.remarks = ''";
                sSql += " WHERE";
                sSql += " a.midx = " + sCopy_Midx;
                sSql += " AND a.midx_rollback = " + _iMidx.ToString();

                if (GVar.Db.ExecuteNonQuerySilent(sSql) > 0)
                {
                    sSql = "UPDATE sale_ord_d AS a SET";
                    sSql += " a.midx_rollback = 0";
                    sSql += " , a.seq_rollback = 0";
                    sSql += " WHERE";
                    sSql += " a.midx = " + _iMidx.ToString();

                    GVar.Db.ExecuteNonQuerySilent(sSql);
                }
            }
        }

        /// <summary>
        /// Same candidate checks as GetOrderCopy, reading cafe24_orderno_mast in the line query.
        /// </summary>
        private string GetOrderCopy_Cafe24(System.Data.DataTable _dtTable)
        {
            string sReturn = "";
            string strSql = string.Empty;
            System.Data.DataTable dtCheck = null;

            bool bBreakYn = false;

            double dbqty = 0;
            double dbout_tot_qty = 0;
            double dbdelivery_qty = 0;

            foreach (System.Data.DataRow nRow in _dtTable.Rows)
            {
                dtCheck = null;
                strSql = "SELECT b.qty, b.cafe24_orderno_mast, b.picking_printyn, p.ordersum_except, b.out_tot_qty, b.delivery_qty";
                strSql += " FROM sale_ord_m AS a";
                strSql += " INNER JOIN sale_ord_d AS b ON a.midx = b.midx";
                strSql += " INNER JOIN product_m AS p ON b.pcode = p.code";
                strSql += " WHERE";
                strSql += " a.midx = " + nRow["midx"].ToString();
                strSql += " ORDER BY b.seq";

                dtCheck = GVar.Db.GetDataTable(strSql, true);

                if (dtCheck != null && dtCheck.Rows.Count > 0)
                {
                    bBreakYn = false;

                    // A line failing any of the four tests rejects the candidate.
                    foreach (System.Data.DataRow rowG in dtCheck.Rows)
                    {
                        dbqty = double.Parse(rowG["qty"].ToString());
                        dbout_tot_qty = double.Parse(rowG["out_tot_qty"].ToString());
                        dbdelivery_qty = double.Parse(rowG["delivery_qty"].ToString());

                        // qty <= out_tot_qty 이고, delivery_qty != 0이면 공백으로 생성
                        if (Math.Abs(dbqty) <= Math.Abs(dbout_tot_qty)
                            && dbdelivery_qty != 0) { bBreakYn = true; break; }
                        if (double.Parse(rowG["qty"].ToString()) < 0) { bBreakYn = true; break; }
                        if (int.Parse(rowG["picking_printyn"].ToString()) > 0) { bBreakYn = true; break; } //출력된 모든 건의 경우 제완료로직이 타므로 체크
                        if (rowG["ordersum_except"].ToString() == "True") { bBreakYn = true; break; }
                    }

                    if (!bBreakYn)
                    {
                        sReturn = nRow["midx"].ToString();
                    }

                    if (sReturn != "")
                    {
                        break;
                    }
                }
            }

            return sReturn;
        }
        #endregion

        /// <summary>
        /// 수금생성
        /// </summary>
        /// <param name="_iOrdKey">주문 midx</param>
        /// <param name="nRow">주문 데이터</param>
        /// <param name="_DestDate">기본 수금일자</param>
        /// <param name="_nRow_Cust">거래처</param>
        private void SaveRecv_Allalor(int _iOrdKey, System.Data.DataRow nRow, System.DateTime _DestDate, System.Data.DataRow _nRow_Cust)
        {
            RecvPayTable dbRecv = new RecvPayTable(GVar.Db);

            DataTable dtTableRecv = null;

            string sSql = string.Empty;
            double dbTotalAmt = 0;

            double dbSavePoint = 0;

            // Receive row for a synctype 1 order: the amount is the sum of the order's sale_ord_d
            // tot_amt, including negative and shipping lines.
            sSql = "";
            sSql = "SELECT";
            sSql += " IFNULL(SUM(a.tot_amt),0) AS tot_amt "; // 합계
            sSql += " FROM sale_ord_d AS a";
            sSql += " WHERE";
            sSql += " a.midx = " + _iOrdKey.ToString();

            dbTotalAmt = double.Parse(GVar.Db.ExecuteScalar(sSql, true));

            sSql = string.Empty;

            // Empty receive layout copied from LoadDataReceipt.
            dtTableRecv = LoadDataReceipt().Copy();

            if (dtTableRecv == null)
            {
                return;
            }

            dbRecv.GetNewRow(dtTableRecv);
            dtTableRecv.Rows[0].AcceptChanges();

            System.Data.DataRow nRow_Receipt = dtTableRecv.Rows[0];

            // Receivable after this receipt, from Get_cur.
            TableBase.ChangedAssign(nRow_Receipt, "cur_recvbl", Get_cur(_nRow_Cust["code"].ToString(), dbTotalAmt));
            TableBase.ChangedAssign(nRow_Receipt, "ocode", int.Parse(_nRow_Cust["ocode"].ToString()));

            // Payment date when present, else the order date passed in.
            if (nRow["paymentDt"] == DBNull.Value || nRow["paymentDt"].ToString() == "0000-00-00 00:00:00")
            {
                TableBase.ChangedAssign(nRow_Receipt, "dealdate", _DestDate);
            }
            else
            {
                TableBase.ChangedAssign(nRow_Receipt, "dealdate", System.Convert.ToDateTime(nRow["paymentDt"].ToString()).ToString("yyyy-MM-dd"));
            }

            TableBase.ChangedAssign(nRow_Receipt, "ccode", int.Parse(_nRow_Cust["code"].ToString()));
            TableBase.ChangedAssign(nRow_Receipt, "gcode", 0);
            TableBase.ChangedAssign(nRow_Receipt, "dealtype", 0);
            TableBase.ChangedAssign(nRow_Receipt, "amount", dbTotalAmt);



            TableBase.ChangedAssign(nRow_Receipt, "dc", 0);

            TableBase.ChangedAssign(nRow_Receipt, "usepoint", 0);
            TableBase.ChangedAssign(nRow_Receipt, "total", dbTotalAmt);

            TableBase.ChangedAssign(nRow_Receipt, "savepoint", dbSavePoint);

            TableBase.ChangedAssign(nRow_Receipt, "charge_code", 0);

            // The order number from the shop goes into the remark.
            TableBase.ChangedAssign(nRow_Receipt, "remarks", "고도몰4 주문번호 : " + nRow["orderNo"].ToString());
            TableBase.ChangedAssign(nRow_Receipt, "input_type", DataInputPath.BASIC);
            TableBase.ChangedAssign(nRow_Receipt, "data_creator", 0);
            TableBase.ChangedAssign(nRow_Receipt, "data_creator_name", "(미지정)");
            TableBase.ChangedAssign(nRow_Receipt, "data_updater", 0);
            TableBase.ChangedAssign(nRow_Receipt, "data_updater_name", "(미지정)");

            // Account posting runs only after a successful insert.
            if (dbRecv.InsertRow_Biz(nRow_Receipt, true, TableBase.BizMode.SALE, false))
            {
                dbRecv.SetAccount(GVar.Db, dtTableRecv, TableBase.BizMode.SALE, TableBase.SaveMode.ADDNEW, -1);
            }
        }

        /// <summary>
        /// Same nidx = -1 layout query as SaveRecv, returning no rows and only columns.
        /// </summary>
        private System.Data.DataTable LoadDataReceipt()
        {
            string _sSql = " select  m.nidx, m.dealdate,  m.ocode, m.ccode, c.comp_alias, c.comp_name,  m.amount, m.total, m.dc, m.dealtype,  m.fee, m.subcode, m.submemo,  m.expiredate, m.charge_code,  e3.name as charge_name, m.remarks,  m.dealidx, m.input_type,  m.billnote_code, bi.code as billnote_name,  m.card_code, cc.name as card_name,  m.bankbook_code, bb.name as bank_name,  m.`savepoint`,  m.usepoint,  m.amount + m.dc + m.usepoint as oldtot,  m.usepoint - m.`savepoint` as oldpoint, m.gcode, ct.const_name as const_name, m.accountbook_code, m.data_creator, e2.name as data_creator_name,  m.data_updater, e3.name as data_updater_name,  m.data_updated, m.data_created, c.cur_arrear - c.cur_recvbl as cur_arrear, c.cur_recvbl - c.cur_arrear  as cur_recvbl, m.ret_pair_nidx, m.approvaltype, 0 as vat, '00' as allot, m.changemoney, m.userstype from receive as m  inner join customers as c on m.ccode = c.code  left join employees as e1 on m.data_updater = e1.code  left join employees as e2 on m.data_creator = e2.code  left join employees as e3 on m.charge_code = e3.code  LEFT JOIN billnote as bi ON m.billnote_code = bi.code  LEFT JOIN credit_card as cc on m.card_code = cc.nidx  LEFT JOIN bankbook as bb on m.bankbook_code = bb.nidx  LEFT JOIN constrt as ct ON m.gcode = ct.code  where m.nidx = -1 ";
            return GVar.Db.GetDataTable(_sSql, true, true);
        }

        /// <summary>
        /// Returns the customer's cur_recvbl minus the amount, as text; 0 when the customer row is
        /// missing.
        /// </summary>
        private string Get_cur(string _ccode, double _dTotal)
        {
            string sSql;
            double dbTotalAmt = 0;

            sSql = " SELECT cur_arrear, cur_recvbl FROM customers ";
            // Parsing the code as int before concatenation keeps only a numeric value in the
            // query.
            sSql += " WHERE code = " + int.Parse(_ccode).ToString();
            DataTable dtReceipt = GVar.Db.GetDataTable(sSql, true);

            // A customer with cur_recvbl 50000 and an amount of 12000 gives '38000'.
            if (dtReceipt.Rows.Count > 0)
            {
                //기존 DB미수금에서 차감하기
                dbTotalAmt = double.Parse(dtReceipt.Rows[0]["cur_recvbl"].ToString()) - _dTotal;
            }
            return dbTotalAmt.ToString();
        }

        /// <summary>
        /// Adds an order number and detail sno pair to allalor_except_order unless already present;
        /// ExceptOrdYn checks the same pair.
        /// </summary>
        private void InsertExceptOrd(string _sOrderNo, string _sDetail_Sno)
        {
            string strSql = string.Empty;

            // The existence check prevents duplicate rows for one pair.
            if (GVar.Db.GetRowCount("allalor_except_order", "orderNo = '" + GMod.CnvSQLData(_sOrderNo) + "' AND detail_sno = '" + GMod.CnvSQLData(_sDetail_Sno) + "'") == 0)
            {
                strSql = "INSERT INTO `allalor_except_order` (`orderNo`, `detail_sno`) VALUES (";
                strSql += string.Format("'{0}', '{1}')", GMod.CnvSQLData(_sOrderNo), GMod.CnvSQLData(_sDetail_Sno));
                GVar.Db.ExecuteNonQuerySilent(strSql);
            }
        }

        /// <summary>
        /// True when the pair is on the exception list.
        /// </summary>
        private bool ExceptOrdYn(string _sOrderNo, string _sDetail_Sno)
        {
            if (GVar.Db.GetRowCount("allalor_except_order", "orderNo = '" + GMod.CnvSQLData(_sOrderNo) + "' AND detail_sno = '" + GMod.CnvSQLData(_sDetail_Sno) + "'") > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 숫자 반올림 함수.
        /// </summary>
        /// <param name="values">반올림될 숫자</param>
        /// <returns>숫자 반환.</returns>
        private decimal Change(object values)
        {
            // Rounds to five decimals before converting to decimal; the argument must be a boxed
            // double or the cast throws.
            return Convert.ToDecimal(Math.Round((double)values, 5));
        }

        /// <summary>
        /// double형으로 변환하는 함수
        /// </summary>
        /// <param name="_value">변환할 문자열</param>
        /// <returns>double형식의 데이터 반환</returns>
        private double ConvertToDouble(string _value)
        {
            // Null, empty or unparsable text gives 0.
            double dReturn = 0;

            if (_value == null || _value == string.Empty)
            {
                dReturn = 0;
            }
            else
            {
                if (!double.TryParse(_value, out dReturn))
                {
                    dReturn = 0;
                }
            }

            return dReturn;
        }

        /// <summary>
        /// decimal형으로 변환하는 함수
        /// </summary>
        /// <param name="_value">변환할 문자열</param>
        /// <returns>decimal형식의 데이터 반환</returns>
        private decimal ConvertToDecimal(string _value)
        {
            // Same rule for decimal: null, empty or unparsable text gives 0.
            decimal dReturn;

            if (_value == null || _value == string.Empty)
            {
                dReturn = 0;
            }
            else
            {
                if (!decimal.TryParse(_value, out dReturn))
                {
                    dReturn = 0;
                }
            }

            return dReturn;
        }

        /// <summary>
        /// 숫자 포맷 변경
        /// </summary>
        /// <param name="_conval">변경할 숫자</param>
        /// <param name="_decimalplaces">소수 자리수</param>
        /// <param name="_showcomma">콤마</param>
        /// <param name="_showzero">0표시</param>
        /// <returns></returns>
        private string GetDecimalFormat(double _conval, int _decimalplaces, bool _showcomma = true, bool _showzero = true)
        {
            // Builds a format string from the options; 3.5 with two places and commas gives
            // '{0:#,##0.##}', which prints '3.5'.
            string strVal = string.Empty;
            int iDecimalplaces = 0;

            // Decimals are kept when _showzero is true or the value has a fraction; 1234 with
            // _showzero false gives '{0:#,##0}' and '1,234'.
            if (_showzero || _conval != Math.Round(_conval))
            {
                iDecimalplaces = _decimalplaces;
            }

            string strFmt = string.Empty;
            strFmt = "{0:";
            if (_showcomma)
            {
                // '#,##0' adds thousands separators and keeps at least one integer digit.
                strFmt += "#,##";
            }
            strFmt += "0";
            if (iDecimalplaces > 0)
            {
                strFmt += ".";
                // '#' places drop trailing zeros, so 2.50 with two places prints '2.5'.
                strFmt = strFmt.PadRight(strFmt.Length + iDecimalplaces, '#');
            }
            strFmt += "}";

            return string.Format(strFmt, _conval);
        }

        /// <summary>
        /// 환경설정값 불러오기
        /// </summary>
        /// <param name="_key">키값</param>
        /// <param name="_defaultValue">저장된 키값이 없을 경우 설정값</param>
        /// <returns></returns>
        private string OptionGetValue(string _key, string _defaultValue)
        {
            // GetMaxData returns the largest optvalue for the key; an empty result gives the
            // default.
            string sValue = GVar.Db.GetMaxData("options", "optvalue", "optname = '" + _key + "'");

            if (sValue == string.Empty)
            {
                return _defaultValue;
            }

            return sValue;
        }

        /// <summary>
        /// 왼쪽이나 오른쪽을 공백으로 채움
        /// </summary>
        /// <param name="text">원본 문자열</param>
        /// <param name="length">총 길이</param>
        /// <param name="isLeftPad">왼쪽 공백 여부</param>
        /// <returns></returns>
        private string KorPad(string text, int length, bool isLeftPad)
        {
            // Returns a string of exactly 'length' bytes in the system default encoding, padded
            // with spaces on the right, or on the left when isLeftPad is set; longer text is cut
            // at 'length' bytes, with a trailing half of a two-byte character replaced by a space.
            if (length == 0)
            {
                return "";
            }

            byte[] bTarget = null;
            byte[] bPadded = new byte[length];
            // The buffer starts as all spaces, so unused bytes become padding.
            for (int i = 0; i < bPadded.Length; i++)
            {
                bPadded[i] = System.Text.Encoding.Default.GetBytes(" ")[0];
            }

            // Null text returns only spaces.
            if (text == null)
            {
                return System.Text.Encoding.Default.GetString(bPadded, 0, bPadded.Length);
            }

            try
            {
                // Encoding errors return an empty string.
                bTarget = System.Text.Encoding.Default.GetBytes(text);
            }
            catch (Exception ex)
            {
                ex = null;
                return "";
            }

            // Text that fits is copied to the start, or to the end when left-padding; 3 bytes into
            // 5 left-padded gives two spaces and then the text.
            if (bTarget.Length <= length)
            {
                if (isLeftPad)
                {
                    System.Array.Copy(bTarget, 0, bPadded, length - bTarget.Length, bTarget.Length);
                }
                else
                {
                    System.Array.Copy(bTarget, 0, bPadded, 0, bTarget.Length);
                }
            }
            else
            {
                // Counts trailing high-bit bytes before the cut; with bytes 2–3 forming one
                // character and byte 4 starting another, the count is 3, odd, so byte 4 becomes a
                // space.
                int iCount = 0;
                for (int i = length - 1; i >= 0; i--)
                {
                    if ((bTarget[i] & 0x80) == 0)
                    {
                        break;
                    }
                    iCount++;
                }

                // An odd count means the last kept byte is the first half of a two-byte character.
                if (iCount % 2 == 1)
                {
                    bTarget[length - 1] = System.Text.Encoding.Default.GetBytes(" ")[0];
                }
                System.Array.Copy(bTarget, 0, bPadded, 0, length);
            }

            // Decoding errors return an empty string.
            try
            {
                return System.Text.Encoding.Default.GetString(bPadded, 0, bPadded.Length);
            }
            catch (Exception ex)
            {
                ex = null;
                return "";
            }
        }

    }
}
