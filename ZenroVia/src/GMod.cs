using System;
using System.Windows.Forms;

namespace ZenroVia
{
    /// <summary>
    /// 공통 함수
    /// </summary>
    static class GMod
    {
        /// <summary>
        /// SQL 문자열('...') 안에 넣을 값의 특수문자 처리
        /// </summary>
        public static string CnvSQLData(string _value)
        {
            // Null becomes an empty string, so the result can always be embedded.
            if (_value == null)
                return string.Empty;

            // Backslashes must be doubled before quotes are escaped; the other order would double
            // the backslash put in front of each quote.
            return _value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// double형으로 변환 (null, DBNull, 빈값, 숫자가 아니면 0)
        /// </summary>
        public static double ConvertToDouble(object _value)
        {
            double dReturn;

            // The value is parsed from its ToString() text under the current culture.
            if (_value == null || _value == DBNull.Value || !double.TryParse(_value.ToString(), out dReturn))
                return 0;

            return dReturn;
        }

        /// <summary>
        /// int형으로 변환 (null, DBNull, 빈값, 숫자가 아니면 0)
        /// </summary>
        public static int ConvertToInt(object _value)
        {
            int iReturn;

            // Decimal text such as "1.5" fails int.TryParse and gives 0, not 1.
            if (_value == null || _value == DBNull.Value || !int.TryParse(_value.ToString(), out iReturn))
                return 0;

            return iReturn;
        }

        /// <summary>
        /// 예외 공통처리 (로그 기록, 필요시 메세지 표시)
        /// </summary>
        public static void ExceptionCommon(Exception _ex, bool _isShowMessageBox = true, string _msg = "")
        {
            // Logging is skipped until the global log exists; the message box is still shown.
            if (GVar.logGlobal != null)
                GVar.logGlobal.WriteLineExceptionError(_msg, _ex.ToString());

            if (_isShowMessageBox)
                MessageBox.Show(_msg + Environment.NewLine + _ex.Message, "오류");
        }

        /// <summary>
        /// 수량을 박스/낱개 수량으로 나눔 (입수량이 0 이하이면 모두 낱개)
        /// </summary>
        public static void CalculateQtyToBox(double _qty, int _packQty, out double _boxQty, out double _pceQty)
        {
            if (_packQty <= 0)
            {
                _boxQty = 0;
                _pceQty = _qty;
                return;
            }

            // Example: qty 25, pack 12 gives 2 boxes and 1 piece; -25 gives -2 and -1.
            _boxQty = Math.Truncate(_qty / _packQty);
            _pceQty = _qty - (_boxQty * _packQty);
        }
    }
}
