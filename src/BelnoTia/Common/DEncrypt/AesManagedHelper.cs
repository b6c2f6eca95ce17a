/*
 * Encrypts and decrypts strings with AES, and masks byte arrays with a repeating-key XOR.
 * EncryptAESSTD derives a key from a password, salt and iteration count with Rfc2898DeriveBytes,
 * encrypts the UTF-8 text and returns uppercase hex. DecryptAESSTD reverses each step, so it
 * succeeds only with the same three inputs. EncryptAES3D and DecryptAES3D fix those inputs to the
 * Server3D properties and 5 iterations.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BelnoTia.Common.DEncrypt
{
    public class AesManagedHelper
    {
        /// <summary>
        /// This is the password EncryptAES3D and DecryptAES3D derive their key from, so changing it
        /// stops them decrypting earlier output.
        /// </summary>
        public static string AesEncyKeyServer3D {//your pass key
            get {
                    return "AES_KEY_PLACEHOLDER";
            }
        }

        public static string AesEncyKeyAssetBundle {
            get { return "ASSETBUNDLE_KEY_PLACEHOLDER"; }
        }

        public static string AesSaltServer3D//your pass salt
        {
            get { return "SALT_PLACEHOLDER"; }
        }

        /// <summary>
        /// AESEncryptor加密字符串【核心方法】
        /// </summary>
        /// <param name="encryptString">待加密的字符串</param>
        /// <param name="encryptKey">加密key</param>
        /// <returns></returns>
        public static string EncryptAESSTD(string encryptString, string encryptKey, string salt, int itera)
        {
            AesManaged aesManaged = null;
            MemoryStream mStream = null;
            CryptoStream cStream = null;

            try
            {
                // These bytes also become the IV, so the salt must encode to exactly 16 UTF-8
                // bytes, the AES block size; otherwise setting IV throws and the catch returns the
                // input.
                byte[] saltValueBytes = Encoding.UTF8.GetBytes(salt);
                var rfc = new Rfc2898DeriveBytes(encryptKey, Encoding.UTF8.GetBytes(salt), itera);

                aesManaged = new AesManaged();
                // AesManaged defaults to a 256-bit key, so 32 derived bytes are taken; mode
                // defaults to CBC with PKCS7 padding.
                aesManaged.Key = rfc.GetBytes(aesManaged.KeySize / 8);

                aesManaged.IV = saltValueBytes;

                mStream = new MemoryStream();

                cStream = new CryptoStream(mStream, aesManaged.CreateEncryptor(), CryptoStreamMode.Write);
                byte[] toEncryptArray = Encoding.UTF8.GetBytes(encryptString);

                cStream.Write(toEncryptArray, 0, toEncryptArray.Length);
                // This must run before mStream.ToArray(), or the last padded block would be
                // missing from the result.
                cStream.FlushFinalBlock();
                StringBuilder s = new StringBuilder();
                // Each byte becomes two uppercase hex digits, e.g. 10 gives "0A"; a 5-byte input
                // pads to one 16-byte block, giving 32 characters.
                foreach (byte b in mStream.ToArray())
                {
                    s.AppendFormat("{0:X2}", b);
                }
                return s.ToString();
            }
            catch
            {
                // On any exception the input text comes back unchanged rather than an error being
                // thrown.
                return encryptString;
            }
            finally
            {
                // Closing the CryptoStream also closes mStream; Clear releases the algorithm's
                // resources.
                if (cStream != null) cStream.Close();
                if (mStream != null) mStream.Close();
                if (aesManaged != null) aesManaged.Clear();
            }
        }

        /// <summary>
        ///  AESEncryptor解密字符串【核心方法】
        /// </summary>
        /// <param name="decryptString">待解密的字符串</param>
        /// <param name="decryptKey">解密key</param>
        /// <returns></returns>
        public static string DecryptAESSTD(string decryptString, string decryptKey, string salt, int itera)
        {
            AesManaged aesManaged = null;
            MemoryStream mStream = null;
            CryptoStream cStream = null;

            try
            {
                byte[] saltValueBytes = Encoding.UTF8.GetBytes(salt);
                Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(decryptKey, Encoding.UTF8.GetBytes(salt), itera);
                aesManaged = new AesManaged();
                aesManaged.Key = rfc.GetBytes(aesManaged.KeySize / 8);
                aesManaged.IV = saltValueBytes;
                mStream = new MemoryStream();
                cStream = new CryptoStream(mStream, aesManaged.CreateDecryptor(), CryptoStreamMode.Write);
                // Each pair of hex digits gives one byte, and an odd trailing character is
                // ignored; a non-hex pair throws and the input is returned.
                int numberChars = decryptString.Length / 2;
                byte[] toEncryptArray = new byte[numberChars];
                for (int i = 0; i < numberChars; i++)
                {
                    int n = Convert.ToInt32(decryptString.Substring(i * 2, 2), 16);
                    toEncryptArray[i] = (byte)n;
                }
                cStream.Write(toEncryptArray, 0, toEncryptArray.Length);
                cStream.FlushFinalBlock();
                // A wrong password, salt or iteration count normally fails the padding check in
                // FlushFinalBlock and reaches the catch.
                return Encoding.UTF8.GetString(mStream.ToArray(), 0, mStream.ToArray().Length);
            }
            catch
            {
                return decryptString;
            }
            finally
            {
                if (cStream != null) cStream.Close();
                if (mStream != null) mStream.Close();
                if (aesManaged != null) aesManaged.Clear();
            }
        }


        public static string EncryptAES3D(string encryptString)
        {
            return EncryptAESSTD(encryptString, AesEncyKeyServer3D, AesSaltServer3D, 5);
        }

        public static string DecryptAES3D(string decryptString)
        {
            return DecryptAESSTD(decryptString, AesEncyKeyServer3D, AesSaltServer3D, 5);
        }

        /// <summary>
        /// XORs the caller's array in place with the key bytes, repeating the key; e.g. with a
        /// 3-byte key, data byte 5 uses key byte 2.
        /// </summary>
        public static byte[] EncryptionContent(byte[] EncryptArray)
        {
            byte[] byteArray = Encoding.UTF8.GetBytes(AesEncyKeyAssetBundle);
            // xor
            for (int i = 0; i < EncryptArray.Length; i++)
                EncryptArray[i] = (byte)(EncryptArray[i] ^ byteArray[i % byteArray.Length]);
            return EncryptArray;
        }

        /// <summary>
        /// This is the same as EncryptionContent, since XOR with the same byte twice restores the
        /// original.
        /// </summary>
        public static byte[] DecipheringContent(byte[] EncryptArray)
        {
            byte[] byteArray = Encoding.UTF8.GetBytes(AesEncyKeyAssetBundle);
            // xor
            for (int i = 0; i < EncryptArray.Length; i++)
                EncryptArray[i] = (byte)(EncryptArray[i] ^ byteArray[i % byteArray.Length]);
            return EncryptArray;
        }
    }
}
