/*
 * Static text-in, text-out helpers over .NET cryptography: an MD5 hex digest, RSA encryption and
 * SHA-1 signature checks with a base64 public key, and DES to and from base64. The RSA and DES
 * methods share private builders that import the key or create the transform. Verify and decrypt
 * turn malformed base64 or a crypto failure into false or an empty string, while encrypt lets them
 * throw.
 */
using System;
using System.Security.Cryptography;
using System.Text;

public class Hash
{
	public const string DES_KEY = "ZenvaLia";

	public static string md5(string text)
	{
		// Two lowercase hex digits a byte, so the 16-byte MD5 digest gives 32 characters.
		StringBuilder hex = new StringBuilder();
		using(MD5 md5 = MD5.Create()) {
			foreach(byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
				hex.Append(b.ToString("x2"));
		}
		return hex.ToString();
	}

	// pubKey: base64 X.509 SubjectPublicKeyInfo, as PublicKeyGenerator.GetPublicKey() gives it.
	static RSA importPublicKey(string pubKey)
	{
		RSA rsa = RSA.Create();
		int bytesRead;
		rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(pubKey), out bytesRead);
		return rsa;
	}

	public static string rsaEncrypt(string text, string pubKey)
	{
		using(RSA rsa = importPublicKey(pubKey))
			return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), RSAEncryptionPadding.Pkcs1));
	}

	public static bool rsaVerifyHash(string text, string signature, string pubKey)
	{
		try {
			using(RSA rsa = importPublicKey(pubKey))
				return rsa.VerifyData(Encoding.UTF8.GetBytes(text), Convert.FromBase64String(signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
		}
		catch(FormatException) {
			return false;
		}
		catch(CryptographicException) {
			return false;
		}
	}

	static ICryptoTransform desTransform(string key, bool encrypt)
	{
		using(DES des = DES.Create()) {
			// The key's UTF-8 bytes serve as key and IV, so they must be 8 bytes long or DES
			// throws.
			des.Key = des.IV = Encoding.UTF8.GetBytes(key);
			return encrypt ? des.CreateEncryptor() : des.CreateDecryptor();
		}
	}

	public static string desEncrypt(string text, string key)
	{
		byte[] data = Encoding.UTF8.GetBytes(text);
		return Convert.ToBase64String(desTransform(key, true).TransformFinalBlock(data, 0, data.Length));
	}

	public static string desDecrypt(string text, string key)
	{
		try {
			byte[] data = Convert.FromBase64String(text);
			return Encoding.UTF8.GetString(desTransform(key, false).TransformFinalBlock(data, 0, data.Length));
		}
		catch(FormatException) {
			return string.Empty;
		}
		catch(CryptographicException) {
			return string.Empty;
		}
	}
}
