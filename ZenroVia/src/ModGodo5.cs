/*
 * Talks to the godomall5 open API. Order searches are POSTed as form fields with partner_key and
 * key added. ReadResult checks the XML replies, and ReadOrders flattens them into DataTables of
 * string columns, with one row per order or one per ordered goods line. Stock updates work the
 * other way round: Goods_Stock takes a data_url, so GodoProdUpdate builds the stock XML and opens
 * a one-shot HTTP listener on this PC for the remote server to fetch it from while the request is
 * pending. Failures return null or false with a message rather than throwing.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

using MjLib.DB;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Godo.Tests")]

namespace ZenroVia
{
    /// <summary>
    /// 고도몰5 오픈 API 연동 (주문조회 Order_Search, 상품재고변경 Goods_Stock)
    /// 요청은 POST(form), 응답은 XML(data/header/code,msg + data/return/...)
    /// 주소는 App.config 의 appSetting "GodoApiUrl" (예: https://openhub.godo.co.kr/godomall5/)
    /// </summary>
    public static class ModGodo5
    {
        /// <summary>
        /// Used when the GodoApiUrl setting is missing or empty.
        /// </summary>
        private const string DEFAULT_API_URL = "https://openhub.godo.co.kr/godomall5/";
        /// <summary>
        /// Template for the stock data URL. {ip} is replaced with this PC's external address, and
        /// the port given here is the one the listener binds.
        /// </summary>
        private const string DEFAULT_STOCK_DATA_URL = "http://{ip}:8086/";

        //Total 표 : 주문당 1행
        private static readonly string[] m_arrOrderCols = { "orderNo", "orderStatus", "orderDate", "orderName", "memNo", "memId", "settlePrice",
            "paymentDt", "useMileage", "totalDeliveryCharge", "addfield1", "addfield2", "sale_midx", "sale_trans", "ord_midx", "order_trans" };

        //Detail 표 : 주문상품당 1행 (주문 항목은 각 행에 반복)
        private static readonly string[] m_arrDetailCols = { "detail_orderStatusCode", "detail_sno", "detail_goodsNo", "detail_goodsCd", "detail_optionSno",
            "detail_type", "detail_goodsNm", "detail_optionNm", "detail_goodsCnt", "detail_goodsPrice", "detail_optionPrice", "detail_goodsDcPrice",
            "detail_memberDcPrice", "detail_memberOverlapDcPrice", "detail_couponGoodsDcPrice", "detail_enuri", "detail_divisionUseMileage",
            "detail_divisionCouponOrderDcPrice", "detail_divisionUseDeposit", "detail_divisionGoodsDeliveryUseMileage",
            "detail_divisionGoodsDeliveryUseDeposit", "detail_invoiceNo",
            "orderNo", "orderName", "memNo", "memId", "settlePrice", "paymentDt", "orderMemo", "receiverName", "receiverZonecode", "receiverAddress",
            "receiverAddressSub", "receiverPhone", "receiverCellPhone", "deliveryCollectFl", "useMileage", "totalDeliveryCharge", "deliveryCharge",
            "detail_pcode", "detail_pname", "detail_pnorm", "detail_tax_type", "packqty", "bowlpackqty" };

        //숫자로 읽는 항목 (비어 있으면 0)
        private static readonly string[] m_arrNumCols = { "settlePrice", "useMileage", "totalDeliveryCharge", "deliveryCharge", "detail_goodsCnt",
            "detail_goodsPrice", "detail_optionPrice", "detail_goodsDcPrice", "detail_memberDcPrice", "detail_memberOverlapDcPrice",
            "detail_couponGoodsDcPrice", "detail_enuri", "detail_divisionUseMileage", "detail_divisionCouponOrderDcPrice", "detail_divisionUseDeposit",
            "detail_divisionGoodsDeliveryUseMileage", "detail_divisionGoodsDeliveryUseDeposit" };

        /// <summary>
        /// Returns the configured base URL with a trailing slash added when missing, so paths such
        /// as order/Order_Search.php can be appended directly.
        /// </summary>
        private static string ApiUrl
        {
            get
            {
                string sUrl = ConfigurationManager.AppSettings["GodoApiUrl"];
                if (string.IsNullOrEmpty(sUrl)) sUrl = DEFAULT_API_URL;
                return sUrl.EndsWith("/") ? sUrl : sUrl + "/";
            }
        }

        /// <summary>
        /// 고도몰 서버가 재고 XML 을 가지러 오는 이 PC 의 주소 (appSetting "GodoStockDataUrl", {ip} 는 이 PC 의 IP)
        /// </summary>
        private static Uri StockDataUrl
        {
            get
            {
                string sUrl = ConfigurationManager.AppSettings["GodoStockDataUrl"];
                if (string.IsNullOrEmpty(sUrl)) sUrl = DEFAULT_STOCK_DATA_URL;
                sUrl = sUrl.Replace("{ip}", GVar.MyPC.ExternalIPAddress);
                return new Uri(sUrl.EndsWith("/") ? sUrl : sUrl + "/");
            }
        }

        /// <summary>
        /// 주문조회 (기간 + 주문상태) : 주문당 1행
        /// </summary>
        public static DataTable GodoOrderSearchTotal(string _sPartner_Key, string _sApi_Key, string _sGetType, string _sDate_Start, string _sDate_End,
            string _sOrderCode, string _sOrderStatus, string _sGoodsNo, string _sPaymentDt, string _sGoodsMuleYn, bool _bTotal)
        {
            NameValueCollection param = new NameValueCollection();
            // dateType defaults to order. Blank filters are left out of the request, and dates are
            // normalised to yyyyMMdd by ToYmd.
            param["dateType"] = _sGetType == "" ? "order" : _sGetType;
            if (_sDate_Start != "") param["startDate"] = ToYmd(_sDate_Start);
            if (_sDate_End != "") param["endDate"] = ToYmd(_sDate_End);
            if (_sOrderCode != "") param["orderNo"] = _sOrderCode;
            if (_sOrderStatus != "") param["orderStatus"] = _sOrderStatus;

            // The out _ discards the error text from Request, so a transport failure shows up only
            // as null.
            string sXml = Request("order/Order_Search.php", _sPartner_Key, _sApi_Key, param, out _);
            if (sXml == null) return null;

            // ReadOrders also returns null when the header or any goods code reports a failure.
            return ReadOrders(sXml, false, out _);
        }

        /// <summary>
        /// 주문상세 (주문번호) : 주문상품당 1행, 주문정보는 각 행에 반복
        /// </summary>
        public static DataTable GodoOrderSearchDetail(string _sPartner_Key, string _sApi_Key, string _sOrderNo, string _sDate_Start, string _sDate_End,
            string _sOrderStatus, string _sGoodsNo, string _sPaymentDt, string _sGoodsMuleYn, string _sGetType, bool _bTotal)
        {
            NameValueCollection param = new NameValueCollection();
            param["dateType"] = _sGetType == "" ? "order" : _sGetType;
            // The order number is always sent, even when empty, and the reply is read in detail
            // mode so each goods line becomes one row.
            param["orderNo"] = _sOrderNo;
            if (_sDate_Start != "") param["startDate"] = ToYmd(_sDate_Start);
            if (_sDate_End != "") param["endDate"] = ToYmd(_sDate_End);
            if (_sOrderStatus != "") param["orderStatus"] = _sOrderStatus;

            string sXml = Request("order/Order_Search.php", _sPartner_Key, _sApi_Key, param, out _);
            if (sXml == null) return null;

            return ReadOrders(sXml, true, out _);
        }

        /// <summary>
        /// 상품재고변경 : godo5_prod 매핑(상품번호 g5_pmcode, 옵션번호 g5_pdcode)으로 재고를 전송
        /// Goods_Stock 은 재고 XML 을 data_url 로 받아 간다 → 고도몰 서버가 들어올 수 있는 이 PC 의 주소(StockDataUrl)에 한 번 응답하는 곳을 열어 두고 요청
        /// </summary>
        public static bool GodoProdUpdate(Database _db, string _sKey, string _sPartner_Key, string _sApi_Key, string _sPcode, double _dStock,
            out string _sMessage, bool _bLog = true)
        {
            _sMessage = "";

            string sSql = "SELECT a.g5_pmcode, a.g5_pdcode FROM godo5_prod AS a";
            sSql += " WHERE a.g5_kcode = @p0";
            sSql += " AND a.pcode = @p1";
            sSql += " ORDER BY a.g5_pmcode, a.g5_pdcode";

            // Rows are ordered by product and option number, so MakeStockXml groups and numbers
            // them in a stable order.
            DataTable dtProd = _db.GetDataTableParams(sSql, true, _sKey, _sPcode);
            // With no mapping, the method returns false and a message before any network work
            // starts.
            if (dtProd == null || dtProd.Rows.Count == 0)
            {
                _sMessage = "고도몰 상품과 매핑되지않았습니다.";
                return false;
            }

            // The XML is built before the listener opens, so it can be served as soon as the
            // server connects.
            string sDataXml = MakeStockXml(dtProd, _dStock);

            TcpListener listener = null;
            try
            {
                Uri dataUrl = StockDataUrl;
                // Listens on all interfaces at the data URL's port. If the port is in use, Start
                // throws and the catch reports a failed send.
                listener = new TcpListener(IPAddress.Any, dataUrl.Port);
                listener.Start();
                // The file name only labels the URL, because ServeOnce answers any path; for
                // example, pcode A100 gives .../godo5_stock_A100.xml.
                string sDataUrl = dataUrl + "godo5_stock_" + _sPcode + ".xml";
                // Serving runs on a pool thread so that the blocking AcceptTcpClient can wait
                // while Request below blocks on the API call.
                Task.Run(() => ServeOnce(listener, sDataXml));

                NameValueCollection param = new NameValueCollection();
                param["data_url"] = sDataUrl;

                // The listener stays open for as long as this call is pending, and on a transport
                // failure _sMessage receives Request's error text.
                string sXml = Request("goods/Goods_Stock.php", _sPartner_Key, _sApi_Key, param, out _sMessage);
                if (sXml == null) return false;

                return ReadResult(sXml, out _sMessage);
            }
            catch (Exception ex)
            {
                _sMessage = "고도몰 재고전송 실패 : " + ex.Message;
                return false;
            }
            finally
            {
                // Stopping the listener on every path frees the port. If no client ever connected,
                // the pending accept in ServeOnce fails and its catch ends the task.
                if (listener != null) listener.Stop();
            }
        }

        /// <summary>
        /// 재고 XML (data > goods_data > goodsNo, optionFl, totalStock, stockOptionData > sno, stockCnt)
        /// </summary>
        internal static string MakeStockXml(DataTable _dtProd, double _dStock)
        {
            // The stock is written in invariant culture with up to four decimals; for example,
            // 12.5 gives 12.5 and 3 gives 3.
            string sStock = _dStock.ToString("0.####", CultureInfo.InvariantCulture);
            XElement data = new XElement("data");
            int idx = 0;

            // Produces one goods_data per product number, with idx counting from 1 in the order
            // the products first appear.
            foreach (var goods in _dtProd.Rows.Cast<DataRow>().GroupBy(r => r["g5_pmcode"].ToString()))
            {
                // An option number that is empty or 0 means the row maps the product itself rather
                // than an option.
                var options = goods.Where(r => r["g5_pdcode"].ToString() != "" && r["g5_pdcode"].ToString() != "0").ToList();
                XElement goodsData = new XElement("goods_data", new XAttribute("idx", ++idx),
                    new XElement("goodsNo", goods.Key),
                    new XElement("optionFl", options.Count > 0 ? "y" : "n"));

                // A product with no real options sends totalStock. Otherwise each option gets its
                // own stockOptionData with the same stock, and no product total is sent. For
                // example, rows (100,0), (100,7) and (100,8) give optionFl y with sno 7 and 8.
                if (options.Count == 0)
                {
                    goodsData.Add(new XElement("totalStock", sStock));
                }
                else
                {
                    int oIdx = 0;
                    foreach (DataRow r in options)
                    {
                        goodsData.Add(new XElement("stockOptionData", new XAttribute("idx", ++oIdx),
                            new XElement("sno", r["g5_pdcode"].ToString()),
                            new XElement("stockCnt", sStock)));
                    }
                }
                data.Add(goodsData);
            }

            // The declaration is prepended by hand because XElement.ToString omits it, and
            // formatting is disabled so the XML goes out on one compact line.
            return new XDeclaration("1.0", "UTF-8", null).ToString() + data.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Answers exactly one HTTP request. It reads header lines until the blank line, ignores
        /// the requested path, and writes an HTTP/1.0 200 reply with the UTF-8 body. Any error,
        /// including the listener being stopped, is swallowed.
        /// </summary>
        private static void ServeOnce(TcpListener _listener, string _sBody)
        {
            try
            {
                using (TcpClient client = _listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string sLine;
                    // Stops at the empty line that ends the headers or at the end of the stream;
                    // any request body is left unread.
                    while (!string.IsNullOrEmpty(sLine = reader.ReadLine())) { }

                    // Content-Length must count UTF-8 bytes rather than characters; for example,
                    // two Hangul characters take 6 bytes.
                    byte[] body = Encoding.UTF8.GetBytes(_sBody);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// POST 요청 (partner_key, key + 파라미터), 실패시 null 과 사유
        /// </summary>
        private static string Request(string _sPath, string _sPartner_Key, string _sApi_Key, NameValueCollection _param, out string _sError)
        {
            _sError = "";
            try
            {
                // The credentials are written into the caller's collection, which goes out
                // together with the request parameters.
                _param["partner_key"] = _sPartner_Key;
                _param["key"] = _sApi_Key;

                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    // UploadValues sends the fields form-encoded, and the reply bytes are decoded
                    // as UTF-8.
                    byte[] answer = client.UploadValues(ApiUrl + _sPath, "POST", _param);
                    return Encoding.UTF8.GetString(answer);
                }
            }
            catch (Exception ex)
            {
                _sError = "고도몰 API 요청 실패 : " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 응답 결과 (header code 000 = 성공, return 아래 상품별 code 도 확인)
        /// </summary>
        internal static bool ReadResult(string _sXml, out string _sMessage)
        {
            _sMessage = "";
            try
            {
                // Any reply that is not well-formed XML, such as an HTML error page, lands in the
                // catch and fails with a message.
                XElement root = XElement.Parse(_sXml);
                string sCode = Val(root.Element("header"), "code");
                _sMessage = Val(root.Element("header"), "msg");

                // A header code other than 000 fails, and the message is prefixed with the code in
                // brackets.
                if (sCode != "000")
                {
                    _sMessage = "[" + sCode + "] " + _sMessage;
                    return false;
                }

                // The header can report success while single goods fail. The first goods_data
                // whose code is non-empty and not 000 fails the whole result, and a missing code
                // counts as success.
                XElement ret = root.Element("return");
                if (ret != null)
                {
                    foreach (XElement goods in ret.Elements("goods_data"))
                    {
                        string sGoodsCode = Val(goods, "code");
                        if (sGoodsCode != "" && sGoodsCode != "000")
                        {
                            _sMessage = "[" + sGoodsCode + "] " + Val(goods, "msg");
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                _sMessage = "고도몰 응답 오류 : " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Order_Search 응답 → DataTable (상세면 주문상품 단위)
        /// </summary>
        internal static DataTable ReadOrders(string _sXml, bool _bDetail, out string _sMessage)
        {
            // A header or goods failure returns null, and _sMessage carries the reason.
            if (!ReadResult(_sXml, out _sMessage))
            {
                return null;
            }

            // Every column is a string, and numbers are stored as text formatted in the current
            // culture.
            DataTable dt = new DataTable(_bDetail ? "godo5_order_detail" : "godo5_order");
            foreach (string sCol in _bDetail ? m_arrDetailCols : m_arrOrderCols)
            {
                dt.Columns.Add(sCol, typeof(string));
            }

            XElement ret = XElement.Parse(_sXml).Element("return");
            // A successful reply with no return element gives an empty table that still has its
            // columns.
            if (ret == null) return dt;

            foreach (XElement order in ret.Elements("order_data"))
            {
                // In summary mode, each order_data becomes one row. The status and date come from
                // the order element, and sale_midx and ord_midx start empty.
                if (!_bDetail)
                {
                    DataRow nRow = dt.NewRow();
                    SetOrderFields(nRow, order);
                    nRow["orderStatus"] = Val(order, "orderStatus");
                    nRow["orderDate"] = Val(order, "orderDate");
                    SetAddField(nRow, Val(order, "addField"));
                    nRow["sale_midx"] = "";
                    nRow["ord_midx"] = "";
                    dt.Rows.Add(nRow);
                    continue;
                }

                // Normal goods lines come first, then added goods lines. Each becomes its own row
                // with the order fields repeated.
                foreach (XElement goods in order.Elements("orderGoodsData").Concat(order.Elements("addGoodsData")))
                {
                    DataRow nRow = dt.NewRow();
                    SetOrderFields(nRow, order);

                    nRow["orderMemo"] = Val(order.Element("orderInfoData"), "orderMemo");
                    nRow["receiverName"] = Val(order.Element("orderInfoData"), "receiverName");
                    nRow["receiverZonecode"] = Val(order.Element("orderInfoData"), "receiverZonecode");
                    nRow["receiverAddress"] = Val(order.Element("orderInfoData"), "receiverAddress");
                    nRow["receiverAddressSub"] = Val(order.Element("orderInfoData"), "receiverAddressSub");
                    nRow["receiverPhone"] = Val(order.Element("orderInfoData"), "receiverPhone");
                    nRow["receiverCellPhone"] = Val(order.Element("orderInfoData"), "receiverCellPhone");
                    // The collect flag comes from the first orderDeliveryData only, while
                    // deliveryCharge sums the charges over every delivery element; for example,
                    // 3000 and 2500 give 5500.
                    nRow["deliveryCollectFl"] = CollectLabel(Val(order.Element("orderDeliveryData"), "deliveryCollectFl"));
                    nRow["deliveryCharge"] = order.Elements("orderDeliveryData").Sum(d => Num(Val(d, "deliveryCharge"))).ToString(CultureInfo.CurrentCulture);

                    nRow["detail_orderStatusCode"] = Val(goods, "orderStatus");
                    nRow["detail_sno"] = Val(goods, "sno");
                    // Added goods that have no goodsNo fall back to their addGoodsNo.
                    nRow["detail_goodsNo"] = Val(goods, goods.Name == "addGoodsData" && Val(goods, "goodsNo") == "" ? "addGoodsNo" : "goodsNo");
                    nRow["detail_goodsCd"] = Val(goods, "goodsCd");
                    // A missing option number is stored as "0".
                    nRow["detail_optionSno"] = Val(goods, "optionSno") == "" ? "0" : Val(goods, "optionSno");
                    nRow["detail_type"] = TypeLabel(Val(goods, "goodsType"), goods.Name == "addGoodsData");
                    nRow["detail_goodsNm"] = Val(goods, "goodsNm");
                    nRow["detail_optionNm"] = OptionName(Val(goods, "optionInfo"));
                    nRow["detail_invoiceNo"] = Val(goods, "invoiceNo");

                    // Fills each numeric detail_ column from the goods child of the same name with
                    // the 7-character prefix removed; for example, detail_goodsCnt reads goodsCnt.
                    // Missing or non-numeric values become 0.
                    foreach (string sCol in m_arrDetailCols.Where(c => c.StartsWith("detail_") && m_arrNumCols.Contains(c)))
                    {
                        nRow[sCol] = Num(Val(goods, sCol.Substring(7))).ToString(CultureInfo.CurrentCulture);
                    }

                    // The product-mapping columns start blank, with tax type "1" and both pack
                    // quantities "0".
                    nRow["detail_pcode"] = "";
                    nRow["detail_pname"] = "";
                    nRow["detail_pnorm"] = "";
                    nRow["detail_tax_type"] = "1";
                    nRow["packqty"] = "0";
                    nRow["bowlpackqty"] = "0";
                    dt.Rows.Add(nRow);
                }
            }

            // Accepting the changes leaves every row Unchanged, so the table starts with no
            // pending edits.
            dt.AcceptChanges();
            return dt;
        }

        private static void SetOrderFields(DataRow _nRow, XElement _order)
        {
            _nRow["orderNo"] = Val(_order, "orderNo");
            // The order name comes from the nested orderInfoData, not from the order element
            // itself.
            _nRow["orderName"] = Val(_order.Element("orderInfoData"), "orderName");
            _nRow["memNo"] = Val(_order, "memNo");
            _nRow["memId"] = Val(_order, "memId");
            _nRow["settlePrice"] = Num(Val(_order, "settlePrice")).ToString(CultureInfo.CurrentCulture);
            _nRow["useMileage"] = Num(Val(_order, "useMileage")).ToString(CultureInfo.CurrentCulture);
            _nRow["totalDeliveryCharge"] = Num(Val(_order, "totalDeliveryCharge")).ToString(CultureInfo.CurrentCulture);

            //입금일자 없으면 DBNull (수금일자는 매출일자로)
            string sPaymentDt = Val(_order, "paymentDt");
            _nRow["paymentDt"] = sPaymentDt == "" ? (object)DBNull.Value : sPaymentDt;
        }

        //주문추가정보 (JSON [{name, data, ...}]) 의 1,2번째 값
        private static void SetAddField(DataRow _nRow, string _sAddField)
        {
            // Takes each "data":"..." string value in order, allowing escaped quotes, and
            // unescapes it. For example, [{"name":"a","data":"x"},{"name":"b","data":"y"}] gives x
            // and y, and when there are fewer than two matches the missing fields are left empty.
            MatchCollection mc = Regex.Matches(_sAddField, "\"data\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
            _nRow["addfield1"] = mc.Count > 0 ? Regex.Unescape(mc[0].Groups[1].Value) : "";
            _nRow["addfield2"] = mc.Count > 1 ? Regex.Unescape(mc[1].Groups[1].Value) : "";
        }

        //옵션정보 (JSON [["옵션명","옵션값",...],...]) → 옵션값을 " / " 로 연결
        private static string OptionName(string _sOptionInfo)
        {
            // Matches the second string of each inner array; for example,
            // [["Color","Red"],["Size","L"]] gives "Red / L", and no match gives an empty string.
            MatchCollection mc = Regex.Matches(_sOptionInfo, "\\[\\s*\"(?:[^\"\\\\]|\\\\.)*\"\\s*,\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
            return string.Join(" / ", mc.Cast<Match>().Select(m => Regex.Unescape(m.Groups[1].Value)));
        }

        //goodsType : goods = 일반상품, addGoods = 추가상품
        private static string TypeLabel(string _sGoodsType, bool _bAddGoods)
        {
            // An empty goodsType is decided by the element: a goods line counts as normal goods
            // and addGoodsData as added goods. Any other value passes through unchanged.
            if (_sGoodsType == "goods" || (_sGoodsType == "" && !_bAddGoods)) return "일반상품";
            if (_sGoodsType == "addGoods" || _sGoodsType == "") return "추가상품";
            return _sGoodsType;
        }

        //deliveryCollectFl : pre = 선불, later = 착불
        private static string CollectLabel(string _sCollectFl)
        {
            if (_sCollectFl == "pre") return "선불";
            if (_sCollectFl == "later") return "착불";
            return _sCollectFl;
        }

        private static string Val(XElement _parent, string _sName)
        {
            // A missing parent or child gives an empty string, and found values are trimmed.
            XElement el = _parent?.Element(_sName);
            return el == null ? "" : el.Value.Trim();
        }

        private static double Num(string _sValue)
        {
            double dValue;
            // Parses in invariant culture, so a dot is the decimal separator; empty or invalid
            // text gives 0.
            return double.TryParse(_sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue) ? dValue : 0;
        }

        //yyyy-MM-dd → Ymd (yyyyMMdd)
        private static string ToYmd(string _sDate)
        {
            DateTime dt;
            // Accepts a dashed date, a compact date, or a dashed date with a time, and returns
            // yyyyMMdd; any other text is sent unchanged.
            if (DateTime.TryParseExact(_sDate, new[] { "yyyy-MM-dd", "yyyyMMdd", "yyyy-MM-dd HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            {
                return dt.ToString("yyyyMMdd");
            }
            return _sDate;
        }
    }
}
