/*
 * Forwards file and string encryption and decryption to one shared cipher object. The cipher is
 * created from the factory's simplecipher type when the class is first used. A failure there
 * therefore surfaces as a TypeInitializationException on the first call. Every method, including
 * the Get-prefixed decryption ones, passes its arguments straight through.
 */
using FileSecretAssemblyStandard;
namespace soldera.largebatchmanage.common
{
    public static class FileEncryptDecrypt
    {
        /// <summary>
        /// A single instance serves all callers and threads, and nothing here adds locking around
        /// it.
        /// </summary>
        private static InterfaceFileSecret fileSecret = FileSecretFactory.GetFileSecretInstance(FileSecretFactory.FileSecretType.simplecipher);

        public static string EncryptContentToContent(string content)
        {
            return fileSecret.EncryptContentToContent(content);
        }

        public static string EncryptFileToContent(string filePath)
        {
            return fileSecret.EncryptFileToContent(filePath);
        }
        public static void EncryptContentToFile(string fileContent, string outFilePath)
        {
            fileSecret.EncryptContentToFile(fileContent, outFilePath);
        }

        public static void EncryptFileToFile(string inFileName,string outFileName)
        {
            fileSecret.EncryptFile(inFileName, outFileName);
        }

        public static string GetDecryptFileContent(string encrrptFilePath)
        {
            return fileSecret.DecryptFileToContent(encrrptFilePath);
        }

        public static string GetDecryptContentToContent(string encrrptContent)
        {
            return fileSecret.DecryptContentToContent(encrrptContent);
        }
        public static void GetDecryptFilePath(string encrrptFilePath,string decryptFilePath)
        {
             fileSecret.DecryptFile(encrrptFilePath, decryptFilePath);
        }
    }
}
