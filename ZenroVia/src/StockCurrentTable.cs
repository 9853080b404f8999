/*
 * Changes and reports product stock held in stock_current. UpdateQty sends a quantity change
 * either to a plain variant or to a rack-aware variant. Each variant reads the current figures,
 * chooses UPDATE or INSERT, applies the change in SQL, and then calls UpdateGodoProdQty.
 * UpdateGodoProdQty queues one pending melsavia_collect_stock row for each configured godo5_key of
 * the owner and logs skipped keys to melsavia_stock_log. Separately, GetAllalorKeepStock computes
 * stock in keep storehouses minus outstanding order quantity. UpdateGodoProdQty_Allalor and
 * UpdateCafe24ProdQty_Allalor push that figure to each mapped store key through ModGodo5 and
 * ModCafe24.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows.Forms;
using MjLib;
using MjLib.DB;

namespace ZenroVia
{
    class StockCurrentTable
    {
        /// <summary>
        /// 고도몰 상품재고 변경
        /// </summary>
        private static void UpdateGodoProdQty(Database _db, int _OCode, int _iPcode)
        {
            string sQuery = string.Empty;
            string sPartnerKey = string.Empty;
            string sApiKey = string.Empty;
            string sGodoKey = string.Empty;
            DataTable dtKey = null;

            sQuery = "SELECT a.code, a.name, a.partner_key, a.api_key FROM godo5_key AS a";
            sQuery += " WHERE";
            sQuery += " a.ocode = " + _OCode.ToString();

            dtKey = _db.GetDataTable(sQuery, true, true);
            // If the key query fails, nothing is queued and nothing is logged.
            if (dtKey == null)
                return;

            if (dtKey.Rows.Count > 0)
            {
                for (int i = 0; i < dtKey.Rows.Count; i++)
                {
                    DataRow dr = dtKey.Rows[i];
                    sPartnerKey = dr["partner_key"].ToString();
                    sApiKey = dr["api_key"].ToString();
                    sGodoKey = dr["code"].ToString();

                    // DBNull.ToString() yields an empty string, so NULL key columns are treated
                    // the same as empty ones.
                    if (sPartnerKey == "" || sApiKey == "")
                    {
                        //제휴사, apikey 없음
                        InsertStockLog(sGodoKey, _iPcode, 1, "고도몰 [제휴사고유키] 또는 [API키] 정보가 없습니다.");
                        continue;
                    }
                    if (_db.GetRowCount("godo5_prod", "g5_kcode = " + sGodoKey + " AND pcode = " + _iPcode.ToString(), true) == 0)
                    {
                        InsertStockLog(sGodoKey, _iPcode, 1, "고도몰 상품과 매핑되지않았습니다.");
                        continue;
                    }

                    sQuery = "SELECT pcode";
                    sQuery += " FROM melsavia_collect_stock";
                    sQuery += " WHERE trans_state = 0";
                    sQuery += "   AND g5_kcode=" + sGodoKey;
                    sQuery += "   AND pcode=" + _iPcode.ToString();

                    // Finding an existing pending row means the collector will pick up the product
                    // anyway, so a second request is not queued.
                    DataTable dtCollect = _db.GetDataTable(sQuery, true, false);
                    if (dtCollect != null && dtCollect.Rows.Count > 0)
                        continue;

                    sQuery = "";
                    sQuery = "INSERT INTO melsavia_collect_stock(g5_kcode, pcode, trans_state, data_created) VALUES ";
                    sQuery += "(" + sGodoKey;
                    sQuery += ", " + _iPcode.ToString();
                    sQuery += ", 0";
                    sQuery += ", NOW()";
                    sQuery += ")";

                    // An insert failure is logged, and the loop moves on to the remaining keys.
                    if (_db.ExecuteNonQuerySilent(sQuery) <= 0)
                    {
                        InsertStockLog(sGodoKey, _iPcode, 1, "재고정보 수집 실패");
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// 상품의 순수재고 가져오기
        /// </summary>
        /// <param name="_iPcode">상품코드</param>
        public static double? GetAllalorKeepStock(int _iPcode, int _OCode = 0)
        {
            double result = 0.0;

            if (_iPcode <= 1)
                return null;

            // GetRowStock_Allalor returns null only for codes of 1 or less, which were already
            // rejected above, so in practice this check does not fire.
            double? stock = GetRowStock_Allalor(_iPcode, _OCode);
            if (stock == null)
                return null;

            double orderCnt = GetOrderQty_Allalor(_iPcode, _OCode);

            result = (double)stock - orderCnt;

            return result;
        }

        /// <summary>
        /// 상세구분이 있는 상품이면 밑에 상세상품의 총 재고를 가져오도록함.
        /// </summary>
        public static double? GetRowStock_Allalor(int _iPcode, int _OCode)
        {
            double result = 0.0;

            if (_iPcode <= 1)
                return null;

            string sQuery = string.Empty;

            sQuery = "SELECT SUM(qty) FROM stock_current AS a";
            sQuery += " INNER JOIN storehouses AS b ON a.scode = b.code";
            sQuery += " WHERE";
            sQuery += " a.pcode  = " + _iPcode.ToString();
            sQuery += " AND b.keep = 1";
            if (_OCode > 0)
                sQuery += " AND a.ocode = " + _OCode.ToString();
            string sValue = GVar.Db.ExecuteScalar(sQuery, false);
            if (sValue != null && sValue.Length > 0)
            {
                // double.Parse reads the scalar text in the current culture.
                result = double.Parse(sValue);
            }
            else
            {
                result = 0.0;
            }

            return result;
        }
        /// <summary>
        /// 상품의 수주잔량 가져오기(단순 재고 대상자만)
        /// </summary>
        /// <param name="_iPcode">상품코드</param>
        public static double GetOrderQty_Allalor(int _iPcode, int _OCode = 0)
        {
            double result = 0.0;
            string sQuery = string.Empty;

            //수주잔량 가져오기(단순 재고 대상자만)
            sQuery = "SELECT SUM(a.non_qty) AS non_qty";
            sQuery += " FROM(";
            //일반수주잔량
            sQuery += " SELECT SUM(b.qty - b.out_tot_qty) AS non_qty";
            sQuery += " FROM sale_ord_m AS a";
            sQuery += " INNER JOIN sale_ord_d AS b ON a.midx = b.midx";
            sQuery += " INNER JOIN customers AS c ON a.ccode = c.code";
            sQuery += " WHERE";
            sQuery += " a.ordstate > 0";
            sQuery += " AND (ABS(b.qty) > ABS(b.out_tot_qty) OR b.qty = 0)";
            sQuery += " AND c.cust_cate_code <> 2";
            sQuery += " AND b.pcode  = " + _iPcode.ToString();
            if (_OCode > 0)
                sQuery += " AND a.ocode = " + _OCode.ToString();
            //도소매처일 경우 수주잔량 표시
            sQuery += " UNION ALL";
            // Second branch: for category 2 customers it adds dis_qty of open lines instead, with
            // no ordstate filter.
            sQuery += " SELECT SUM(b.dis_qty) AS non_qty";
            sQuery += " FROM sale_ord_m AS a";
            sQuery += " INNER JOIN sale_ord_d AS b ON a.midx = b.midx";
            sQuery += " INNER JOIN customers AS c ON a.ccode = c.code";
            sQuery += " WHERE";
            sQuery += " (ABS(b.qty) > ABS(b.out_tot_qty) OR b.qty = 0)";
            sQuery += " AND b.dis_qty > 0";
            sQuery += " AND c.cust_cate_code = 2";
            sQuery += " AND b.pcode = " + _iPcode.ToString();
            if (_OCode > 0)
                sQuery += " AND a.ocode = " + _OCode.ToString();

            //구매주문잔량
            sQuery += " UNION ALL";
            // Third branch: it adds out_tot_qty of buy_ord_d lines linked to open sales lines
            // through midx_cnt and seq_cnt. Only the inner sales query is filtered by owner.
            sQuery += " SELECT SUM(a.out_tot_qty) AS non_qty";
            sQuery += " FROM buy_ord_d AS a";
            sQuery += " INNER JOIN";
            sQuery += " (SELECT b.midx_cnt, b.seq_cnt";
            sQuery += " FROM sale_ord_m AS a";
            sQuery += " INNER JOIN sale_ord_d AS b ON a.midx = b.midx";
            sQuery += " WHERE";
            sQuery += " b.pcode = " + _iPcode.ToString();
            sQuery += " AND (ABS(b.qty) > ABS(b.out_tot_qty) OR b.qty = 0)";
            if (_OCode > 0)
                sQuery += " AND a.ocode = " + _OCode.ToString();
            sQuery += " AND b.midx_cnt != 0) AS b ON a.midx = b.midx_cnt AND a.seq = b.seq_cnt";
            sQuery += " WHERE";
            sQuery += " a.pcode = " + _iPcode.ToString();
            sQuery += " AND a.out_tot_qty > 0";
            sQuery += " AND a.midx_cnt != 0";
            sQuery += " ) AS a";

            string sValue = GVar.Db.ExecuteScalar(sQuery, false);

            if (sValue != null && sValue.Length > 0)
            {
                result = double.Parse(sValue);
            }
            else
            {
                result = 0.0;
            }

            return result;
        }
        /// <summary>
        /// 고도몰 재고 변경(모토)
        /// </summary>
        public static bool UpdateGodoProdQty_Allalor(Database _db, int _iPcode, int _OCode = 0)
        {
            bool result = true;

            string sQuery = string.Empty;
            string sPartnerKey = string.Empty;
            string sApiKey = string.Empty;
            string sGodoKey = string.Empty;
            DataTable dtKey = null;
            double dStockQty = 0.0;

            //대상 고도몰 가져오기
            sQuery = "SELECT a.code, a.name, a.partner_key, a.api_key FROM godo5_key AS a";
            sQuery += " WHERE";
            sQuery += " a.ocode = " + _OCode.ToString();

            dtKey = _db.GetDataTable(sQuery, true, true);
            if (dtKey == null)
                return false;
            if (dtKey.Rows.Count > 0)
            {
                // Stock is computed once and the same figure goes to every key; a null result
                // leaves dStockQty at 0, so 0 is pushed.
                double? allalorQty = GetAllalorKeepStock(_iPcode, _OCode);
                if (allalorQty != null)
                    dStockQty = double.Parse(allalorQty.ToString());


                for (int i = 0; i < dtKey.Rows.Count; i++)
                {
                    DataRow dr = dtKey.Rows[i];
                    sPartnerKey = dr["partner_key"].ToString();
                    sApiKey = dr["api_key"].ToString();
                    sGodoKey = dr["code"].ToString();

                    if (sPartnerKey == "" || sApiKey == "")
                    {
                        //제휴사, apikey 없음
                        continue;
                    }
                    if (_db.GetRowCount("godo5_prod", "g5_kcode = " + sGodoKey + " AND pcode = " + _iPcode.ToString(), true) == 0)
                    {
                        continue;
                    }
                    string strMsg = "";
                    if (!ModGodo5.GodoProdUpdate(_db, sGodoKey, sPartnerKey, sApiKey, _iPcode.ToString(), dStockQty, out strMsg, false))
                    {
                        result = false;
                        continue;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same flow as the godo variant, but keys come from cafe24_key and each shop must log in
        /// before its update. A failed login skips that shop without making the result false. Only
        /// a failed Cafe24ProdUpdate sets false.
        /// </summary>
        public static bool UpdateCafe24ProdQty_Allalor(Database _db, int _iPcode, int _OCode = 0)
        {
            bool result = true;
            string sQuery = string.Empty;
            string sShopNo = string.Empty;
            DataTable dtKey = null;
            double dStockQty = 0.0;

            //대상 카페24 키 가져오기
            sQuery = "SELECT a.code, a.shop_no, a.name FROM cafe24_key AS a";
            sQuery += " WHERE";
            sQuery += " a.ocode = " + _OCode.ToString();

            dtKey = _db.GetDataTable(sQuery, true, true);
            if (dtKey == null)
                return false;
            if (dtKey.Rows.Count > 0)
            {
                double? allalorQty = GetAllalorKeepStock(_iPcode, _OCode);
                if (allalorQty != null)
                    dStockQty = double.Parse(allalorQty.ToString());


                for (int i = 0; i < dtKey.Rows.Count; i++)
                {
                    // int.Parse throws on a non-numeric or empty shop_no. The login call uses
                    // GVar.Db rather than _db.
                    sShopNo = dtKey.Rows[i]["shop_no"].ToString();

                    if (!ModCafe24.Instance.RequestLoginCafe24(GVar.Db, int.Parse(sShopNo)))
                    {   //토큰 받지 못했다
                        continue;
                    }

                    // The product mapping is looked up by shop_no in c24_kcode, not by the key
                    // row's code.
                    if (_db.GetRowCount("cafe24_prod", "c24_kcode = " + sShopNo + " AND pcode = " + _iPcode.ToString(), true) == 0)
                    {
                        continue;
                    }

                    if (!ModCafe24.Instance.Cafe24ProdUpdate(_db, sShopNo, _iPcode.ToString(), dStockQty, false))
                    {
                        result = false;
                        continue;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 재고수량 변경
        /// </summary>
        public static void UpdateQty(Database _db, int _pcode, double _addQty, int _scode, int _ocode, bool _isStockAlertOff = false, bool _bAfterYn = false, int _rcode = -1, int _rccode = -1, int _parentPcode = -1)
        {
            if (Program.G_AddonWms)
            {
                // 랙 및 랙위치 있을 때
                if (_rcode != -1)
                    UpdateQty_Wms_Base(_db, _pcode, _addQty, _scode, _ocode, _isStockAlertOff, _bAfterYn, _rcode, _rccode, _parentPcode);
                else
                    UpdateQty_Base(_db, _pcode, _addQty, _scode, _ocode, _isStockAlertOff, _bAfterYn, _parentPcode);
            }
            else
                UpdateQty_Base(_db, _pcode, _addQty, _scode, _ocode, _isStockAlertOff, _bAfterYn, _parentPcode);
        }

        /// <summary>
        /// 재고수량 변경 일반
        /// </summary>
        private static void UpdateQty_Base(Database _db, int _pcode, double _addQty, int _scode, int _ocode, bool _isStockAlertOff = false, bool _bAfterYn = false, int _parentPcode = -1)
        {
            if (_addQty == 0)
                return;

            if (_pcode == 1)    //운반비
                return;

            RepairListTable.InsertList(_db, 1, _pcode, "", false);

            #region 재고 갱신 전 정보
            bool isSuccess = false;
            bool isExistRow = true;
            string sQuery = string.Empty;

            StringBuilder sb = new StringBuilder();
            DataTable dtPrdInfo;
            // With the stock alert off or disabled, only the current quantity is read. Otherwise
            // product and load-place columns are read as well. With G_OptUseStockShare on, the
            // quantity is summed across all owners in the storehouse.
            if (_isStockAlertOff || Program.G_OptStockAlert == 0)
            {
                if (Program.G_OptUseStockShare)
                {
                    sb.Append("SELECT SUM(qty) AS cur_qty");

                    sb.Append(" FROM stock_current AS sc");
                    sb.Append($" WHERE pcode = {_pcode} AND scode = {_scode}");
                    sb.Append(" GROUP BY sc.pcode");
                }
                else
                {
                    sb.Append("SELECT qty AS cur_qty");
                    sb.Append(" FROM stock_current");
                    sb.Append($" WHERE pcode = {_pcode} AND ocode = {_ocode} AND scode = {_scode}");
                }
            }
            else
            {
                if (Program.G_OptUseStockShare)
                {
                    sb.Append("SELECT SUM(s.qty) AS cur_qty");
                    sb.Append(", m.name, m.stock_mng_yn, m.code1, m.code2");
                    sb.Append(", pl.min_optimum_qty, pl.max_optimum_qty");

                    sb.Append(" FROM product_m AS m");
                    sb.Append(" INNER JOIN product_d AS d ON m.code = d.pcode");
                    sb.Append($" LEFT JOIN stock_current AS s ON (d.pcode = s.pcode AND d.ocode = s.ocode AND s.scode = {_scode})");
                    sb.Append($" LEFT JOIN product_loadplace AS pl ON (d.pcode = pl.pcode AND pl.scode = {_scode})");
                    sb.Append($" WHERE m.code = {_pcode} AND d.ocode = s.ocode");
                    sb.Append(" GROUP BY m.name, m.stock_mng_yn, m.code1, m.code2, pl.min_optimum_qty, pl.max_optimum_qty");
                }
                else
                {
                    sb.Append("SELECT s.qty as cur_qty");
                    sb.Append(", m.name, m.stock_mng_yn, m.code1, m.code2");
                    sb.Append(", pl.min_optimum_qty, pl.max_optimum_qty");

                    sb.Append(" FROM product_m AS m");
                    sb.Append(" INNER JOIN product_d AS d ON m.code = d.pcode");
                    sb.Append($" LEFT JOIN stock_current AS s ON (d.pcode = s.pcode AND d.ocode = s.ocode AND s.scode = {_scode})");
                    sb.Append($" LEFT JOIN product_loadplace AS pl ON (d.pcode = pl.pcode AND d.ocode = pl.ocode AND pl.scode = {_scode})");
                    sb.Append($" WHERE m.code = {_pcode}");
                    sb.Append($" AND d.ocode = {_ocode}");
                }
            }

            // A failed read aborts the change.
            dtPrdInfo = _db.GetDataTable(sb.ToString(), true, false);
            if (dtPrdInfo == null)
                return;

            // Under stock sharing the read summed every owner, so a separate count checks for this
            // exact pcode, ocode and scode row. For example, if owner 2 has a row and owner 5 has
            // none, the sum is non-null but the count is 0, so an INSERT is done for owner 5.
            // Without sharing, a non-null cur_qty means the row exists.
            if (Program.G_OptUseStockShare)
            {
                if (_db.GetRowCount("stock_current", $"pcode = {_pcode} AND ocode = {_ocode} AND scode = {_scode}", false) == 0)
                    isExistRow = false;
                else
                    isExistRow = true;
            }
            else
            {
                if (dtPrdInfo.Rows.Count > 0 && dtPrdInfo.Rows[0]["cur_qty"] != DBNull.Value)
                    isExistRow = true;
                else
                    isExistRow = false;
            }
            #endregion

            //재고현황 갱신(independence_qty 는 미반영) - DB트리거로 갱신함
            if (isExistRow)
            {   //기존 재고 가져옴
                sb.Clear();
                sQuery = "UPDATE stock_current SET ";
                // The addition happens inside SQL on the stored value and is rounded to five
                // decimals. For example, qty 10 with _addQty -2.5 becomes 7.5.
                _db.UpdateAppendN(sb, "qty", $"ROUND((qty + {_addQty.ToString()}), 5)");
                sb.Append($" WHERE pcode = {_pcode} AND ocode = {_ocode} AND scode = {_scode}");
                sQuery += sb.ToString();

                if (_db.ExecuteNonQuerySilent(sQuery) <= 0)
                {
                    isSuccess = false;
                    return;
                }
                else
                {
                    isSuccess = true;
                }
            }
            else
            {
                sb.Clear();
                // A new row starts with the change itself as its quantity, so a first movement of
                // -3 stores -3.
                sQuery = "INSERT INTO stock_current(pcode, ocode, scode, qty) VALUES (";
                _db.InsertAppendN(sb, _pcode);
                _db.InsertAppendN(sb, _ocode);
                _db.InsertAppendN(sb, _scode);
                _db.InsertAppendN(sb, _addQty);
                sb.Append(")");
                sQuery += sb.ToString();

                if (_db.ExecuteNonQuerySilent(sQuery) <= 0)
                {
                    isSuccess = false;
                    return;
                }
                else
                {
                    isSuccess = true;
                }
            }

            if (!isSuccess) return;

            #region 재고 갱신 후 정보
            if (dtPrdInfo.Rows.Count > 0 && dtPrdInfo.Rows[0]["cur_qty"] != DBNull.Value)
            {
                var dctmp = (double)dtPrdInfo.Rows[0]["cur_qty"];
            }
            #endregion

            //고도몰 재고 변경
            UpdateGodoProdQty(_db, _ocode, _pcode);

            return;
        }

        /// <summary>
        /// 재고수량 변경 Wms
        /// </summary>
        private static void UpdateQty_Wms_Base(Database _db, int _pcode, double _addQty, int _scode, int _ocode, bool _isStockAlertOff = false, bool _bAfterYn = false, int _rcode = -1, int _rccode = -1, int _parentPcode = -1)
        {
            if (_rcode == -1)
                return;

            if (_rccode == -1)
                return;

            if (_addQty == 0)
                return;

            if (_pcode == 1)    //운반비
                return;

            RepairListTable.InsertList(_db, 1, _pcode, "", false);

            #region 재고 갱신 전 정보
            bool isSuccess = false;
            bool isExistRow = true;
            string sQuery = string.Empty;

            StringBuilder sb = new StringBuilder();
            DataTable dtPrdInfo;
            if (_isStockAlertOff || Program.G_OptStockAlert == 0)
            {
                if (Program.G_OptUseStockShare)
                {
                    sb.Append("SELECT SUM(qty) AS cur_qty");

                    sb.Append(" FROM stock_current AS sc");
                    sb.Append($" WHERE pcode = {_pcode} AND scode = {_scode} AND rcode = {_rcode} AND rccode = {_rccode}");
                    sb.Append(" GROUP BY sc.pcode");
                }
                else
                {
                    sb.Append("SELECT qty AS cur_qty");
                    sb.Append(" FROM stock_current");
                    sb.Append($" WHERE pcode = {_pcode} AND ocode = {_ocode} AND scode = {_scode} AND rcode = {_rcode} AND rccode = {_rccode}");
                }
            }
            else
            {
                if (Program.G_OptUseStockShare)
                {
                    sb.Append("SELECT SUM(s.qty) AS cur_qty");
                    sb.Append(", m.name, m.stock_mng_yn, m.code1, m.code2");
                    sb.Append(", pl.min_optimum_qty, pl.max_optimum_qty");

                    sb.Append(" FROM product_m AS m");
                    sb.Append(" INNER JOIN product_d AS d ON m.code = d.pcode");
                    sb.Append($" LEFT JOIN stock_current AS s ON (d.pcode = s.pcode AND d.ocode = s.ocode AND s.scode = {_scode} AND s.rcode = {_rcode} AND s.rccode = {_rccode})");
                    sb.Append($" LEFT JOIN product_loadplace AS pl ON (d.pcode = pl.pcode AND pl.scode = {_scode})");
                    sb.Append($" WHERE m.code = {_pcode} AND d.ocode = s.ocode");
                    sb.Append(" GROUP BY m.name, m.stock_mng_yn, m.code1, m.code2, pl.min_optimum_qty, pl.max_optimum_qty");
                }
                else
                {
                    sb.Append("SELECT s.qty as cur_qty");
                    sb.Append(", m.name, m.stock_mng_yn, m.code1, m.code2");
                    sb.Append(", pl.min_optimum_qty, pl.max_optimum_qty");

                    sb.Append(" FROM product_m AS m");
                    sb.Append(" INNER JOIN product_d AS d ON m.code = d.pcode");
                    sb.Append($" LEFT JOIN stock_current AS s ON (d.pcode = s.pcode AND d.ocode = s.ocode AND s.scode = {_scode} AND s.rcode = {_rcode} AND s.rccode = {_rccode})");
                    sb.Append($" LEFT JOIN product_loadplace AS pl ON (d.pcode = pl.pcode AND d.ocode = pl.ocode AND pl.scode = {_scode})");
                    sb.Append($" WHERE m.code = {_pcode}");
                    sb.Append($" AND d.ocode = {_ocode}");
                }
            }

            dtPrdInfo = _db.GetDataTable(sb.ToString(), true, false);
            if (dtPrdInfo == null)
                return;

            if (Program.G_OptUseStockShare)
            {
                // The existence count includes the rack columns, so the same product in another
                // rack location counts as a separate row.
                if (_db.GetRowCount("stock_current", $"pcode = {_pcode} AND ocode = {_ocode} AND scode = {_scode} AND rcode = {_rcode} AND rccode = {_rccode}", false) == 0)
                    isExistRow = false;
                else
                    isExistRow = true;
            }
            else
            {
                if (dtPrdInfo.Rows.Count > 0 && dtPrdInfo.Rows[0]["cur_qty"] != DBNull.Value)
                    isExistRow = true;
                else
                    isExistRow = false;
            }
            #endregion

            //재고현황 갱신(independence_qty 는 미반영) - DB트리거로 갱신함
            if (isExistRow)
            {   //기존 재고 가져옴
                sb.Clear();
                sQuery = "UPDATE stock_current SET ";
                // As in the plain variant, the change is applied to the stored value in SQL and
                // rounded to five decimals.
                _db.UpdateAppendN(sb, "qty", $"ROUND((qty + {_addQty.ToString()}), 5)");
                sb.Append($" WHERE pcode = {_pcode} AND ocode = {_ocode} AND scode = {_scode} AND rcode = {_rcode} AND rccode = {_rccode}");
                sQuery += sb.ToString();

                if (_db.ExecuteNonQuerySilent(sQuery) <= 0)
                {
                    isSuccess = false;
                    return;
                }
                else
                {
                    isSuccess = true;
                }
            }
            else
            {
                sb.Clear();
                // The rack columns are written so that later updates with the same rcode and
                // rccode find this row.
                sQuery = "INSERT INTO stock_current(pcode, ocode, scode, rcode, rccode, qty) VALUES (";
                _db.InsertAppendN(sb, _pcode);
                _db.InsertAppendN(sb, _ocode);
                _db.InsertAppendN(sb, _scode);
                _db.InsertAppendN(sb, _rcode);
                _db.InsertAppendN(sb, _rccode);
                _db.InsertAppendN(sb, _addQty);
                sb.Append(")");
                sQuery += sb.ToString();

                if (_db.ExecuteNonQuerySilent(sQuery) <= 0)
                {
                    isSuccess = false;
                    return;
                }
                else
                {
                    isSuccess = true;
                }
            }

            if (!isSuccess) return;

            #region 재고 갱신 후 정보
            if (dtPrdInfo.Rows.Count > 0 && dtPrdInfo.Rows[0]["cur_qty"] != DBNull.Value)
            {
                var dctmp = (double)dtPrdInfo.Rows[0]["cur_qty"];
            }
            #endregion

            //고도몰 재고 변경
            UpdateGodoProdQty(_db, _ocode, _pcode);

            return;
        }

        /// <summary>
        /// 재고 로그
        /// </summary>
        private static void InsertStockLog(string _godoKey, int _pcode, int _inputtype, string _msg)
        {
            string query = "";
            query = "INSERT INTO melsavia_stock_log (g5_kcode, dealdate, pcode, inputtype, remarks, prog_type)";
            query += " VALUES (";
            query += " " + _godoKey;
            query += ", DATE_FORMAT(NOW(), '%Y-%m-%d')";
            query += ", " + _pcode.ToString();
            query += ", " + _inputtype.ToString();
            // Backslashes and then single quotes are doubled so the message sits inside one SQL
            // string literal; a null message is stored as empty text.
            query += ", '" + (_msg ?? "").Replace("\\", "\\\\").Replace("'", "''") + "'";
            query += ", 1";
            query += " )";

            GVar.Db.ExecuteNonQuerySilent(query);
        }


    }
}
