/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, producing and accepting Base64 text.
 * Both methods derive the same 32-byte key from the passphrase through PasswordDeriveBytes with no
 * salt, and both use the same fixed IV. Text made by Encrypt with a given passphrase therefore
 * comes back through Decrypt called with that same passphrase.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EncryptStringSample
{
    public static class StringCipher
    {
        // This constant is used to determine the keysize of the encryption algorithm in bits.
        // We divide this by 8 within the code below to get the equivalent number of bytes.
        private const int keysize = 256;
        /// <summary>
        /// Encrypt and Decrypt must both turn this into the same bytes. In CBC mode a different IV
        /// garbles only the first decrypted block, so a mismatch can go unnoticed past the first 16
        /// bytes.
        /// </summary>
        private const string initVector = "cs05ftga034m20e1";
 
        public static string Encrypt(string plainText, string passPhrase)
        {
            byte[] initVectorBytes = Encoding.UTF8.GetBytes(initVector);
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
			PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, null);
            // keysize/8 gives 32 bytes, a 256-bit key. A fresh PasswordDeriveBytes is built on
            // each call, so the key depends on the passphrase alone.
            byte[] keyBytes = password.GetBytes(keysize/8);
			//符合 https://security.stackexchange.com/questions/36843/camellia-vs-aes
			//符合 https://security.stackexchange.com/questions/90013/is-using-cbc-mode-whilst-encrypting-symmetric-key-secure
			//http://www.commondatastorage.googleapis.com/io-2013/presentations/142.pdf
            RijndaelManaged symmetricKey = new RijndaelManaged();
			symmetricKey.Mode = CipherMode.CBC;
            
			var encryptor1 = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);
			MemoryStream _memoryStream1 = new MemoryStream();
			CryptoStream _cryptoStream1 = new CryptoStream(_memoryStream1, encryptor1, CryptoStreamMode.Write);
			_cryptoStream1.Write(plainTextBytes, 0, plainTextBytes.Length);
			// FlushFinalBlock pads and writes the last block; without it ToArray would miss that
			// block. With the default PKCS7 padding, 20 plaintext bytes become 32 ciphertext
			// bytes, which Base64 encodes as 44 characters.
			_cryptoStream1.FlushFinalBlock();
            byte[] cipherTextBytes = _memoryStream1.ToArray();
			_memoryStream1.Close();
			_cryptoStream1.Close();
            return Convert.ToBase64String(cipherTextBytes);
        }
 
		public static string Decrypt(string cipherText, string passPhrase)
        {
			byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
			PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, null);
            byte[] keyBytes = password.GetBytes(keysize/8);
			RijndaelManaged symmetricKey = new RijndaelManaged();
			//符合 https://security.stackexchange.com/questions/36843/camellia-vs-aes
			//符合 https://security.stackexchange.com/questions/90013/is-using-cbc-mode-whilst-encrypting-symmetric-key-secure
			//http://www.commondatastorage.googleapis.com/io-2013/presentations/142.pdf
			symmetricKey.Mode = CipherMode.CBC;

            var decryptor1 = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);
			MemoryStream _memoryStream1 = new MemoryStream(cipherTextBytes);
			CryptoStream _cryptoStream1 = new CryptoStream(_memoryStream1, decryptor1, CryptoStreamMode.Read);
			byte[] plainTextBytes = new byte[cipherTextBytes.Length];
			// Padding makes ciphertext at least as long as plaintext, so a buffer of ciphertext
			// length always fits the result. With throwOnEndOfStream false, ReadAtLeast stops at
			// end of stream and returns the real count, for example 20 of 32. Decoding only that
			// many bytes leaves out the unused tail of the buffer.
			int decryptedByteCount = _cryptoStream1.ReadAtLeast(plainTextBytes, plainTextBytes.Length, false);
			_memoryStream1.Close();
			_cryptoStream1.Close();
			return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
        }
    }
}
