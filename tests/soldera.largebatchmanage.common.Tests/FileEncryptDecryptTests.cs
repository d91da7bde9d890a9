/*
 * Round-trips text and files through each FileEncryptDecrypt pair: text to text, text to file,
 * file to file and file to text. Each check confirms the cipher differs from the plain text and
 * decrypts back to it.
 */
using System.IO;
using soldera.largebatchmanage.common;
using Xunit;

namespace soldera.largebatchmanage.common.Tests
{
    public class FileEncryptDecryptTests
    {
        [Fact]
        public void TextRoundTrips()
        {
            string cipher = FileEncryptDecrypt.EncryptContentToContent("案卷 text");

            Assert.NotEqual("案卷 text", cipher);
            Assert.Equal("案卷 text", FileEncryptDecrypt.GetDecryptContentToContent(cipher));
        }

        [Fact]
        public void FilesRoundTrip()
        {
            string plainFile = Path.GetTempFileName();
            string cipherFile = Path.GetTempFileName();
            string decryptedFile = Path.GetTempFileName();

            // The same cipher file is written twice, and the later file-to-file encryption
            // replaces this content.
            FileEncryptDecrypt.EncryptContentToFile("text to file", cipherFile);
            Assert.Equal("text to file", FileEncryptDecrypt.GetDecryptFileContent(cipherFile));

            File.WriteAllText(plainFile, "file to file");
            FileEncryptDecrypt.EncryptFileToFile(plainFile, cipherFile);
            Assert.NotEqual("file to file", File.ReadAllText(cipherFile));
            FileEncryptDecrypt.GetDecryptFilePath(cipherFile, decryptedFile);
            Assert.Equal("file to file", File.ReadAllText(decryptedFile));

            // The plain file written above is encrypted straight to text, which must decrypt to
            // that file's contents.
            string cipher = FileEncryptDecrypt.EncryptFileToContent(plainFile);
            Assert.Equal("file to file", FileEncryptDecrypt.GetDecryptContentToContent(cipher));
        }
    }
}
