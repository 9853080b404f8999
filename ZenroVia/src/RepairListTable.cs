/*
 * Queues records in the repairlist table for later recalculation, and computes customer or office
 * balances from raw transactions. InsertList adds or refreshes a pending entry (repair_state 0)
 * for a key and type, but only when the repair-collect option is on or the call is forced.
 * DeleteList removes an entry by code. RealBaln and OfficeRealBaln rebuild a balance from the
 * begin-month opening plus purchase or sale totals, minus payments or receipts. LastValue checks
 * that rebuilt figure against the balance stored on the customer and queues a type 3 entry when
 * they differ.
 */
using System;
using System.Data;

namespace ZenroVia
{
    /// <summary>
    /// 정비리스트에
    /// </summary>
    class RepairListTable
    {
        /// <summary>
        /// InsertList compares _iType with the literal 4, the value this member carries, to pick
        /// its date-tracking branch.
        /// </summary>
        public enum RepairType { SaleDayPcnt = 4 } // 일자별 재계산(cale_date 기록) 유형

        /// <summary>
        /// Returns the code of the pending entry it found or created. It returns -1 when the option
        /// is off and the call is not forced, when a non-date type already has a pending entry,
        /// when the type 4 lookup fails, or when the insert affects no rows.
        /// </summary>
        public static int InsertList(MjLib.DB.Database _db, int _iType, int _iKey , string _sDate = "", bool _bComPulsion = false)
        {
            string strQuery = string.Empty;
            int iCode = -1;
            System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
            
            // _bComPulsion bypasses the option, so forced calls queue an entry even when the
            // collect option is off.
            if (Program.G_OptRepairCollectYn == false && _bComPulsion == false)
            {
                return iCode;
            }

            //고객 일 경우
            if (_iType == 4)
            {
                // Type 4 entries also carry cale_date, the earliest date to recompute from. One
                // pending row per key is reused, and its date only ever moves earlier.
                string sCode = string.Empty;
                string sCaleDate = string.Empty;
                DataTable tbl = null;
                
                strQuery = "";
                strQuery = "SELECT a.code";
                strQuery += ", IFNULL(a.cale_date,'') as cale_date";
                strQuery += " FROM repairlist AS a WHERE";
                strQuery += " a.repair_state = 0";
                strQuery += " AND a.repair_type = " + _iType.ToString();
                strQuery += " AND a.key_code  = '" + _iKey.ToString() + "'";
                // Finds an unprocessed entry of this type and key, with key_code compared as
                // quoted text. If several match, only the first row is used.
                tbl = _db.GetDataTable(strQuery, true, true);

                if (tbl != null)
                {
                    if (tbl.Rows.Count > 0)
                    {
                        sCode = tbl.Rows[0]["code"].ToString();
                        sCaleDate = tbl.Rows[0]["cale_date"].ToString();
                        
                        // An empty cale_date (NULL turned into '' by IFNULL) is simply filled with
                        // _sDate.
                        if (sCaleDate == "")
                        {
                            //날짜 갱신
                            strQuery = "";
                            strQuery = "UPDATE repairlist SET";
                            strQuery = strQuery + " cale_date = '" + EscapeSqlLiteral(_sDate) + "'";

                            if (_bComPulsion == true)
                            {
                                //강제 수수금일 경우 재검색 우선순위를 제일 먼저로 처리 하기 위해 data_created를 아무값이나 넣는다.
                                strQuery += " , data_created = '1000-01-01 01:01:01'";
                            }
                            
                            strQuery += " Where";
                            strQuery = strQuery + " code = " + sCode;
                            _db.ExecuteNonQuerySilent(strQuery);
                        }
                        else
                        {
                            // Both values go through Convert.ToDateTime, so an unparsable _sDate
                            // throws here. The stored date is replaced only when _sDate is
                            // earlier. For example, a stored day 10 with a new day 5 of the same
                            // month becomes day 5, while a new day 12 leaves day 10. A forced call
                            // that is not earlier leaves data_created untouched.
                            if(System.DateTime.Compare(System.Convert.ToDateTime(_sDate),System.Convert.ToDateTime(sCaleDate)) < 0 )
                            {
                                //날짜 갱신
                                strQuery = "";
                                strQuery = "UPDATE repairlist SET";
                                strQuery = strQuery + " cale_date = '" + EscapeSqlLiteral(_sDate) + "'";

                                if (_bComPulsion == true)
                                {
                                    //강제 수수금일 경우 재검색 우선순위를 제일 먼저로 처리 하기 위해 data_created를 아무값이나 넣는다.
                                    strQuery += " , data_created = '1000-01-01 01:01:01'";
                                }

                                strQuery += " Where";
                                strQuery = strQuery + " code = " + sCode;
                                _db.ExecuteNonQuerySilent(strQuery);
                            }
                        }
                        
                        // Whether or not the date moved, the existing entry's code is returned, so
                        // repeated calls share one row.
                        iCode = Int32.Parse(sCode);
                    }
                    else
                    {
                        // With no pending entry, a new one is inserted carrying _sDate. A forced
                        // call stores the fixed early data_created in place of NOW().
                        sbQuery = new System.Text.StringBuilder();
                        sbQuery = new System.Text.StringBuilder();

                        strQuery = string.Format("INSERT INTO {0}(key_code, repair_type, cale_date, data_created) VALUES (", "repairlist");
                        _db.InsertAppendA(sbQuery, _iKey);
                        _db.InsertAppendN(sbQuery, _iType);
                        _db.InsertAppendA(sbQuery, _sDate);
                        
                        if (_bComPulsion == true)
                        {
                            _db.InsertAppendN(sbQuery, "'1000-01-01 01:01:01'");
                        }
                        else
                        {
                            _db.InsertAppendN(sbQuery, "NOW()");
                        }

                        sbQuery.Append(")");

                        strQuery += sbQuery.ToString();

                        // iCode stays -1 if the insert affects no rows.
                        if (_db.ExecuteNonQuerySilent(strQuery) > 0)
                        {
                            iCode = _db.GetLastInsertID();
                        }
                    }
                }

            }
            else
            {
                // Other types keep no date. If a pending entry already exists for this type and
                // key, nothing changes and -1 is returned; otherwise a row is inserted.
                strQuery = "";
                strQuery = "SELECT COUNT(*) AS cnt";
                strQuery += " FROM repairlist AS a";
                strQuery += " WHERE";
                strQuery += " a.repair_state = 0 ";
                strQuery = strQuery + " AND a.repair_type = " + _iType.ToString();
                strQuery = strQuery + " AND a.key_code  = '" + _iKey.ToString() + "'";

                // The scalar text goes through Int32.Parse, so an empty or non-numeric result
                // throws FormatException instead of returning.
                if (Int32.Parse(_db.ExecuteScalar(strQuery,false).ToString()) != 0)
                    return iCode;

                sbQuery = new System.Text.StringBuilder();
                sbQuery = new System.Text.StringBuilder();

                strQuery = string.Format("INSERT INTO {0}(key_code, repair_type, data_created) VALUES (", "repairlist");
                _db.InsertAppendA(sbQuery, _iKey);
                _db.InsertAppendN(sbQuery, _iType);
                _db.InsertAppendN(sbQuery, "NOW()");
                sbQuery.Append(")");

                strQuery += sbQuery.ToString();

                if (_db.ExecuteNonQuerySilent(strQuery) > 0)
                {
                    iCode = _db.GetLastInsertID();
                }
            }

            return iCode;
        }
        
