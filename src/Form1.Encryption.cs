/*
 * Encrypts and decrypts strings with AES and adds marker characters to the Base64 text. Both pairs
 * derive the key and IV the same way, so each decrypt method only undoes output from its matching
 * encrypt method with the same Key and IV strings. The timeout pair also puts an expiry time about
 * one minute ahead inside the plaintext, and its decrypt method rejects text read after that time.
 * Every method catches all exceptions and returns an empty string, so callers cannot tell a
 * failure from an empty result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.IO;


using System.Management;

using SevenZip;

namespace EllaLio
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// The returned text is the AES Base64 output with three extra characters. Each one is
        /// inserted at a fixed index and a digit naming that index is put in front, so
        /// aesDecrypt_timeout can strip them in reverse order.
        /// </summary>
        public static string aesEncrypt_timeout(string SourceStr, string Key, string IV)
        {
            DateTime time = DateTime.Now.AddMinutes(1);
            // The expiry is written with the current culture's default DateTime format, and
            // aesDecrypt_timeout reads it back with Convert.ToDateTime, so both ends need cultures
            // that agree on that format.
            SourceStr = "#time#" + time.ToString() + "#end#" + SourceStr;
            string Ret = "";
            try
            {
                AesCryptoServiceProvider AES = new AesCryptoServiceProvider();
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
                // SHA-256 always yields 32 bytes, which sets a 256-bit AES key whatever the length
                // of Key; MD5 always yields 16 bytes, the AES block size the IV needs.
                byte[] Key_byte = sha256.ComputeHash(UTF8Encoding.UTF8.GetBytes(Key));// 生成金鑰
                byte[] IV_byte = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(IV));// 生成初始向量
                AES.Key = Key_byte;
                AES.IV = IV_byte;
                byte[] SourceStr_byte = UTF8Encoding.UTF8.GetBytes(SourceStr);
                using (MemoryStream mStream = new MemoryStream())
                {
                    using (CryptoStream cStream = new CryptoStream(mStream, AES.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cStream.Write(SourceStr_byte, 0, SourceStr_byte.Length);
                        // FlushFinalBlock writes the padded last block into mStream, which must
                        // happen before ToArray reads it or the output would be cut short.
                        cStream.FlushFinalBlock();
                        Ret = Convert.ToBase64String(mStream.ToArray());
                    }
                }

                // len is taken once, before any insertion, so all three tests below use the bare
                // Base64 length.
                int len = Ret.Length;
                if (len > 10)
                {
                    Ret = "7" + Ret.Insert(7, "Y");
                }
                else
                {
                    Ret = "0" + Ret.Insert(0, "Y");
                }

                if (len > 5)
                {
                    // Each step inserts into the string already built, prefix digits included. For
                    // example, "7abcdefgYh…" becomes "3" + "7ab" + "q" + "cdefgYh…", and the outer
                    // "3" points at that 'q'.
                    Ret = "3" + Ret.Insert(3, "q");
                }
                else
                {
                    Ret = "0" + Ret.Insert(0, "q");
                }

                if (len > 7)
                {
                    Ret = "6" + Ret.Insert(6, "G");
                }
                else
                {
                    Ret = "0" + Ret.Insert(0, "G");
                }
            }
            catch
            {
                Ret = "";
            }
            return Ret;
        }

        /// <summary>
        /// Takes the output of aesEncrypt_timeout. It returns the text after "#end#" only when the
        /// embedded expiry is not yet past; otherwise it returns an empty string.
        /// </summary>
        public static string aesDecrypt_timeout(string SourceStr, string Key, string IV)
        {
            string Ret = "";
            try
            {
                // The first character must be one digit giving the index of the character to
                // remove. A non-digit makes Convert.ToInt16 throw, and the catch then returns "".
                // The three passes undo the encrypt steps in reverse, last insertion first.
                int len = Convert.ToInt16(SourceStr.Substring(0, 1));
                SourceStr = SourceStr.Substring(1).Remove(len, 1);

                len = Convert.ToInt16(SourceStr.Substring(0, 1));
                SourceStr = SourceStr.Substring(1).Remove(len, 1);

                len = Convert.ToInt16(SourceStr.Substring(0, 1));
                SourceStr = SourceStr.Substring(1).Remove(len, 1);

                AesCryptoServiceProvider AES = new AesCryptoServiceProvider();
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
                byte[] Key_byte = sha256.ComputeHash(UTF8Encoding.UTF8.GetBytes(Key));// 生成金鑰
                byte[] IV_byte = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(IV));// 生成初始向量
                AES.Key = Key_byte;
                AES.IV = IV_byte;
                byte[] SourceStr_byte = Convert.FromBase64String(SourceStr);
                using (MemoryStream mStream = new MemoryStream())
                {
                    using (CryptoStream cStream = new CryptoStream(mStream, AES.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cStream.Write(SourceStr_byte, 0, SourceStr_byte.Length);
                        cStream.FlushFinalBlock();
                        Ret = UTF8Encoding.UTF8.GetString(mStream.ToArray());
                    }
                }
                // The time lies between the six-character "#time#" tag and the first "#end#", so a
                // tag missing from the decrypted text makes Substring throw and ends in the catch.
                DateTime time = Convert.ToDateTime(Ret.Substring(6, Ret.IndexOf("#end#") - 6));
                // An expiry earlier than now counts as expired. The result is then empty, the same
                // as a failed decryption.
                if (DateTime.Compare(time, DateTime.Now) < 0)
                {
                    Ret = "";
                }
                else
                {
                    Ret = Ret.Substring(Ret.IndexOf("#end#") + 5);
                }
            }
            catch
            {
                Ret = "";
            }
            return Ret;

        }

        /// <summary>
        /// Works like aesEncrypt_timeout with no expiry. Here each inserted character is copied
        /// from another position of the current string, not taken from a fixed letter.
        /// </summary>
        public static string aesEncrypt_normal(string SourceStr, string Key, string IV) //編碼
        {
            string Ret = "";
            try
            {
                AesCryptoServiceProvider AES = new AesCryptoServiceProvider();
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
                byte[] Key_byte = sha256.ComputeHash(UTF8Encoding.UTF8.GetBytes(Key));// 生成金鑰
                byte[] IV_byte = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(IV));// 生成初始向量
                AES.Key = Key_byte;
                AES.IV = IV_byte;
                byte[] SourceStr_byte = UTF8Encoding.UTF8.GetBytes(SourceStr);
                using (MemoryStream mStream = new MemoryStream())
                {
                    using (CryptoStream cStream = new CryptoStream(mStream, AES.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cStream.Write(SourceStr_byte, 0, SourceStr_byte.Length);
                        cStream.FlushFinalBlock();
                        Ret = Convert.ToBase64String(mStream.ToArray());
                    }
                }

                int len = Ret.Length;
                if (len > 9)
                {
                    // With bare Base64 "abcdefghij…", the character at 8 ('i') goes in at 5,
                    // giving "5abcdeifghij…". The next step copies index 6 of that string, which
                    // is also 'i'.
                    Ret = "5" + Ret.Insert(5, Ret.Substring(8, 1));
                }
                else
                {
                    Ret = "0" + Ret.Insert(0, Ret.Substring(0, 1));
                }

                if (len > 3)
                {
                    Ret = "1" + Ret.Insert(1, Ret.Substring(6, 1));
                }
                else
                {
                    Ret = "0" + Ret.Insert(0, Ret.Substring(0, 1));
                }

                if (len > 6)
                {
                    // The copied character is the string's own first digit, '5' in the example
                    // above. aesDecrypt_normal only uses the leading index digits, so the copied
                    // value does not matter for decoding.
                    Ret = "7" + Ret.Insert(7, Ret.Substring(1, 1));
                }
                else
                {
                    Ret = "0" + Ret.Insert(0, Ret.Substring(0, 1));
                }
            }
            catch
            {
                Ret = "";
            }
            return Ret;
        }

        /// <summary>
        /// Removes the three inserted characters, the same way as aesDecrypt_timeout, then decrypts
        /// without any time check.
        /// </summary>
        public static string aesDecrypt_normal(string SourceStr, string Key, string IV) //解碼
        {
            string Ret = "";
            try
            {
                int len = Convert.ToInt16(SourceStr.Substring(0, 1));
                SourceStr = SourceStr.Substring(1).Remove(len, 1);

                len = Convert.ToInt16(SourceStr.Substring(0, 1));
                SourceStr = SourceStr.Substring(1).Remove(len, 1);

                len = Convert.ToInt16(SourceStr.Substring(0, 1));
                SourceStr = SourceStr.Substring(1).Remove(len, 1);

                AesCryptoServiceProvider AES = new AesCryptoServiceProvider();
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
                byte[] Key_byte = sha256.ComputeHash(UTF8Encoding.UTF8.GetBytes(Key));// 生成金鑰
                byte[] IV_byte = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(IV));// 生成初始向量
                AES.Key = Key_byte;
                AES.IV = IV_byte;
                // A wrong Key or IV usually gives a padding error at FlushFinalBlock. That error
                // is caught and returns "".
                byte[] SourceStr_byte = Convert.FromBase64String(SourceStr);
                using (MemoryStream mStream = new MemoryStream())
                {
                    using (CryptoStream cStream = new CryptoStream(mStream, AES.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cStream.Write(SourceStr_byte, 0, SourceStr_byte.Length);
                        cStream.FlushFinalBlock();
                        Ret = UTF8Encoding.UTF8.GetString(mStream.ToArray());
                    }
                }
            }
            catch
            {
                // An empty plaintext also decrypts to "", so an empty result does not prove
                // failure.
                Ret = "";
            }
            return Ret;
        }
    }
}
