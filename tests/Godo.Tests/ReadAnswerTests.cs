/*
 * Tests how ModGodo5.ReadOrders turns an Order_Search XML answer into a DataTable. With the second
 * argument true it gives one row per goods or add-goods line, and with false one row per order.
 * The checks cover the values and column types that DataCollect parses or later overwrites: Korean
 * labels, numbers, empty amounts, DBNull dates and writable blank columns. A refused answer gives
 * null and puts the header message in the out string.
 */
using System;
using System.Data;
using System.Linq;
using ZenroVia;
using Xunit;

namespace Godo.Tests
{
    /// <summary>ModGodo5's reading of Order_Search answers where the callers in DataCollect can break.</summary>
    public class ReadAnswerTests
    {
        /// <summary>
        /// One order holding one goods line and one add-goods line. The empty settlePrice,
        /// self-closed paymentDt, empty optionSno and CDATA memo cover the empty-field and escaping
        /// cases the assertions check.
        /// </summary>
        private const string ORDER = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><data><header><code>000</code><msg>성공</msg></header><return>"
            + "<order_data idx=\"1\"><orderNo>2612110001</orderNo><memNo>7</memNo><memId>kim</memId><settlePrice></settlePrice><paymentDt />"
            + "<orderInfoData><orderName>김철수</orderName><orderMemo><![CDATA[[문앞] 벨 X]]></orderMemo></orderInfoData>"
            + "<orderDeliveryData><deliveryCharge>2500</deliveryCharge><deliveryCollectFl>later</deliveryCollectFl></orderDeliveryData>"
            + "<orderGoodsData><sno>11</sno><orderStatus>g1</orderStatus><goodsNo>1000</goodsNo><goodsNm>사과 1kg</goodsNm><goodsType>goods</goodsType>"
            + "<goodsCnt>3</goodsCnt><goodsPrice>1500.50</goodsPrice><optionSno></optionSno><optionInfo>[[\"크기\",\"대\",\"\",0,null]]</optionInfo></orderGoodsData>"
            + "<addGoodsData><sno>12</sno><orderStatus>g1</orderStatus><addGoodsNo>77</addGoodsNo><goodsNm>포장</goodsNm><goodsType>addGoods</goodsType><goodsCnt>1</goodsCnt></addGoodsData>"
            + "</order_data></return></data>";

        [Fact]
        public void DetailRowsCarryKoreanLabelsNumbersAndEmptyWrittenColumns()
        {
            // true asks for detail rows: the orderGoodsData and addGoodsData elements each become
            // a row, and order-level fields such as orderName are copied onto both rows.
            DataTable dt = ModGodo5.ReadOrders(ORDER, true, out _);

            Assert.Equal(2, dt.Rows.Count);
            DataRow line = dt.Rows[0], add = dt.Rows[1];
            Assert.Equal("일반상품", line["detail_type"]);
            Assert.Equal("추가상품", add["detail_type"]);
            Assert.Equal("77", add["detail_goodsNo"]);
            Assert.Equal("착불", line["deliveryCollectFl"]);
            // The empty optionSno element reads back as "0", while detail_optionNm takes the value
            // from the optionInfo array.
            Assert.Equal("0", line["detail_optionSno"]);
            Assert.Equal("대", line["detail_optionNm"]);
            Assert.Equal("김철수", add["orderName"]);
            Assert.Equal("[문앞] 벨 X", line["orderMemo"]);

            // what DataCollect parses: missing/empty amounts are 0, an empty payment date is DBNull
            Assert.Equal(1500.5, double.Parse(line["detail_goodsPrice"].ToString()));
            // The sum is 0 only if both columns parse as 0: detail_enuri has no source element and
            // settlePrice is empty.
            Assert.Equal(0, double.Parse(line["detail_enuri"].ToString()) + double.Parse(line["settlePrice"].ToString()));
            Assert.Equal(DBNull.Value, line["paymentDt"]);
            // Convert.ToSByte must accept the stored value, so the column holds a small number and
            // not a label.
            Assert.Equal(1, Convert.ToSByte(add["detail_tax_type"]));
            Assert.Equal(0, int.Parse(add["packqty"].ToString()) + int.Parse(add["bowlpackqty"].ToString()));
            // detail_pcode is present but blank, so a caller can read it with ToString() without a
            // null check.
            Assert.Equal("", line["detail_pcode"].ToString());
        }

        [Fact]
        public void TotalRowsTakeTheCallersWritesAndRefusedAnswersGiveNull()
        {
            DataTable dt = ModGodo5.ReadOrders(ORDER, false, out _);
            DataRow order = Assert.Single(dt.Rows.Cast<DataRow>());
            // With false the single order row has sale_midx and ord_midx blank, ready for the
            // caller to fill.
            Assert.Equal("", order["sale_midx"].ToString() + order["ord_midx"]);
            // The assignment must succeed, so the column's type accepts an int and reads back as
            // "15".
            order["sale_midx"] = 15;            // InsertGodoSale writes the int midx
            order["sale_trans"] = "처리";
            Assert.Equal("15", order["sale_midx"].ToString());
            Assert.Equal("김철수", order["ordername"]);

            // A header code other than the success code makes ReadOrders return null, and the
            // header msg reaches the caller through the out parameter.
            Assert.Null(ModGodo5.ReadOrders("<data><header><code>999</code><msg>인증키 오류</msg></header></data>", false, out string msg));
            Assert.Contains("인증키 오류", msg);
        }
    }
}
