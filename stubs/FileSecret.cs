// Stand-in for FileSecretAssemblyStandard, the file and text cipher package, which no registry
// serves. Its simplecipher is AES with a key held here: encrypted text is the Base64 of the IV and
// the cipher bytes, and an encrypted file holds that same text.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace FileSecretAssemblyStandard
{
    public interface InterfaceFileSecret
    {
        string EncryptContentToContent(string content);

        string EncryptFileToContent(string filePath);

        void EncryptContentToFile(string content, string outFilePath);

        void EncryptFile(string inFileName, string outFileName);

        string DecryptFileToContent(string filePath);

        string DecryptContentToContent(string content);

        void DecryptFile(string inFileName, string outFileName);
    }

    public static class FileSecretFactory
    {
        public enum FileSecretType
        {
            simplecipher,
        }

        public static InterfaceFileSecret GetFileSecretInstance(FileSecretType fileSecretType)
        {
            return new SimpleCipher();
        }

        private class SimpleCipher : InterfaceFileSecret
        {
            private static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes("simplecipher stand-in"));

            public string EncryptContentToContent(string content)
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(content), aes.IV);
                    return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
                }
            }

            public string DecryptContentToContent(string content)
            {
                byte[] ivAndCipher = Convert.FromBase64String(content);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    byte[] iv = ivAndCipher.Take(aes.BlockSize / 8).ToArray();
                    byte[] plain = aes.DecryptCbc(ivAndCipher.Skip(iv.Length).ToArray(), iv);
                    return Encoding.UTF8.GetString(plain);
                }
            }

            public string EncryptFileToContent(string filePath)
            {
                return EncryptContentToContent(File.ReadAllText(filePath));
            }

            public void EncryptContentToFile(string content, string outFilePath)
            {
                File.WriteAllText(outFilePath, EncryptContentToContent(content));
            }

            public void EncryptFile(string inFileName, string outFileName)
            {
                EncryptContentToFile(File.ReadAllText(inFileName), outFileName);
            }

            public string DecryptFileToContent(string filePath)
            {
                return DecryptContentToContent(File.ReadAllText(filePath));
            }

            public void DecryptFile(string inFileName, string outFileName)
            {
                File.WriteAllText(outFileName, DecryptFileToContent(inFileName));
            }
        }
    }
}
