/*
 * Wraps the Cafe24 Admin REST API for one shop at a time through a single shared instance.
 * RequestLoginCafe24 must run first. It loads the shop's cafe24_key row into m_KeyRow and
 * refreshes the access token when the expiry is missing or less than five minutes away. Every
 * other public method returns null or false while that row is null. Request builds each URL from
 * the Cafe24ApiUrl setting and the row's mall_id, and the order methods flatten the JSON replies
 * into DataTables of string columns. Failures are written to the exception log and reported to the
 * caller as null or false.
 */
using System;
using System.Configuration;
using System.Data;
using System.Net;
using System.Text;

using MjLib.DB;
using Newtonsoft.Json.Linq;

namespace ZenroVia
{
    /// <summary>
    /// 카페24 Admin API 연동 (인증, 주문조회, 주문상세, 재고수정).
    /// 주소는 설정(Cafe24ApiUrl)의 {mall_id} 를 cafe24_key.mall_id 로 바꿔서 씀
    /// </summary>
    class ModCafe24
    {
        /// <summary>
        /// Because m_KeyRow lives on this one instance, the shop most recently authenticated is the
        /// one every later call uses.
        /// </summary>
        public static ModCafe24 Instance { get; } = new ModCafe24();

        /// <summary>마지막으로 인증한 쇼핑몰(cafe24_key) 행</summary>
        private DataRow m_KeyRow = null;

        /// <summary>
        /// Cafe24OrderSearchTotal adds rows by position in exactly this order. orderName receives
        /// billing_name, and the last four columns are filled with empty strings.
        /// </summary>
        private static readonly string[] ORDER_COLUMNS = { "order_id", "orderName", "member_email", "member_id", "order_price_amount", "coupon_shipping_fee_amount",
            "shipping_fee_discount_amount", "credits_spent_amount", "points_spent_amount", "sale_midx", "sale_trans", "ord_midx", "order_trans" };

        /// <summary>
        /// Cafe24OrderSearchDetail copies each of these columns from the item's JSON property of
        /// the same name, so each entry must match an API item field.
        /// </summary>
        private static readonly string[] ITEM_COLUMNS = { "order_status", "product_no", "product_code", "custom_variant_code", "option_id", "option_value", "product_name",
            "order_item_code", "quantity", "product_price", "option_price", "app_discount_amount", "additional_discount_price", "app_item_discount_amount",
            "coupon_discount_price", "market_discount_amount", "tracking_no" };

        /// <summary>
        /// These order and receiver values are repeated on every item row. Only detail_pcode is set
        /// here, to an empty string; the other detail_ and pack columns stay DBNull.
        /// </summary>
        private static readonly string[] DETAIL_COLUMNS = { "order_id", "coupon_discount_total", "shipping_fee", "receiverName", "receiverZipcode", "receiverAddress",
            "receiverAddressSub", "receiverPhone", "receiverCellPhone", "shipping_code", "shipping_fee_type",
            "detail_pcode", "detail_pname", "detail_pnorm", "detail_tax_type", "packqty", "bowlpackqty" };

        private ModCafe24()
        {
        }

        /// <summary>
        /// Sends one HTTP call with the given Authorization header and parses the JSON reply. GET
        /// uses DownloadString; any other verb sends _body with the given content type through
        /// UploadString. m_KeyRow must be set first. WebClient raises WebException on a non-success
        /// status, so the callers' catch blocks receive API errors as exceptions.
        /// </summary>
        private JToken Request(string _method, string _path, string _body, string _authorization, string _contentType = "application/json")
        {
            string sUrl = ConfigurationManager.AppSettings["Cafe24ApiUrl"].Replace("{mall_id}", m_KeyRow["mall_id"].ToString()) + _path;

            using (WebClient wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                wc.Headers[HttpRequestHeader.Authorization] = _authorization;
                if (_method == "GET")
                    return JToken.Parse(wc.DownloadString(sUrl));

                wc.Headers[HttpRequestHeader.ContentType] = _contentType;
                return JToken.Parse(wc.UploadString(sUrl, _method, _body));
            }
        }

        private string Bearer()
        {
            return "Bearer " + m_KeyRow["accesstoken"].ToString();
        }

        /// <summary>
        /// Returns an empty string for a null token, a missing property or a JSON null, so callers
        /// can chain lookups without null checks. For example, Text(null, "name") gives "".
        /// </summary>
        private static string Text(JToken _token, string _name)
        {
            JToken value = _token?[_name];
            return (value == null || value.Type == JTokenType.Null) ? string.Empty : value.ToString();
        }

