using System;
using MjLib.DB;

namespace ZenroVia
{
    /// <summary>
    /// 단가/금액 계산
    /// </summary>
    static class FnPrice
    {
        /// <summary>
        /// 거래처 단가 : 매입은 매입가, 매출은 거래처 단가번호(customers.sale_price_no)가 2 이면 기준가, 아니면 판매가
        /// </summary>
        public static double GetCustPrice(Database _db, int _pcode, int _ccode, TableBase.BizMode _bizMode, int _ocode, DateTime _dealDate, int _priceNo,
            double _buyPrice, double _salePrice, double _basePrice, bool _isLastPrice, bool _isShowMessage)
        {
            // Purchases always take the buy price; the price number only matters for sales.
            if (_bizMode == TableBase.BizMode.BUY)
                return _buyPrice;

            // Only price number 2 selects the base price; any other value, including 0, gives the
            // sale price.
            return _priceNo == 2 ? _basePrice : _salePrice;
        }

        /// <summary>
        /// 부가세 포함 합계금액에서 단가, 공급가액, 부가세를 구함.
        /// 과세(NORMAL_TAX) : 부가세 = 합계 / 11 을 거래처 부가세 계산방식(customers.vattype)으로 원단위 처리
        ///   (0 : 반올림, 1 : 절사, 2 : 절상), 공급가액 = 합계 - 부가세. 면세 : 공급가액 = 합계, 부가세 0
        /// </summary>
        public static void GetPriceAmtVatByTotal(double _totAmt, double _qty, TableBase.TaxType _taxType, TableBase.TaxCalculateType _taxCalType,
            out double _price, out double _supAmt, out double _vat)
        {
            _price = (_qty == 0) ? 0 : _totAmt / _qty;

            if (_taxType != TableBase.TaxType.NORMAL_TAX)
            {
                _supAmt = _totAmt;
                _vat = 0;
                return;
            }

            // VAT is 1/11 of a VAT-inclusive total. Example: 10500 / 11 = 954.545..., so round and
            // ceiling give 955, truncation 954.
            _vat = _totAmt / 11.0;
            switch (_taxCalType)
            {
                case TableBase.TaxCalculateType.FLOOR:
                    _vat = Math.Truncate(_vat);
                    break;
                case TableBase.TaxCalculateType.CEIL:
                    // Ceiling is applied to the magnitude, so -954.545 becomes -955, not -954.
                    _vat = Math.Sign(_vat) * Math.Ceiling(Math.Abs(_vat));
                    break;
                default:
                    _vat = Math.Round(_vat, MidpointRounding.AwayFromZero);
                    break;
            }
            // Taken from the rounded VAT, so the parts add back to the total: 9545 + 955 = 10500.
            _supAmt = _totAmt - _vat;
        }
    }
}
