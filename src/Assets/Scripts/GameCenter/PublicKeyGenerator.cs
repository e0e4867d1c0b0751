/*
 * Builds the key string that GameCenter passes to Hash.rsaEncrypt. It is computed once from eight
 * stored fragments and then cached in a static field.
 */
using UnityEngine;

public class PublicKeyGenerator : MonoBehaviour
{
	private static string PUBLIC_KEY;
	
	private static int ORIGINAL_PUBLIC_KEY_LENGTH = 216;
	private static string CombineEncryptedKey()
	{
		KeyGroup1 org = new KeyGroup1();
		KeyGroup2 org2 = new KeyGroup2();
		
		return org._key1 + org._key2 + org._key3 + org._key4 + org2._key1 + org2._key2 + org2._key3 + org2._key4;
	}
	
	public class KeyGroup1
	{
		public string _key1 = "_OK}E_?nEAjKMAK<8MBKHMNO]HNI]";
		public string _key2 = "MMY`<Ye^bX:]eNG]kaO}NB#y8`[de";
		public string _key3 =  "Jeh^fziMG;Aan#T?:f\\U4JmBhbef";
		public string _key4 = "#nIJDVZUF=|aH\u007FkA@oO4oHeAcvMJc\\\u007Ff";
	}
	
	public class KeyGroup2
	{
		public string _key1 = "|DyHUK}]>g]}UdY{}m\'m;uXK]HkA[4a\\^";
		public string _key2 = "Xfd4FH^{k#g#mMmG\u007Fvg\\}H4G`FII`yn{";
		public string _key3 = "[Xv\'nki`g?y;|XO\\H\u007Fy";
		public string _key4 = "@fhO~:00000000{?HE]MNM";
	}
	
	public static string GetPublicKey()
	{
		if (PUBLIC_KEY == null)
		{
			string raw = CombineEncryptedKey();
			char[] cb = new char[ORIGINAL_PUBLIC_KEY_LENGTH];
			for (int i = 0; i < ORIGINAL_PUBLIC_KEY_LENGTH; i++)
			{
				// Each output character is fragment character i ^ 9 XORed with 12. i ^ 9 swaps
				// positions inside aligned blocks of 16, so index 0 reads 9 and 9 reads 0. Indices
				// reach 223, so the fragments must total at least 224 characters.
				cb[i] = (char)(raw[i ^ 9] ^ 12);
			}
			PUBLIC_KEY = new string(cb);
		}
		return PUBLIC_KEY;
	}
}
