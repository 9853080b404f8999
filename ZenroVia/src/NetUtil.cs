/*
 * Sends form-encoded POST requests and picks single values out of semicolon-delimited text.
 * GetWebPostResult encodes the body with one encoding, posts it, and reads the whole reply with a
 * second encoding. On any exception it hands the error to GMod.ExceptionCommon and returns an
 * empty string. WebResultParseData extracts the value for one key from text shaped like
 * ';key=value;'.
 */
using System;
using System.Net;
using System.IO;
using System.Text;

namespace ZenroVia
{
    class NetUtil
    {
        public static string GetWebPostResult(string _url, string _postdata, System.Text.Encoding _writeEncode, System.Text.Encoding _readEncode, bool _isShowMessageBox = true)
        {
            string strRes = string.Empty;

            try
            {
                // ContentLength must carry this byte count, not the string length, because the two
                // differ under a multibyte encoding.
                byte[] sendData = _writeEncode.GetBytes(_postdata);

                WebRequest webRequest = WebRequest.Create(_url);
                webRequest.Method = "POST";
                webRequest.ContentType = @"application/x-www-form-urlencoded";
                webRequest.ContentLength = sendData.Length;
                // The body has to be fully written and the stream closed before GetResponse, since
                // ContentLength was already fixed to sendData.Length.
                Stream streamOut = webRequest.GetRequestStream();
                streamOut.Write(sendData, 0, sendData.Length);
                streamOut.Close();
                // Get response
                WebResponse webResponse = webRequest.GetResponse();
                Stream streamIn = webResponse.GetResponseStream();
                StreamReader iostreamIn = new StreamReader(streamIn, _readEncode);

                strRes = iostreamIn.ReadToEnd();

                iostreamIn.Close();
                streamIn.Close();
                webResponse.Close();
            }
            catch (Exception ex)
            {
                // Every failure ends here, including a bad URL, a network error or an HTTP error
                // status thrown by GetResponse. The caller then gets an empty string, the same
                // value an empty reply would produce.
                GMod.ExceptionCommon(ex, _isShowMessageBox, "");
                return string.Empty;

            }

            return strRes;
        }

        /// <summary>
        ///  인증 결과에서 필요한 응답을 받아옵니다.
        /// </summary>
        /// <param name="resultAllText">인증서버에서 받아온 전체 메세지</param>
        /// <param name="skey">받아오고자하는 응답문의 키값</param>
        /// <returns>인증 서버가 응답한 skey의 값</returns>
        public static string WebResultParseData(string resultAllText, string skey)
        {
            // The leading ';' keeps a short key such as 'id' from matching inside 'userid=', but
            // it also means a key at the very start of the text, with no semicolon before it, is
            // not found.
            string skeyValue = string.Format(";{0}=", skey);

            int iStart = resultAllText.IndexOf(skeyValue);

            if (iStart == -1)
            {
                return string.Empty;
            }

            // Skips the ';', the key and the '='. For example, key 'rc' found at index 10 starts
            // its value at 10 + 2 + 2 = 14.
            iStart += skey.Length + 2;

            if (iStart >= resultAllText.Length)
            {
                return string.Empty;
            }

            // ';'를 찾는다
            int iEnd = resultAllText.IndexOf(";", iStart);

            // 못찾았으면 맨끝으로~
            if (iEnd == -1)
            {
                iEnd = resultAllText.Length;
            }

            // 시작과 끝이 같으면 값이 없는 거니까.... 없는 거다~
            if (iStart == iEnd)
            {
                return string.Empty;
            }
            // Only the first occurrence of the key is used. For example, in ';rc=0000;msg=ok' with
            // key 'rc', iStart is 4 and iEnd is 8, giving '0000'.
            return resultAllText.Substring(iStart, iEnd - iStart);
        }
    }
}
