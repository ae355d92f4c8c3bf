/*
 * Encrypts a serialized stream into a file and decrypts a file back to bytes, using Rijndael in
 * CBC mode with PKCS7 padding. Both directions derive the same 32-byte key from the key string and
 * take the IV from CipherIv, so a file reads back only with the key it was written with. Read and
 * decryption failures return an empty array instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;

namespace Encryption
{
    internal class FileEncryption
    {
        public FileEncryption()
		{
		}

		public static byte[] LoadDecryptedFile(string key, string path)
		{
			try
			{
				byte[] encryptedData = File.ReadAllBytes(path);
				return FileEncryption.Decrypt(encryptedData, key);
			}
			catch (FileNotFoundException)
			{
			}
			catch (Exception)
			{
			}
			return new byte[0];
		}

		public static bool SaveEncryptedFile(string key, string path, MemoryStream data)
		{
			return FileEncryption.EncryptToFile(key, path, data);
		}

		private static byte[] Decrypt(byte[] encryptedData, string key)
		{
			MemoryStream memoryStream = new MemoryStream();
			try
			{
				byte[] keyBytes = Encoding.Unicode.GetBytes(key);
				// UTF-16 gives two bytes per character, then the array is cut or zero-padded to
				// 32: "abc" becomes 6 bytes plus 26 zeros, and characters past the sixteenth are
				// dropped.
				Array.Resize(ref keyBytes, 32);
				RijndaelManaged rijndaelManaged = new RijndaelManaged();
				rijndaelManaged.Mode = CipherMode.CBC;
				rijndaelManaged.KeySize = 256;
				rijndaelManaged.Padding = PaddingMode.PKCS7;
				ICryptoTransform transform = rijndaelManaged.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(FileEncryption.CipherIv));
				CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				cryptoStream.Write(encryptedData, 0, encryptedData.Length);
				// Closing flushes the final padded block; a wrong key typically fails the padding
				// check here and ends in an empty array.
				cryptoStream.Close();
			}
            catch (Exception exception)
            {
                Trace.WriteLine(exception.ToString());
                return new byte[0];
            }
			// ToArray still works after the CryptoStream has closed the memory stream.
			return memoryStream.ToArray();
		}

		private static bool EncryptToFile(string key, string path, MemoryStream data)
		{
			bool result = false;
			// The file is created or truncated before encryption starts. The finally block closes
			// it even if encryption throws, and the exception then reaches the caller.
			FileStream fileStream = new FileStream(path, FileMode.Create);
			byte[] plainBytes = data.ToArray();
			try
			{
				byte[] keyBytes = Encoding.Unicode.GetBytes(key);
				Array.Resize(ref keyBytes, 32);
				RijndaelManaged rijndaelManaged = new RijndaelManaged();
				rijndaelManaged.Mode = CipherMode.CBC;
				rijndaelManaged.KeySize = 256;
				rijndaelManaged.Padding = PaddingMode.PKCS7;
				ICryptoTransform transform = rijndaelManaged.CreateEncryptor(keyBytes, Encoding.ASCII.GetBytes(FileEncryption.CipherIv));
				CryptoStream cryptoStream = new CryptoStream(fileStream, transform, CryptoStreamMode.Write);
				cryptoStream.Write(plainBytes, 0, plainBytes.Length);
				cryptoStream.Close();
				result = true;
			}
			finally
			{
				fileStream.Close();
			}
			return result;
		}

		public static readonly string CipherIv = "cCsEcUrEdFiLe7%2";
    }
}
