using System;
using System.Security.Cryptography;
using System.Text;

namespace MjLib
{
    /// <summary>설정에 저장된 비밀번호 등의 암호화 문자열을 풉니다.</summary>
    public static class Crypto
    {
        /// <summary>
        /// Base64 로 된 AES-128 (CBC, PKCS7) 암호문을 풉니다. 키 문자열의 UTF-8 앞 16바이트를 키와 IV 로 씁니다.
        /// 풀 수 없으면 빈 문자열을 돌려줍니다.
        /// </summary>
        public static string DecryptAES128(string _cipherText, string _key)
        {
            try
            {
                byte[] key = new byte[16];
                byte[] keyBytes = Encoding.UTF8.GetBytes(_key ?? string.Empty);
                Array.Copy(keyBytes, key, Math.Min(keyBytes.Length, key.Length));

                using (Aes aes = Aes.Create())
                {
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.Key = key;
                    aes.IV = key;
                    byte[] cipher = Convert.FromBase64String(_cipherText);
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
