/*
 * Encrypts strings and byte arrays with Rijndael and PKCS7 padding, and puts a 4-byte check value
 * of the plaintext in front of each ciphertext. Each Encrypt method writes that prefix unencrypted
 * and then the cipher data. The matching Decrypt method reads the prefix, decrypts the rest and
 * recomputes the check value, throwing DecryptErrorException on a mismatch or a cryptographic
 * failure. Strings are checked with string.GetHashCode and byte arrays with
 * SuperFastHashUInt16Hack.Hash, so each Decrypt method works only with output from its own Encrypt
 * method.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;

namespace LabelCreator.Utils
{
    public static class EncryptDecrypt
    {
        public static byte[] EncryptStringToBytes(string text, byte[] key, byte[] iv)
        {
            CheckArguments(text, key, iv);
            using (var rijndael = CreateRijndael(key, iv))
            using (var msEncrypt = new MemoryStream())
            {
                // The check value is the string's hash as four bytes in the machine's byte order,
                // written before the cipher stream starts.
                byte[] hash = BitConverter.GetBytes(text.GetHashCode());
                msEncrypt.Write(hash, 0, hash.Length);
                // Disposing the writer and the CryptoStream flushes the final padded block into
                // msEncrypt before ToArray runs. ToArray still works on the MemoryStream after it
                // has been closed.
                using (var csEncrypt = new CryptoStream(msEncrypt, rijndael.CreateEncryptor(), CryptoStreamMode.Write))
                using (var swEncrypt = new StreamWriter(csEncrypt))
                    swEncrypt.Write(text);
                return msEncrypt.ToArray();
            }
        }

        public static byte[] EncryptBytes(byte[] bytes, byte[] key, byte[] iv)
        {
            CheckArguments(bytes, key, iv);
            using (var rijndael = CreateRijndael(key, iv))
            using (var msEncrypt = new MemoryStream())
            {
                // The byte hash is computed over the whole array and goes first, unencrypted,
                // where DecryptBytes compares it with the first four bytes of its input.
                byte[] hash = BitConverter.GetBytes(SuperFastHashUInt16Hack.Hash(bytes, bytes.Length));
                msEncrypt.Write(hash, 0, hash.Length);
                // The final block is written only when csEncrypt is disposed, so ToArray must come
                // after this statement.
                using (var csEncrypt = new CryptoStream(msEncrypt, rijndael.CreateEncryptor(), CryptoStreamMode.Write))
                    csEncrypt.Write(bytes, 0, bytes.Length);
                return msEncrypt.ToArray();
            }
        }

        public static string DecryptStringFromBytes(byte[] bytes, byte[] key, byte[] iv)
        {
            CheckArguments(bytes, key, iv);
            using (var rijndael = CreateRijndael(key, iv))
            using (var msDecrypt = new MemoryStream(bytes))
            {
                // The first four bytes are the unencrypted string hash. Reading them moves the
                // stream forward, so the CryptoStream starts at the ciphertext.
                var hash = new byte[4];
                if (msDecrypt.Read(hash, 0, 4) != 4)
                    throw new DecryptErrorException();
                string result;
                try
                {
                    // Reading to the end decrypts the data and strips the PKCS7 padding. Failures
                    // here are rewrapped so that callers catch one exception type.
                    using (var csDecrypt = new CryptoStream(msDecrypt, rijndael.CreateDecryptor(), CryptoStreamMode.Read))
                    using (var srDecrypt = new StreamReader(csDecrypt))
                        result = srDecrypt.ReadToEnd();
                }
                catch (CryptographicException e)
                {
                    throw new DecryptErrorException(e);
                }
                // A wrong key or IV usually fails in padding or gives text whose hash differs;
                // both surface as DecryptErrorException.
                if (result.GetHashCode() != BitConverter.ToInt32(hash, 0))
                    throw new DecryptErrorException();
                return result;
            }
        }

        public static byte[] DecryptBytes(byte[] bytes, byte[] key, byte[] iv)
        {
            CheckArguments(bytes, key, iv);
            // Input shorter than four bytes cannot hold the hash prefix.
            if (bytes.Length < 4)
                throw new DecryptErrorException();
            using (var rijndael = CreateRijndael(key, iv))
            using (var msDecrypt = new MemoryStream())
            {
                try
                {
                    // Write mode decrypts from offset 4, which skips the hash prefix. The final
                    // block and the padding check run when csDecrypt is disposed, which is why the
                    // using statement sits inside the try.
                    using (var csDecrypt = new CryptoStream(msDecrypt, rijndael.CreateDecryptor(), CryptoStreamMode.Write))
                        csDecrypt.Write(bytes, 4, bytes.Length - 4);
                }
                catch (CryptographicException e)
                {
                    throw new DecryptErrorException(e);
                }
                var data = msDecrypt.ToArray();
                // The recovered bytes are hashed again and compared with the prefix, read as a
                // UInt32 from the start of the input.
                if (SuperFastHashUInt16Hack.Hash(data, data.Length) != BitConverter.ToUInt32(bytes, 0))
                    throw new DecryptErrorException();
                return data;
            }
        }

        /// <summary>
        /// Only Key, IV and padding are set, so the mode and block size stay at Rijndael's defaults
        /// of CBC with 128-bit blocks. The IV must therefore be 16 bytes.
        /// </summary>
        private static Rijndael CreateRijndael(byte[] key, byte[] iv)
        {
            var rijndael = Rijndael.Create();
            rijndael.Key = key;
            rijndael.IV = iv;
            rijndael.Padding = PaddingMode.PKCS7;
            return rijndael;
        }

        /// <summary>
        /// Empty input is rejected with ArgumentNullException just like null, so an empty array
        /// cannot be encrypted or decrypted.
        /// </summary>
        private static void CheckArguments(byte[] bytes, byte[] key, byte[] iv)
        {
            if (bytes == null || bytes.Length == 0)
                throw new ArgumentNullException(nameof(bytes));
            CheckKeys(key, iv);
        }

        private static void CheckArguments(string text, byte[] key, byte[] iv)
        {
            if (text == null || text.Length <= 0)
                throw new ArgumentNullException(nameof(text));
            CheckKeys(key, iv);
        }

        private static void CheckArguments(SecureString secureText, byte[] Key, byte[] iv)
        {
            if (secureText == null || secureText.Length <= 0)
                throw new ArgumentNullException(nameof(secureText));
            CheckKeys(Key, iv);
        }

        /// <summary>
        /// Key and IV are checked here only for presence. A length that Rijndael rejects fails
        /// later, when CreateRijndael assigns it.
        /// </summary>
        private static void CheckKeys(byte[] Key, byte[] iv)
        {
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException(nameof(Key));
            if (iv == null || iv.Length == 0)
                throw new ArgumentNullException("IV");
        }
    }
}