        /// <summary>
        /// 쇼핑몰 인증 : 접근토큰이 만료되었으면 갱신토큰으로 새로 받아 cafe24_key 에 저장
        /// </summary>
        public bool RequestLoginCafe24(Database _db, int _shopNo)
        {
            // Reloads the key row on every call. A shop with no row returns false and leaves
            // m_KeyRow null, which makes the other methods refuse to run.
            m_KeyRow = _db.GetDataRow("SELECT shop_no, mall_id, client_id, secret_key, accesstoken, refreshtoken, expires_at FROM cafe24_key WHERE shop_no = " + _shopNo.ToString());
            if (m_KeyRow == null)
                return false;

            // Keeps the current token if it expires more than five minutes from now; a null expiry
            // falls through to a refresh.
            if (m_KeyRow["expires_at"] != DBNull.Value && (DateTime)m_KeyRow["expires_at"] > DateTime.Now.AddMinutes(5))
                return true;

            try
            {
                // The client credentials go in a Basic header as the base64 of
                // client_id:secret_key, and the refresh token is sent URL-encoded in a form body.
                string sBasic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(m_KeyRow["client_id"] + ":" + m_KeyRow["secret_key"]));
                JToken jToken = Request("POST", "oauth/token", "grant_type=refresh_token&refresh_token=" + Uri.EscapeDataString(m_KeyRow["refreshtoken"].ToString()),
                    sBasic, "application/x-www-form-urlencoded");

                // Saves the new tokens and both expiry times, parsing the API's timestamps and
                // rewriting them as yyyy-MM-dd HH:mm:ss. A missing expiry makes DateTime.Parse
                // throw before the UPDATE runs, so the login fails and nothing is saved.
                string sSql = "UPDATE cafe24_key SET";
                sSql += " accesstoken = '" + GMod.CnvSQLData(Text(jToken, "access_token")) + "'";
                sSql += ", refreshtoken = '" + GMod.CnvSQLData(Text(jToken, "refresh_token")) + "'";
                sSql += ", expires_at = '" + DateTime.Parse(Text(jToken, "expires_at")).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                sSql += ", refresh_expires_at = '" + DateTime.Parse(Text(jToken, "refresh_token_expires_at")).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                sSql += " WHERE shop_no = " + _shopNo.ToString();
                _db.ExecuteNonQuerySilent(sSql);

                // Only the in-memory access token is replaced, because Bearer reads it from this
                // row; the other loaded columns keep their old values.
                m_KeyRow["accesstoken"] = Text(jToken, "access_token");
                return true;
            }
            catch (Exception ex)
            {
                GVar.logGlobal.WriteLineExceptionError("카페24 인증 실패 [" + _shopNo.ToString() + "]", ex.Message);
                // Clearing the row makes the order and stock methods return null or false until a
                // later login succeeds.
                m_KeyRow = null;
                return false;
            }
        }

        /// <summary>
        /// 주문 목록 (주문 1건당 1행) : 마지막으로 인증한 쇼핑몰
        /// </summary>
        public DataTable Cafe24OrderSearchTotal(Database _db, string _sGetType, string _sDate_Start, string _sDate_End, string _sOrderCode,
            string _sOrderStatus, string _sGoodsNo, string _sPaymentDt, string _sMemberNo, bool _bTotal)
        {
            if (m_KeyRow == null)
                return null;

            DataTable dtReturn = new DataTable();
            foreach (string sCol in ORDER_COLUMNS)
                dtReturn.Columns.Add(sCol);

            try
            {
                // Fetches this shop's orders for the date range and status in one request of at
                // most 1000 orders.
                JToken jToken = Request("GET", string.Format("admin/orders?shop_no={0}&start_date={1}&end_date={2}&order_status={3}&limit=1000",
                    m_KeyRow["shop_no"], _sDate_Start, _sDate_End, _sOrderStatus), null, Bearer());

                foreach (JToken jOrder in jToken["orders"])
                {
                    // The amounts come from the nested actual_order_amount object; when it is
                    // absent, Text gives empty strings.
                    JToken jAmount = jOrder["actual_order_amount"];
                    dtReturn.Rows.Add(Text(jOrder, "order_id"), Text(jOrder, "billing_name"), Text(jOrder, "member_email"), Text(jOrder, "member_id"),
                        Text(jAmount, "order_price_amount"), Text(jAmount, "coupon_shipping_fee_amount"), Text(jAmount, "shipping_fee_discount_amount"),
                        Text(jAmount, "credits_spent_amount"), Text(jAmount, "points_spent_amount"), "", "", "", "");
                }
            }
            catch (Exception ex)
            {
                GVar.logGlobal.WriteLineExceptionError("카페24 주문조회 실패", ex.Message);
                return null;
            }

            return dtReturn;
        }