        /// <summary>
        /// Removes one entry by code whatever its repair_state. The affected-row count is ignored.
        /// </summary>
        public static void DeleteList( MjLib.DB.Database _db,int _iCode)
        {
            string strQuery = string.Empty;
            
            strQuery = "DELETE FROM repairlist WHERE code = " + _iCode.ToString();
            _db.ExecuteNonQuerySilent(strQuery);
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslash added for a quote is
        /// not doubled again. For example, a'b becomes a\'b and a\b becomes a\\b. A null value is
        /// returned as null.
        /// </summary>
        private static string EscapeSqlLiteral(string _value)
        {
            if (_value == null)
                return _value;

            return _value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Returns a customer's current balance: arrears for BUY, receivables for any other mode. A
        /// failed or empty customer lookup falls back to a full RealBaln recomputation from the
        /// begin month.
        /// </summary>
        public static double LastValue(int _iCust, BizMode _biz_mode)
        {
            string strQuery = string.Empty;
            string sLandDate = string.Empty;
            double dbCurBaln = 0;
            double dbBefBaln = 0;
            double dbReaRealBaln = 0;
            DataTable tblCust = null;

            strQuery = "";
            strQuery = strQuery + "SELECT a.bef_date ";

            // Both branches alias their columns to cur_baln and bef_baln, so the code below reads
            // a single pair of names.
            if(_biz_mode == BizMode.BUY)
            {
                strQuery = strQuery + " ,a.cur_arrear as cur_baln, a.bef_arrear as  bef_baln";
            }
            else
            {
                strQuery = strQuery + " ,a.cur_recvbl as cur_baln, a.bef_recvbl as  bef_baln";
            }

            strQuery = strQuery + " FROM customers AS a";
            strQuery = strQuery + " WHERE";
            strQuery = strQuery + " a.code = " + _iCust.ToString();

            // Uses the shared GVar.Db connection, unlike InsertList, which takes one as an
            // argument.
            tblCust = GVar.Db.GetDataTable(strQuery, true, true);

            if (tblCust == null)
            {
                //리얼잔고를 구한다.
                dbReaRealBaln = RealBaln(_iCust, _biz_mode);
            }
            else
            {
                if (tblCust.Rows.Count == 0)
                {
                    //리얼잔고를 구한다.
                    dbReaRealBaln = RealBaln(_iCust, _biz_mode);
                }
                else
                {
                    // With the real-balance option on, the stored balance is checked: bef_baln
                    // plus the net movement after bef_date should equal cur_baln.
                    if (Program.G_OptRealBalanceYn == true)
                    {
                        //금액 얻기
                        dbCurBaln = double.Parse(tblCust.Rows[0]["cur_baln"].ToString());
                        dbBefBaln = double.Parse(tblCust.Rows[0]["bef_baln"].ToString());

                        //날짜 얻기
                        if (tblCust.Rows[0]["bef_date"].ToString() != "")
                        {
                            // Only a non-empty bef_date serves as the checkpoint. Without one, the
                            // balance is recomputed from the begin month.
                            sLandDate = string.Format("{0:yyyy-MM-dd}", tblCust.Rows[0]["bef_date"]);
                        }

                        if (sLandDate == "")
                        {
                            //리얼잔고를 구한다.
                            dbReaRealBaln = RealBaln(_iCust, _biz_mode);
                        }
                        else
                        {
                            // For example, bef_baln 100000 and a net movement of 20000 after
                            // bef_date give 120000. If cur_baln is also 120000, that value is
                            // returned.
                            dbReaRealBaln = dbBefBaln + RealBaln(_iCust, _biz_mode, sLandDate);

                            // The comparison is exact double equality, so any difference sends the
                            // method down the full-recompute path.
                            if (dbCurBaln != dbReaRealBaln)
                            {
                                dbReaRealBaln = RealBaln(_iCust, _biz_mode);
                                // Queues type 3 with no date through InsertList's non-date branch.
                                // Because the call is not forced, this happens only when the
                                // collect option is on.
                                InsertList(GVar.Db, 3, _iCust);
                            }
                        }
                    }
                    else
                    {
                        // With the option off, the stored value is returned as is, with no queries
                        // beyond the customer lookup.
                        dbReaRealBaln = double.Parse(tblCust.Rows[0]["cur_baln"].ToString());
                    }
                }
            }

            return dbReaRealBaln;
        }

        //고객의 리얼 잔고를 구한다.
        public static double RealBaln(int _iCust, BizMode _biz_mode, string _BefDate = "")
        {
            // Without _BefDate, the result is the begin-month opening balance, plus purchase or
            // sale detail totals, minus payments or receipts (amount + dc + usepoint) from the
            // begin month's first day on. With _BefDate, the opening is taken as 0 and only
            // movements strictly after that date are summed, giving the change since then. Returns
            // 0 when the customer has no begin-balance row for that month or its biztype does not
            // match.
            double dbAnserValue = 0;
            string sBeginDate, sBeginMonth, sQuery;

            string sBuyKey = String.Empty;
            string sBuyDetail = String.Empty;
            string sPayKey = String.Empty;
            string sBeginKey = string.Empty;
            string sBalnKey = String.Empty;
            DataTable tblBeginCust, tblMonthCust;

            // Passing DateTime.MinValue makes GetLastBeginMonth return the latest begin month from
            // Program without a query.
            sBeginMonth = GetLastBeginMonth(GVar.Db, DateTime.MinValue);

            if (sBeginMonth != "0000-00")
            {
                sBeginDate = sBeginMonth + "-01";
            }
            else
            {
                // With no begin month, the join below looks for yyyymm 000000 ("0000-00" with the
                // dash removed), and no lower date bound is added.
                sBeginDate = "0000-00-00";
            }

            if (_biz_mode == BizMode.BUY)
            {
                sBuyKey = "buy_m";
                sBuyDetail = "buy_d";
                sPayKey = "payment";
                sBeginKey = "begin_arrear";
                sBalnKey = "cur_arrear";
            }
            else
            {
                sBuyKey = "sale_m";
                sBuyDetail = "sale_d";
                sPayKey = "receive";
                sBeginKey = "begin_recvbl";
                sBalnKey = "cur_recvbl";
            }

            sQuery = "SELECT ";
            sQuery = sQuery + " c.code, c.code1, c.comp_name, b." + sBeginKey + ", c." + sBalnKey;

            sQuery = sQuery + " FROM";
            sQuery = sQuery + " customers AS c";

            // Because this is an INNER JOIN, a customer with no row for this begin month yields no
            // rows, and the method returns 0.
            sQuery = sQuery + " INNER JOIN customer_begin_balance AS b ON (c.code = b.ccode AND b.yyyymm = " + sBeginMonth.Replace("-", "") + ")";

            // Only customers flagged BOTH or the requested mode are included.
            sQuery = sQuery + " WHERE (c.biztype = " + ((int)BizMode.BOTH).ToString() + " OR c.biztype = " + ((int)_biz_mode).ToString() + ")";
            sQuery = sQuery + " AND c.code = " + _iCust.ToString();

            sQuery = sQuery + " ORDER BY c.code";

            tblBeginCust = GVar.Db.GetDataTable(sQuery, true, true);

            if (tblBeginCust == null || tblBeginCust.Rows.Count == 0)
                return 0;

            // Sums detail tot_amt per customer on the purchase or sale side, skipping zero-amount
            // lines.
            sQuery = "SELECT m.ccode, SUM(d.tot_amt) AS sumval FROM " + sBuyKey + " AS m";
            sQuery = sQuery + " INNER JOIN " + sBuyDetail + " AS d ON (m.midx = d.midx)";
            sQuery = sQuery + " WHERE d.tot_amt <> 0";

            if (_BefDate == "")
            {
                // A date pattern has no effect on a string argument, so the bound is sBeginDate
                // itself, the first day of the begin month.
                if (sBeginMonth != "0000-00")
                    sQuery = sQuery + " AND m.dealdate >= " + "'" + string.Format("{0:yyyy-MM-dd}", sBeginDate) + "'";
            }
            else
            {
                sQuery = sQuery + " AND m.dealdate > " + "'" + EscapeSqlLiteral(string.Format("{0:yyyy-MM-dd}", _BefDate)) + "'";
            }

            sQuery = sQuery + " AND m.ccode = " + _iCust.ToString();
            sQuery = sQuery + " GROUP BY m.ccode";

            // The second SELECT is already negated, so the purchase row and the payment row for a
            // customer can simply be added together.
            sQuery = sQuery + " UNION ALL";

            // For example, amount 40000, dc 1000 and usepoint 500 give a sumval of -41500.
            sQuery = sQuery + " SELECT ccode, SUM(amount + dc + usepoint) * -1 AS sumval FROM " + sPayKey;
            sQuery = sQuery + " WHERE amount + dc + usepoint <> 0";

            if (_BefDate == "")
            {
                if (sBeginMonth != "0000-00")
                    sQuery = sQuery + " AND dealdate >= " + "'" + string.Format("{0:yyyy-MM-dd}", sBeginDate) + "'";
            }
            else
            {
                sQuery = sQuery + " AND dealdate > " + "'" + EscapeSqlLiteral(string.Format("{0:yyyy-MM-dd}", _BefDate)) + "'";
            }

            sQuery = sQuery + " AND ccode = " + _iCust.ToString();
            sQuery = sQuery + " GROUP BY ccode";

            // A null result here is tolerated, and then only the opening value is returned.
            tblMonthCust = GVar.Db.GetDataTable(sQuery, true, true);

            // For each begin row, the matching sums are added to its opening value. dbAnserValue
            // is overwritten rather than accumulated, so with more than one row the last one wins.
            foreach (DataRow dr in tblBeginCust.Rows)
            {
                decimal decBeginValue;

                if (_BefDate == "")
                {
                    // Each value is rounded to 5 decimals and summed as decimal, which keeps
                    // binary rounding out of the total. For example, an opening of 100000 with
                    // purchases 30000 and payments -20000 gives 110000.
                    decBeginValue = System.Convert.ToDecimal(Math.Round(System.Convert.ToDouble(dr[sBeginKey].ToString()), 5));
                }
                else
                {
                    decBeginValue = System.Convert.ToDecimal(0);
                }

                if (tblMonthCust != null && tblMonthCust.Rows.Count > 0)
                {
                    // Select picks this customer's union rows, which can be a purchase row, a
                    // payment row or both.
                    foreach (DataRow drSum in tblMonthCust.Select(" ccode = " + dr["code"].ToString()))
                    {
                        decimal decSumValue = System.Convert.ToDecimal(Math.Round(System.Convert.ToDouble(drSum["sumval"].ToString()), 5));
                        decBeginValue = decBeginValue + decSumValue;
                    }
                }

                dbAnserValue = System.Convert.ToDouble(decBeginValue);
            }

            return dbAnserValue;
        }

        //영업소 리얼 잔고.
        public static double OfficeRealBaln(int _iOffice, BizMode _biz_mode, string _BefDate = "")
        {
            // Same computation as RealBaln, but over every matching customer of one office. Unlike
            // RealBaln, the per-customer results are added together.
            double dbAnserValue = 0;
            string sBeginDate, sBeginMonth, sQuery;

            string sBuyKey = String.Empty;
            string sBuyDetail = String.Empty;
            string sPayKey = String.Empty;
            string sBeginKey = string.Empty;
            string sBalnKey = String.Empty;
            DataTable tblBeginCust, tblMonthCust;

            sBeginMonth = GetLastBeginMonth(GVar.Db, DateTime.MinValue);

            if (sBeginMonth != "0000-00")
            {
                sBeginDate = sBeginMonth + "-01";
            }
            else
            {
                sBeginDate = "0000-00-00";
            }

            if (_biz_mode == BizMode.BUY)
            {
                sBuyKey = "buy_m";
                sBuyDetail = "buy_d";
                sPayKey = "payment";
                sBeginKey = "begin_arrear";
                sBalnKey = "cur_arrear";
            }
            else
            {
                sBuyKey = "sale_m";
                sBuyDetail = "sale_d";
                sPayKey = "receive";
                sBeginKey = "begin_recvbl";
                sBalnKey = "cur_recvbl";
            }

            sQuery = "SELECT ";
            sQuery = sQuery + " c.code, c.code1, c.comp_name, b." + sBeginKey + ", c." + sBalnKey;

            sQuery = sQuery + " FROM";
            sQuery = sQuery + " customers AS c";

            sQuery = sQuery + " INNER JOIN customer_begin_balance AS b ON (c.code = b.ccode AND b.yyyymm = " + sBeginMonth.Replace("-", "") + ")";

            sQuery = sQuery + " WHERE (c.biztype = " + ((int)BizMode.BOTH).ToString() + " OR c.biztype = " + ((int)_biz_mode).ToString() + ")";
            sQuery = sQuery + " AND c.ocode = " + _iOffice.ToString();

            sQuery = sQuery + " ORDER BY c.code";

            tblBeginCust = GVar.Db.GetDataTable(sQuery, true, true);

            if (tblBeginCust == null || tblBeginCust.Rows.Count == 0)
                return 0;

            sQuery = "SELECT m.ccode, SUM(d.tot_amt) AS sumval FROM " + sBuyKey + " AS m";
            sQuery = sQuery + " INNER JOIN " + sBuyDetail + " AS d ON (m.midx = d.midx)";
            sQuery = sQuery + " WHERE d.tot_amt <> 0";

            if (_BefDate == "")
            {
                if (sBeginMonth != "0000-00")
                    sQuery = sQuery + " AND m.dealdate >= " + "'" + string.Format("{0:yyyy-MM-dd}", sBeginDate) + "'";
            }
            else
            {
                sQuery = sQuery + " AND m.dealdate > " + "'" + EscapeSqlLiteral(string.Format("{0:yyyy-MM-dd}", _BefDate)) + "'";
            }

            // Transactions are filtered by the ocode stored on the purchase or sale master and on
            // the payment row itself. A transaction recorded under another office is left out even
            // if its customer belongs to this one.
            sQuery = sQuery + " AND m.ocode = " + _iOffice.ToString();
            sQuery = sQuery + " GROUP BY m.ccode";

            sQuery = sQuery + " UNION ALL";

            sQuery = sQuery + " SELECT ccode, SUM(amount + dc + usepoint) * -1 AS sumval FROM " + sPayKey;
            sQuery = sQuery + " WHERE amount + dc + usepoint <> 0";

            if (_BefDate == "")
            {
                if (sBeginMonth != "0000-00")
                    sQuery = sQuery + " AND dealdate >= " + "'" + string.Format("{0:yyyy-MM-dd}", sBeginDate) + "'";
            }
            else
            {
                sQuery = sQuery + " AND dealdate > " + "'" + EscapeSqlLiteral(string.Format("{0:yyyy-MM-dd}", _BefDate)) + "'";
            }

            sQuery = sQuery + " AND ocode = " + _iOffice.ToString();
            sQuery = sQuery + " GROUP BY ccode";

            tblMonthCust = GVar.Db.GetDataTable(sQuery, true, true);

            foreach (DataRow dr in tblBeginCust.Rows)
            {
                decimal decBeginValue;

                if (_BefDate == "")
                {
                    decBeginValue = System.Convert.ToDecimal(Math.Round(System.Convert.ToDouble(dr[sBeginKey].ToString()), 5));
                }
                else
                {
                    decBeginValue = System.Convert.ToDecimal(0);
                }

                if (tblMonthCust != null && tblMonthCust.Rows.Count > 0)
                {
                    // Union rows whose customer has no begin row in tblBeginCust are never
                    // selected, so they add nothing to the total.
                    foreach (DataRow drSum in tblMonthCust.Select(" ccode = " + dr["code"].ToString()))
                    {
                        decimal decSumValue = System.Convert.ToDecimal(Math.Round(System.Convert.ToDouble(drSum["sumval"].ToString()), 5));
                        decBeginValue = decBeginValue + decSumValue;
                    }
                }

                // For example, two customers at 50000 and -10000 give 40000.
                dbAnserValue = dbAnserValue + System.Convert.ToDouble(decBeginValue);
            }

            return dbAnserValue;
        }
    
        /// <summary>
        /// 기초월을 구한다.
        /// </summary>
        /// <returns></returns>
        public static string GetLastBeginMonth(MjLib.DB.Database _db, DateTime _destDate )
        {
            // Returns the begin month as yyyy-MM, or "0000-00" when none exists. The cached
            // Program.G_LastBeginMonth answers for MinValue or any target month after it. Only an
            // earlier or equal target queries the latest begin month at or before it, and _db is
            // used only for that query.
            if (Program.G_LastBeginMonth == "000000")
            {
                return "0000-00";
            }

            // The target becomes an integer such as YYYY03 for a March date, which is compared
            // numerically with the cached yyyyMM.
            int nDestDate = int.Parse(_destDate.ToString("yyyyMM"));

            // A target in the cached month itself falls through to the query, which then returns
            // that same month.
            if (_destDate == DateTime.MinValue || nDestDate > int.Parse(Program.G_LastBeginMonth))
                return string.Format("{0}-{1}", Program.G_LastBeginMonth.Substring(0, 4), Program.G_LastBeginMonth.Substring(4, 2));

            string strQuery = string.Format("SELECT MAX(yyyymm) FROM customer_begin_balance WHERE yyyymm <= {0}", nDestDate);

            string strYYYYMM = _db.ExecuteScalar(strQuery, false);

            // An empty or 0 result means no begin month exists at or before the target. Otherwise
            // a dash is inserted after the year, so yyyyMM becomes yyyy-MM.
            if (strYYYYMM == string.Empty || strYYYYMM == "0")
                strYYYYMM = "0000-00";
            else
                strYYYYMM = strYYYYMM.Insert(4, "-");

            return strYYYYMM;
        }
    }
}
