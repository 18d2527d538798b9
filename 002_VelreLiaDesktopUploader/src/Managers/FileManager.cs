/*
 * Supplies the per-part file steps for the upload manager: reading a part's bytes at its offset,
 * encrypting them in AES counter mode, and saving a job's progress as JSON.
 */
using VelreLia.Crypto;
using VelreLia.Desktop.Uploader.Model;
using Newtonsoft.Json;
using System;
using System.IO;

namespace VelreLia.Desktop.Uploader.Managers
{
    public static class FileManager
    {
        public static void ReadFileBlock(ref byte[] buffer, string filePath, long offset)
        {
            // FileShare.ReadWrite lets the source be read while another process holds it open for
            // writing.
            using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(offset, SeekOrigin.Begin);
                stream.Read(buffer, 0, buffer.Length);
                stream.Close();
            }
        }

        public static void EncryptBlock(ref byte[] inBuffer, ref byte[] outBuffer, byte[] key, byte[] partCtrInitValue, byte[] fileCtrInitValue, int origSize, bool writeCounter)
        {
            CryptoUtil.Encrypt(new AesCounterMode(key, partCtrInitValue), inBuffer, 0, origSize, outBuffer, 0);
            // The last part of an encrypted file carries the file's 16-byte counter start value in
            // its final 16 bytes, after the origSize encrypted bytes.
            if (writeCounter)
                Array.Copy(fileCtrInitValue, 0, outBuffer, outBuffer.Length - 16, 16);
        }

        private static object WriteLock = new object();
        public static void WriteProgressFile(UploadFilePart uploadFilePart, string path)
        {
            lock (WriteLock)
                try
                {
                    File.WriteAllText(Path.Combine(path, $"{uploadFilePart.UploadFile.Id}.json"), JsonConvert.SerializeObject(uploadFilePart.UploadFile));
                }
                catch (Exception)
                {
                }
        }
    }
}