        /// <summary>
        /// 주문 상세 (품목 1개당 1행, 주문/수령자 정보는 행마다 반복)
        /// </summary>
        public DataTable Cafe24OrderSearchDetail(Database _db, string _sOrderId, string _sGetType, string _sDate_Start, string _sDate_End,
            string _sOrderStatus, string _sGoodsNo, string _sPaymentDt, string _sMemberNo, bool _bTotal)
        {
            if (m_KeyRow == null)
                return null;

            DataTable dtReturn = new DataTable();
            foreach (string sCol in ITEM_COLUMNS)
                dtReturn.Columns.Add(sCol);
            foreach (string sCol in DETAIL_COLUMNS)
                dtReturn.Columns.Add(sCol);

            try
            {
                // Fetches one order with its items and receivers embedded. Only the first receiver
                // feeds the receiver columns, and Text gives empty strings when there is no
                // receiver.
                JToken jOrder = Request("GET", string.Format("admin/orders/{0}?shop_no={1}&embed=items,receivers", _sOrderId, m_KeyRow["shop_no"]), null, Bearer())["order"];
                JToken jAmount = jOrder["actual_order_amount"];
                JToken jReceiver = jOrder["receivers"]?.First;

                // Adds one row per entry of the items array, each carrying the order-level values
                // set below.
                foreach (JToken jItem in jOrder["items"])
                {
                    DataRow nRow = dtReturn.NewRow();
                    foreach (string sCol in ITEM_COLUMNS)
                        nRow[sCol] = Text(jItem, sCol);

                    nRow["order_id"] = Text(jOrder, "order_id");
                    nRow["coupon_discount_total"] = Text(jAmount, "coupon_discount_price");
                    nRow["shipping_fee"] = Text(jAmount, "shipping_fee");
                    nRow["receiverName"] = Text(jReceiver, "name");
                    nRow["receiverZipcode"] = Text(jReceiver, "zipcode");
                    nRow["receiverAddress"] = Text(jReceiver, "address1");
                    nRow["receiverAddressSub"] = Text(jReceiver, "address2");
                    nRow["receiverPhone"] = Text(jReceiver, "phone");
                    nRow["receiverCellPhone"] = Text(jReceiver, "cellphone");
                    nRow["shipping_code"] = Text(jReceiver, "shipping_code");
                    nRow["shipping_fee_type"] = Text(jOrder, "shipping_fee_type");
                    nRow["detail_pcode"] = "";
                    dtReturn.Rows.Add(nRow);
                }
            }
            catch (Exception ex)
            {
                GVar.logGlobal.WriteLineExceptionError("카페24 주문상세 실패 [" + _sOrderId + "]", ex.Message);
                return null;
            }

            return dtReturn;
        }

        /// <summary>
        /// 상품 재고수량 수정 (cafe24_prod 에 연결된 품목마다)
        /// </summary>
        public bool Cafe24ProdUpdate(Database _db, string _sShopNo, string _sPcode, double _dQty, bool _bLog)
        {
            if (m_KeyRow == null)
                return false;

            // One shop code and pcode can map to several Cafe24 products or variants, and each
            // mapped row is sent the same quantity.
            DataTable dtProd = _db.GetDataTableParams("SELECT product_no, product_code, option_code FROM cafe24_prod WHERE c24_kcode = @p0 AND pcode = @p1", true, _sShopNo, _sPcode);
            if (dtProd == null)
                return false;

            try
            {
                foreach (DataRow row in dtProd.Rows)
                {
                    // Without an option_code, the variant code is built as product_code plus
                    // "000A"; for example, P0000ABC gives P0000ABC000A.
                    string sVariant = row["option_code"].ToString() != "" ? row["option_code"].ToString() : row["product_code"].ToString() + "000A";
                    // The quantity is cast to int, so 12.7 becomes 12. A non-numeric _sShopNo
                    // makes int.Parse throw, which the catch turns into false.
                    JObject jBody = new JObject(new JProperty("shop_no", int.Parse(_sShopNo)), new JProperty("request", new JObject(new JProperty("quantity", (int)_dQty))));
                    Request("PUT", string.Format("admin/products/{0}/variants/{1}/inventories", row["product_no"], sVariant), jBody.ToString(), Bearer());
                }
            }
            catch (Exception ex)
            {
                // A failure on any variant stops the loop; the variants already sent keep their
                // new stock.
                GVar.logGlobal.WriteLineExceptionError("카페24 재고수정 실패 [" + _sPcode + "]", ex.Message);
                return false;
            }

            return true;
        }
    }
}
