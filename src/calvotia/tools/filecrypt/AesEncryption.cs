/*
 * Provides the same password-based string and file encryption as Aes, but derives keys with .NET's
 * Rfc2898DeriveBytes and hands the cipher work to Aes.Encrypt and Aes.Decrypt, so both classes
 * share one set of AES-OFB settings. Each string or file method rebuilds the same salt, IV and key
 * size, derives a key, runs the cipher, then either hex-encodes the result or writes it to disk.
 * The byte-array Encrypt and Decrypt overloads pass straight through for callers that supply their
 * own key and IV.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace FileEncryptor
{
    public class AesEncryption
    {
        /// <summary>
        /// Takes keySize / 8 bytes from the derivation, so 128 gives a 16-byte key. The salt is
        /// encoded as ASCII here, while Aes.GenerateKey uses UTF-8; for an ASCII-only salt the
        /// bytes are the same.
        /// </summary>
        public static byte[] generateKey(string password, string salt, int keySize)
        {
            //Uses RFC 2898 to generate the key
            byte[] saltByte = Encoding.ASCII.GetBytes(salt);
            Rfc2898DeriveBytes rfc2898 = new Rfc2898DeriveBytes(password, saltByte);
            return rfc2898.GetBytes(keySize / 8);
        }

        //Conversion methods to change hex based strings to byte array and the reverse
        public static string ByteArrayToString(byte[] ba)
        {
            // For example, {0x0A, 0xFF} becomes "0A-FF" from BitConverter and then "0AFF" once the
            // dashes are removed.
            string hex = BitConverter.ToString(ba);
            return hex.Replace("-", "");
        }
        /// <summary>
        /// Reads two characters per byte. An odd-length string throws on the final Substring, and a
        /// non-hex pair throws FormatException.
        /// </summary>
        public static byte[] StringToByteArray(String hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        //encrypt method that takes password and plain text to return a encrypted string
        public static string Encrypt(string plainText, string password)
        {
            // Only the ciphertext is returned, so Decrypt(string, string) must use exactly these
            // salt, IV and key size values to recover the text.
            string salt = "s@1tValue";
            string iv = "1234567890123456";
            int keySize = 128;

            byte[] plain = Encoding.UTF8.GetBytes(plainText);
            byte[] ivBytes = System.Text.Encoding.ASCII.GetBytes(iv);
            byte[] key = generateKey(password, salt, keySize);
            byte[] encrypted = Aes.Encrypt(plain, key, ivBytes);
            string cipherText = ByteArrayToString(encrypted);
            return cipherText;
        }

        /// <summary>
        /// Follows the same flow as Aes.EncryptFile but uses this class's key derivation;
        /// decryptFile below repeats that derivation, so the two form a pair.
        /// </summary>
        public static void encryptFile(String password, String inFile, String outFile)
        {
            string salt = "s@1tValue";
            string iv = "1234567890123456";
            int keySize = 128;

            byte[] plain = readBytesFromFile(inFile);
            byte[] ivBytes = System.Text.Encoding.ASCII.GetBytes(iv);
            byte[] key = generateKey(password, salt, keySize);
            byte[] encrypted = Aes.Encrypt(plain, key, ivBytes);
            writeBytesToFile(outFile, encrypted);
        }

        /// <summary>
        /// outFile is written only after Aes.Decrypt returns, so a padding failure from a wrong
        /// password throws before any file is created or truncated.
        /// </summary>
        public static void decryptFile(String password, String inFile, String outFile)
        {
            string salt = "s@1tValue";
            string iv = "1234567890123456";
            int keySize = 128;
            byte[] encrypted = readBytesFromFile(inFile);
            byte[] ivBytes = System.Text.Encoding.ASCII.GetBytes(iv);
            byte[] key = generateKey(password, salt, keySize);
            byte[] plain = Aes.Decrypt(encrypted, key, ivBytes);
            writeBytesToFile(outFile, plain);
        }

        /// <summary>
        /// Loops because FileStream.Read can return fewer bytes than requested. A zero return stops
        /// early and leaves the tail of the buffer zeroed.
        /// </summary>
        public static byte[] readBytesFromFile(String file)
        {
            FileStream inFile = new FileStream(file, System.IO.FileMode.Open,
               System.IO.FileAccess.Read);
            try
            {
                byte[] ret = new byte[inFile.Length];
                int count = (int)inFile.Length;
                int offset = 0;

                while (count > 0)
                {
                    int bytesRead = inFile.Read(ret, offset, count);
                    if (bytesRead == 0)
                        break;
                    offset += bytesRead;
                    count -= bytesRead;
                }
                count = ret.Length;
                return ret;
            }
            finally
            {
                if (inFile != null)
                    inFile.Dispose();
            }
        }

        /// <summary>
        /// FileMode.Create replaces any existing content.
        /// </summary>
        public static void writeBytesToFile(String file, Byte[] bytes)
        {
            using (FileStream outFile = new FileStream(file, System.IO.FileMode.Create,
               System.IO.FileAccess.Write))
                outFile.Write(bytes, 0, bytes.Length);
        }


        /// <summary>
        /// Adds nothing to Aes.Encrypt. The key must be 16, 24 or 32 bytes and the IV 16.
        /// </summary>
        public static byte[] Encrypt(byte[] plainTextBytes, byte[] keyBytes, byte[] initVectorBytes)
        {
            return Aes.Encrypt(plainTextBytes, keyBytes, initVectorBytes);
        }


        /// <summary>
        /// Reverses Encrypt(string, string): parses the hex back to bytes, re-derives the key from
        /// the same fixed salt, and decodes the decrypted bytes as UTF-8.
        /// </summary>
        public static string Decrypt(string cipherText, string password)
        {
            string salt = "s@1tValue";
            string iv = "1234567890123456";
            int keySize = 128;

            byte[] encrypted = StringToByteArray(cipherText);
            byte[] ivBytes = System.Text.Encoding.ASCII.GetBytes(iv);
            byte[] key = generateKey(password, salt, keySize);
            byte[] plain = Aes.Decrypt(encrypted, key, ivBytes);
            string decrypted = Encoding.UTF8.GetString(plain);
            return decrypted;
        }

        /// <summary>
        /// Needs the same key and IV that were used for encryption, or the padding check throws.
        /// </summary>
        public static byte[] Decrypt(byte[] cipherTextBytes, byte[] keyBytes, byte[] initVectorBytes)
        {
            return Aes.Decrypt(cipherTextBytes, keyBytes, initVectorBytes);
        }

    }
}
