/*
 * Tests a file and text encryptor in two ways: by running its command-line entry point with the
 * console output captured, and by calling its static encrypt and decrypt methods directly. The
 * file test checks the ciphertext bytes against a fixed hex value. It then checks that decryptFile
 * restores the plaintext and that encryptFile writes the same bytes as the command line. The other
 * tests check that a wrong argument count prints usage without writing anything, and that hex text
 * encryption round-trips, matches the byte-level methods and throws under a wrong password.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace FileEncryptor.Tests
{
    public class FileEncryptorTests
    {
        // PBKDF2-HMAC-SHA1("secret", "s@1tValue", 1000 iterations, 16 bytes), then AES-128-OFB with
        // IV "1234567890123456" and PKCS7 padding, computed apart from this code.
        const string Plain = "hello world\nsecond line\n";
        const string Expected = "E9DAF1A1AE403E94BC5CE7277BBC869C90D4E2AEA3195DE7EEAE9C091C5476CD";

        /// <summary>
        /// Redirects Console.Out to a StringWriter only while the entry point runs, restoring it in
        /// finally so a throwing run still leaves the console as it was; args goes in as the single
        /// parameter.
        /// </summary>
        static string RunProgram(params string[] args)
        {
            var output = new StringWriter();
            var saved = Console.Out;
            Console.SetOut(output);
            try
            {
                typeof(AesEncryption).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(saved);
            }
            return output.ToString();
        }

        [Fact]
        public void CommandLineEncryptsAFileThatDecryptFileTurnsBack()
        {
            // Each test gets a fresh temporary directory, so file names never collide between
            // tests.
            string dir = Directory.CreateTempSubdirectory().FullName;
            string inFile = Path.Combine(dir, "in.txt"), outFile = Path.Combine(dir, "out.bin"), back = Path.Combine(dir, "back.txt");
            File.WriteAllText(inFile, Plain);

            RunProgram("secret", inFile, outFile);

            Assert.Equal(Expected, Convert.ToHexString(File.ReadAllBytes(outFile)));
            AesEncryption.decryptFile("secret", outFile, back);
            Assert.Equal(Plain, File.ReadAllText(back));
            // Overwriting back with encryptFile output shows the direct call produces the same
            // bytes as the command line.
            AesEncryption.encryptFile("secret", inFile, back);
            Assert.Equal(Expected, Convert.ToHexString(File.ReadAllBytes(back)));
        }

        [Fact]
        public void WrongNumberOfArgumentsPrintsUsageAndWritesNothing()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string outFile = Path.Combine(dir, "out.bin");

            // Two arguments instead of three, so the program should print usage and create no
            // output file.
            string output = RunProgram("secret", outFile);

            Assert.Contains("Usage: FileEncryptor password infile outfile", output);
            Assert.False(File.Exists(outFile));
        }

        [Fact]
        public void TextEncryptedToHexDecryptsBackOnlyWithTheRightPassword()
        {
            const string text = "naïve café";

            string hex = AesEncryption.Encrypt(text, "pw");

            Assert.Equal(text, AesEncryption.Decrypt(hex, "pw"));
            // Rebuilding the key from generateKey with the same salt and 128 bits, plus this IV,
            // shows the string overload uses exactly these parameters, since both hex results must
            // match.
            byte[] key = AesEncryption.generateKey("pw", "s@1tValue", 128), iv = Encoding.ASCII.GetBytes("1234567890123456");
            byte[] encrypted = AesEncryption.Encrypt(Encoding.UTF8.GetBytes(text), key, iv);
            Assert.Equal(hex, AesEncryption.ByteArrayToString(encrypted));
            Assert.Equal(text, Encoding.UTF8.GetString(AesEncryption.Decrypt(encrypted, key, iv)));
            Assert.Throws<Org.BouncyCastle.Crypto.InvalidCipherTextException>(() => AesEncryption.Decrypt(hex, "wrong"));
        }
    }
}
