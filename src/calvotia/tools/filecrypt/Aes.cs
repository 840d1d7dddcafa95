/*
 * Derives an AES key from a password with PBKDF2 through BouncyCastle, then encrypts or decrypts
 * bytes in OFB mode with PKCS7 padding, either for strings (ciphertext as hex) or for whole files.
 * Every string and file method follows the same path: set the fixed salt, IV and 128-bit key size,
 * call GenerateKey, then call Encrypt or Decrypt, which build a fresh cipher and hand it to
 * cipherData. Encrypt and Decrypt differ only in the direction flag passed to Init. No state is
 * kept between calls.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;


namespace FileEncryptor
{
    class Aes
    {
        /// <summary>
        /// Runs PBKDF2 over the UTF-8 bytes of password and salt with 1000 iterations; keySize is
        /// in bits, so 128 yields a 16-byte key. The same password and salt always give the same
        /// key, which is what lets the decrypt methods reverse the encrypt methods.
        /// </summary>
        public static byte[] GenerateKey(string password, string salt, int keySize)
        {
            Org.BouncyCastle.Crypto.PbeParametersGenerator generator = new Pkcs5S2ParametersGenerator();
            byte[] pwBytes = System.Text.Encoding.UTF8.GetBytes(password);
            byte[] saltBytes = System.Text.Encoding.UTF8.GetBytes(salt);
            generator.Init(pwBytes, saltBytes, 1000);
            KeyParameter keyparam = (KeyParameter)generator.GenerateDerivedParameters("AES128", keySize);
            byte[] keyBytes = keyparam.GetKey();
            return keyBytes;
        }

        /// <summary>
        /// Pushes the whole buffer through an initialised cipher in one pass. GetOutputSize is only
        /// an upper bound, so the real length is the sum reported by ProcessBytes and DoFinal, and
        /// the buffer is trimmed to that. For example, encrypting 20 bytes gives 32 (two 16-byte
        /// blocks with padding), and decrypting those 32 gives back 20. Empty input encrypts to one
        /// full block of padding.
        /// </summary>
        private static byte[] cipherData(PaddedBufferedBlockCipher cipher, byte[] data)
        {
            int outputSize = cipher.GetOutputSize(data.Length);
            byte[] tempOP = new byte[outputSize];
            int processLen = cipher.ProcessBytes(data, 0, data.Length, tempOP, 0);
            // DoFinal must follow ProcessBytes and writes at offset processLen. On encrypt it
            // emits the last block with padding added; on decrypt it checks and strips the
            // padding, and a mismatch, as from a wrong key, throws instead of returning bytes.
            int outputLen = cipher.DoFinal(tempOP, processLen);
            int totalLen = processLen + outputLen;
            byte[] result = new byte[totalLen];
            Array.Copy(tempOP, 0, result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// Wraps AES in OFB mode with 128-bit feedback inside PaddedBufferedBlockCipher, whose
        /// default padding is PKCS7. The key must be 16, 24 or 32 bytes and the IV 16 bytes.
        /// </summary>
        public static byte[] Encrypt(byte[] plain, byte[] key, byte[] iv)
        {
            AesEngine engine = new AesEngine();
            OfbBlockCipher blockCipher = new OfbBlockCipher(engine, 128);
            PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(blockCipher);
            Org.BouncyCastle.Crypto.ICipherParameters keyParam = new ParametersWithIV(new KeyParameter(key), iv);
            cipher.Init(true, keyParam);
            return cipherData(cipher, plain);
        }

        /// <summary>
        /// Mirrors Encrypt with Init(false); the parameter named plain holds ciphertext here. The
        /// cipher setup must match Encrypt exactly, or padding removal fails.
        /// </summary>
        public static byte[] Decrypt(byte[] plain, byte[] key, byte[] iv)
        {
            AesEngine engine = new AesEngine();
            OfbBlockCipher blockCipher = new OfbBlockCipher(engine, 128);
            PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(blockCipher);
            Org.BouncyCastle.Crypto.ICipherParameters keyParam = new ParametersWithIV(new KeyParameter(key), iv);
            cipher.Init(false, keyParam);
            return cipherData(cipher, plain);
        }


        /// <summary>
        /// Returns the ciphertext as uppercase hex, two characters per byte. For example, 5 ASCII
        /// characters pad to 16 bytes and come back as 32 hex digits.
        /// </summary>
        public static string EncryptString(string plainText, string password)
        {
            // Nothing about salt, IV or key size is stored with the output, so these values must
            // stay identical in every encrypt and decrypt method.
            string salt = "s@1tValue";
            // As ASCII this gives 16 bytes, the AES block size the IV has to match.
            string iv = "1234567890123456";
            int keySize = 128;

            byte[] plain = Encoding.UTF8.GetBytes(plainText);
            byte[] ivBytes = System.Text.Encoding.ASCII.GetBytes(iv);
            byte[] key = GenerateKey(password, salt, keySize);
            byte[] encrypted = Encrypt(plain, key, ivBytes);
            string cipherText = ByteArrayToString(encrypted);
            return cipherText;
        }

        /// <summary>
        /// Reverses EncryptString: hex to bytes, the same key and IV, decrypt, then UTF-8 decode.
        /// Malformed hex or a wrong password throws rather than returning text.
        /// </summary>
        public static string DecryptString(string cipherText, string password)
        {
            string salt = "s@1tValue";
            string iv = "1234567890123456";
            int keySize = 128;

            byte[] encrypted = StringToByteArray(cipherText);
            byte[] ivBytes = System.Text.Encoding.ASCII.GetBytes(iv);
            byte[] key = GenerateKey(password, salt, keySize);
            byte[] plain = Decrypt(encrypted, key, ivBytes);
            string decrypted = System.Text.Encoding.UTF8.GetString(plain);
            return decrypted;
        }

        public static string ByteArrayToString(byte[] ba)
        {
            string hex = BitConverter.ToString(ba);
            return hex.Replace("-", "");
        }

        /// <summary>
        /// Parses two hex digits per byte, so "0AFF" becomes {0x0A, 0xFF}. An odd length makes the
        /// last Substring throw, and a non-hex pair throws FormatException.
        /// </summary>
        public static byte[] StringToByteArray(String hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Reads the whole input into memory and writes only the ciphertext to outFile, with
        /// nothing else stored alongside it.
        /// </summary>
        public static void EncryptFile(String password, String inFile, String outFile)
        {
            string salt = "s@1tValue";
            string iv = "1234567890123456";
            int keySize = 128;

            byte[] plain = readBytesFromFile(inFile);
            byte[] ivBytes = System.Text.Encoding.ASCII.GetBytes(iv);
            byte[] key = GenerateKey(password, salt, keySize);
            byte[] encrypted = Encrypt(plain, key, ivBytes);
            writeBytesToFile(outFile, encrypted);
        }

        /// <summary>
        /// outFile is written only after Decrypt returns, so a padding failure leaves any existing
        /// outFile untouched.
        /// </summary>
        public static void DecryptFile(String password, String inFile, String outFile)
        {
            string salt = "s@1tValue";
            string iv = "1234567890123456";
            int keySize = 128;
            byte[] encrypted = readBytesFromFile(inFile);
            byte[] ivBytes = System.Text.Encoding.ASCII.GetBytes(iv);
            byte[] key = GenerateKey(password, salt, keySize);
            byte[] plain = Decrypt(encrypted, key, ivBytes);
            writeBytesToFile(outFile, plain);
        }


        /// <summary>
        /// FileMode.Create truncates an existing file, and the using block closes the stream after
        /// the single Write.
        /// </summary>
        public static void writeBytesToFile(String file, Byte[] bytes)
        {
            using (FileStream outFile = new FileStream(file, System.IO.FileMode.Create,
               System.IO.FileAccess.Write))
                outFile.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Allocates a buffer of the file's length and loops, because Read may return fewer bytes
        /// than asked. A zero return ends the loop early and leaves the rest of the buffer as
        /// zeros.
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

    }
}
