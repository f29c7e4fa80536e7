/*
 * Encrypts and decrypts strings with TripleDES in ECB mode with PKCS7 padding. The key is the MD5
 * hash of the UTF-8 passphrase, and the output is Base64. Only the same phrase decrypts a value.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Lesenka
{
	public class MyCrypto
	{
		private readonly string _phrase = "DEFAULT_PASSPHRASE_PLACEHOLDER";

		/// <summary>
		/// An empty phrase keeps the field's initial value.
		/// </summary>
		public MyCrypto(string phrase)
		{
			if (phrase != "")
				_phrase = phrase;
		}

		public static string DecryptStringKey(string key, string message)
		{
			return new MyCrypto(key).DecryptString(message);
		}

		public  string EncryptString(string message)
		{
			byte[] Results;
			UTF8Encoding UTF8 = new UTF8Encoding();
			MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
			// MD5 yields 16 bytes, which TripleDES accepts as a two-part key.
			byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(_phrase));
			TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider
			{
				Key = TDESKey,
				Mode = CipherMode.ECB,
				Padding = PaddingMode.PKCS7
			};
			// ECB uses no IV, so the same message and phrase always give the same output.
			byte[] DataToEncrypt = UTF8.GetBytes(message);
			try
			{
				ICryptoTransform Encryptor = TDESAlgorithm.CreateEncryptor();
				Results = Encryptor.TransformFinalBlock(DataToEncrypt, 0, DataToEncrypt.Length);
			}
			finally
			{
				TDESAlgorithm.Clear();
				HashProvider.Clear();
			}
			return Convert.ToBase64String(Results);
		}

		public string DecryptString(string message)
		{
			byte[] Results;
			UTF8Encoding UTF8 = new UTF8Encoding();
			MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
			byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(_phrase));
			TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider
			{
				Key = TDESKey,
				Mode = CipherMode.ECB,
				Padding = PaddingMode.PKCS7
			};
			// Input that is not valid Base64 throws here, before any decryption.
			byte[] DataToDecrypt = Convert.FromBase64String(message);
			try
			{
				ICryptoTransform Decryptor = TDESAlgorithm.CreateDecryptor();
				Results = Decryptor.TransformFinalBlock(DataToDecrypt, 0, DataToDecrypt.Length);
			}
			finally
			{
				TDESAlgorithm.Clear();
				HashProvider.Clear();
			}
			return UTF8.GetString(Results);
		}
	}
}
