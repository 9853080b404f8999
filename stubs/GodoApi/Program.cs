// STAND-IN: a small replacement of the Godo mall 5 open API server (openhub.godo.co.kr/godomall5/), which cannot be
// reached here. It is not the shop's software. It serves one shop loaded from a data file (shop.xml: keys, orders, goods
// with stock) on a loopback port and answers, from that data, the calls ZenroVia's ModGodo5 makes:
//   order/Order_Search.php  partner_key, key, dateType (order|modify), startDate/endDate (Ymd or Y-m-d), orderNo, orderStatus (a|b)
//   goods/Goods_Stock.php   partner_key, key, data_url (XML: data/goods_data/goodsNo, optionFl, totalStock, stockOptionData/sno, stockCnt)
//   goods/Goods_Search.php  partner_key, key, goodsNo   (reads a goods' current stock back)
// Answers are XML: data/header/code,msg (000 = success) and data/return/... ; stock changes live in memory.
// Each request is logged to stdout (path, orderStatus, orderNo).
// Start: mono GodoApi.exe <port> <shop.xml>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace GodoApi
{
    internal static class Program
    {
        private static XElement m_shop;
        private static readonly object m_lock = new object();

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono GodoApi.exe <port> <shop.xml>");
                return 2;
            }

            m_shop = XElement.Load(args[1]);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("GodoApi stand-in listening on http://127.0.0.1:" + args[0] + "/godomall5/");
            Console.Out.Flush();

            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                string answer;
                try
                {
                    Dictionary<string, string> param = ReadParams(ctx.Request);
                    Console.WriteLine(ctx.Request.Url.AbsolutePath + " orderStatus=" + Get(param, "orderStatus") + " orderNo=" + Get(param, "orderNo"));
                    lock (m_lock)
                    {
                        answer = Answer(ctx.Request.Url.AbsolutePath, param).ToString(SaveOptions.DisableFormatting);
                    }
                }
                catch (Exception ex)
                {
                    answer = Result("500", "서버 오류 : " + ex.Message).ToString(SaveOptions.DisableFormatting);
                }

                byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + answer);
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        private static XElement Answer(string path, Dictionary<string, string> p)
        {
            if (Get(p, "partner_key") != (string)m_shop.Attribute("partner_key")) return Result("998", "제휴사 고유키가 유효하지 않습니다.");
            if (Get(p, "key") != (string)m_shop.Attribute("key")) return Result("999", "인증키가 유효하지 않습니다.");

            if (path.EndsWith("/order/Order_Search.php")) return OrderSearch(p);
            if (path.EndsWith("/goods/Goods_Stock.php")) return GoodsStock(p);
            if (path.EndsWith("/goods/Goods_Search.php")) return GoodsSearch(p);
            return Result("404", "없는 API 입니다 : " + path);
        }

        private static XElement OrderSearch(Dictionary<string, string> p)
        {
            string orderNo = Get(p, "orderNo");
            DateTime start = DateTime.MinValue, end = DateTime.MaxValue;
            if (orderNo == "")
            {
                if (!ParseDate(Get(p, "startDate"), out start) || !ParseDate(Get(p, "endDate"), out end))
                    return Result("100", "startDate, endDate 또는 orderNo 가 필요합니다.");
            }
            string dateField = Get(p, "dateType") == "modify" ? "modDt" : "orderDate";
            string[] statuses = Get(p, "orderStatus").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            XElement ret = new XElement("return");
            int idx = 0;
            foreach (XElement order in m_shop.Elements("order_data"))
            {
                if (orderNo != "" && orderNo.Split(new[] { "||" }, StringSplitOptions.RemoveEmptyEntries).All(n => n != (string)order.Element("orderNo"))) continue;

                DateTime dt;
                string sDate = (string)order.Element(dateField) ?? (string)order.Element("orderDate") ?? "";
                if (orderNo == "" && (!ParseDate(sDate, out dt) || dt.Date < start.Date || dt.Date > end.Date)) continue;

                if (statuses.Length > 0
                    && !statuses.Contains((string)order.Element("orderStatus"))
                    && !order.Elements("orderGoodsData").Any(g => statuses.Contains((string)g.Element("orderStatus")))) continue;

                XElement copy = new XElement(order);
                copy.SetAttributeValue("idx", ++idx);
                ret.Add(copy);
            }

            return Result("000", "성공", ret);
        }

        private static XElement GoodsStock(Dictionary<string, string> p)
        {
            string dataUrl = Get(p, "data_url");
            if (dataUrl == "") return Result("100", "data_url 이 없습니다.");

            XElement data;
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                data = XElement.Parse(client.DownloadString(dataUrl));
            }

            // 먼저 모두 확인하고 나서 반영
            XElement ret = new XElement("return");
            var changes = new List<Action>();
            foreach (XElement g in data.Elements("goods_data"))
            {
                string goodsNo = (string)g.Element("goodsNo") ?? "";
                XElement goods = m_shop.Elements("goods_data").FirstOrDefault(x => (string)x.Element("goodsNo") == goodsNo);
                if (goods == null) return Result("300", "상품번호 [" + goodsNo + "] 상품이 존재하지 않습니다.");

                if ((string)g.Element("optionFl") == "y")
                {
                    foreach (XElement o in g.Elements("stockOptionData"))
                    {
                        string sno = (string)o.Element("sno") ?? "";
                        XElement option = goods.Elements("optionData").FirstOrDefault(x => (string)x.Element("sno") == sno);
                        if (option == null) return Result("301", "상품번호 [" + goodsNo + "] 옵션번호 [" + sno + "] 옵션이 존재하지 않습니다.");
                        string cnt = Number((string)o.Element("stockCnt"));
                        changes.Add(() => option.SetElementValue("stockCnt", cnt));
                    }
                    changes.Add(() => goods.SetElementValue("totalStock",
                        goods.Elements("optionData").Sum(x => double.Parse((string)x.Element("stockCnt") ?? "0", CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture)));
                }
                else
                {
                    string total = Number((string)g.Element("totalStock"));
                    changes.Add(() => goods.SetElementValue("totalStock", total));
                }
                ret.Add(new XElement("goods_data", new XAttribute("idx", ret.Elements().Count() + 1),
                    new XElement("goodsNo", goodsNo), new XElement("code", "000"), new XElement("msg", "재고 수정 완료")));
            }

            changes.ForEach(a => a());
            return Result("000", "성공", ret);
        }

        private static XElement GoodsSearch(Dictionary<string, string> p)
        {
            string goodsNo = Get(p, "goodsNo");
            XElement ret = new XElement("return");
            foreach (XElement goods in m_shop.Elements("goods_data").Where(x => goodsNo == "" || (string)x.Element("goodsNo") == goodsNo))
            {
                ret.Add(new XElement(goods));
            }
            return Result("000", "성공", ret);
        }

        private static XElement Result(string code, string msg, XElement ret = null)
        {
            return new XElement("data", new XElement("header", new XElement("code", code), new XElement("msg", msg)), ret);
        }

        private static string Number(string s)
        {
            return double.Parse(s ?? "", CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        private static bool ParseDate(string s, out DateTime dt)
        {
            return DateTime.TryParseExact(s, new[] { "yyyyMMdd", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
        }

        private static string Get(Dictionary<string, string> p, string name)
        {
            string v;
            return p.TryGetValue(name, out v) ? v : "";
        }

        // query string and x-www-form-urlencoded body
        private static Dictionary<string, string> ReadParams(HttpListenerRequest req)
        {
            string text = req.Url.Query.TrimStart('?');
            if (req.HasEntityBody)
            {
                using (StreamReader reader = new StreamReader(req.InputStream, Encoding.UTF8))
                {
                    text += "&" + reader.ReadToEnd();
                }
            }

            var p = new Dictionary<string, string>();
            foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string k = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
                string v = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                p[k] = v;
            }
            return p;
        }
    }
}
