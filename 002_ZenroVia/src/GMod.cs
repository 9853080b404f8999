using System;
using System.Text;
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
            if (_value == null)
                return string.Empty;

            return _value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// double형으로 변환 (null, DBNull, 빈값, 숫자가 아니면 0)
        /// </summary>
        public static double ConvertToDouble(object _value)
        {
            double dReturn;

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

            if (_value == null || _value == DBNull.Value || !int.TryParse(_value.ToString(), out iReturn))
                return 0;

            return iReturn;
        }

        /// <summary>
        /// 예외 공통처리 (로그 기록, 필요시 메세지 표시)
        /// </summary>
        public static void ExceptionCommon(Exception _ex, bool _isShowMessageBox = true, string _msg = "")
        {
            if (GVar.logGlobal != null)
                GVar.logGlobal.WriteLineExceptionError(_msg, _ex.ToString());

            if (_isShowMessageBox)
                MessageBox.Show(_msg + Environment.NewLine + _ex.Message, "오류");
        }

        /// <summary>
        /// 왼쪽이나 오른쪽을 공백으로 채움 (한글 2바이트(CP949) 기준 길이, 한글이 잘리면 공백으로 대체)
        /// </summary>
        /// <param name="text">원본 문자열</param>
        /// <param name="length">총 길이(바이트)</param>
        /// <param name="isLeftPad">왼쪽 공백 여부</param>
        public static string KorPad(string text, int length, bool isLeftPad)
        {
            if (length == 0)
                return "";

            Encoding encKor = Encoding.GetEncoding(949);
            byte[] bPadded = new byte[length];
            for (int i = 0; i < bPadded.Length; i++)
                bPadded[i] = (byte)' ';

            if (text == null)
                return encKor.GetString(bPadded);

            byte[] bTarget = encKor.GetBytes(text);

            if (bTarget.Length <= length)
            {
                Array.Copy(bTarget, 0, bPadded, isLeftPad ? length - bTarget.Length : 0, bTarget.Length);
            }
            else
            {
                int iCount = 0;
                for (int i = length - 1; i >= 0; i--)
                {
                    if ((bTarget[i] & 0x80) == 0)
                        break;
                    iCount++;
                }

                if (iCount % 2 == 1)
                    bTarget[length - 1] = (byte)' ';

                Array.Copy(bTarget, 0, bPadded, 0, length);
            }

            return encKor.GetString(bPadded);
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

            _boxQty = Math.Truncate(_qty / _packQty);
            _pceQty = _qty - (_boxQty * _packQty);
        }
    }
}
