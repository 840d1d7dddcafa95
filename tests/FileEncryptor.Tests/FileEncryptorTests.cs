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
        public void CommandLineEncryptsAFile()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string inFile = Path.Combine(dir, "in.txt"), outFile = Path.Combine(dir, "out.bin");
            File.WriteAllText(inFile, Plain);

            RunProgram("secret", inFile, outFile);

            Assert.Equal(Expected, Convert.ToHexString(File.ReadAllBytes(outFile)));
        }

        [Fact]
        public void WrongNumberOfArgumentsPrintsUsageAndWritesNothing()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string outFile = Path.Combine(dir, "out.bin");

            string output = RunProgram("secret", outFile);

            Assert.Contains("Usage: FileEncryptor password infile outfile", output);
            Assert.False(File.Exists(outFile));
        }
    }
}
