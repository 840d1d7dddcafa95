/*
 * Command-line entry point that encrypts one file with a password; any argument count other than
 * three prints usage and writes nothing.
 */
using System;

namespace FileEncryptor
{
    class Program
    {
       static void Main(string[] args)
       {
           if (args.Length != 3)
           {
               Console.WriteLine("Usage: FileEncryptor password infile outfile");
               Console.WriteLine();
               Console.WriteLine("Encrypt a file");
               Console.WriteLine("Example: FileEncryptor password c:\\plaintext c:\\encrypted");
               Console.WriteLine();
               return;
           }
           String password = args[0];
           String inFile = args[1];
           String outFile = args[2];

           // Only encryption is reachable here, and it goes through Aes rather than AesEncryption.
           Aes.EncryptFile(password, inFile, outFile);
        }
    }
}
