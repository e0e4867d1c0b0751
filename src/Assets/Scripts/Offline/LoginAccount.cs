/*
 * Keeps one account's id, name, password, token and token expiry in a static AccountData shared
 * through static properties. saveAccount writes five of these fields to PlayerPrefs, passing the
 * password through Hash.desEncrypt, and restoreAccount reads them back and reverses that step.
 * tokenLifeTime is held in memory only. isTokenValid compares the stored expiry with
 * getUnixTimeStamp.
 */
using System;
using UnityEngine;

public class LoginAccount {
	public class AccountData {
		public string	userId;
		public string	username;
		public string	password;
		public string	token;
		public long	tokenExpireTime;	// Unix 時間
		public int		tokenLifeTime;
	}

	private static AccountData accountData = new AccountData();
	private const string userId = "userId";
	private const string username = "username";
	private const string password = "password";
	private const string token = "token";
	private const string tokenExpireTime = "tokenExpireTime";
	
	public static string UserID
	{
		get { 
			return accountData.userId; 
		}
		set
		{
			accountData.userId = value;
		}
	}
	
	public static string UserName
	{
		get { 
			return accountData.username; 
		}
		set
		{
			accountData.username = value;
		}
	}
	
	public static string Password
	{
		get { 
			return accountData.password; 
		}
		set
		{
			accountData.password = value;
		}
	}

	public static string Token
	{
		get { 
			return accountData.token; 
		}
		set
		{
			accountData.token = value;
		}
	}

	public static long TokenExpireTime
	{
		get 
		{ 
			return accountData.tokenExpireTime; 
		}
		set
		{
			accountData.tokenExpireTime = value;
		}
	}

	public static int TokenLifeTime
	{
		get 
		{ 
			return accountData.tokenLifeTime; 
		}
		set
		{
			accountData.tokenLifeTime = value;
		}
	}

	/// <summary>
	/// Returns false when no token was restored, when the expiry is 0 (the restore default), or
	/// once the current second reaches the expiry. With an expiry of 1000, second 999 is valid and
	/// second 1000 is not.
	/// </summary>
	public static bool isTokenValid()
	{

		if (accountData.token == null)
			return false;

		if (accountData.tokenExpireTime == 0)
			return false;
			
		if (getUnixTimeStamp() >= accountData.tokenExpireTime)
			return false;

		return true;
	}
	

	public static void saveAccount()
	{
		PlayerPrefs.SetString(userId, accountData.userId );
		PlayerPrefs.SetString(username, accountData.username );
		PlayerPrefs.SetString(password, Hash.desEncrypt (accountData.password, Hash.DES_KEY) );
		PlayerPrefs.SetString(token, accountData.token );
		PlayerPrefs.SetString(tokenExpireTime, accountData.tokenExpireTime.ToString() );
		PlayerPrefs.Save ();
	}

	public static void restoreAccount()
	{
		accountData.userId = PlayerPrefs.GetString(userId, string.Empty);
		accountData.username = PlayerPrefs.GetString(username, string.Empty);
		accountData.password = PlayerPrefs.GetString(password, string.Empty);
		// Decryption is skipped for an empty stored value, so password stays empty and desDecrypt
		// never receives an empty string.
		if (accountData.password.Length > 0)
		{
			accountData.password = Hash.desDecrypt (accountData.password, Hash.DES_KEY);
		}
		accountData.token = PlayerPrefs.GetString(token, null);
		// A missing key yields "0", so isTokenValid reports false. A stored value that is not a
		// whole number makes long.Parse throw.
		accountData.tokenExpireTime = long.Parse( PlayerPrefs.GetString(tokenExpireTime, "0") );
	}
	
	public static long getUnixTimeStamp()
	{
		// Returns seconds since the Unix epoch; the cast drops the fraction, so 1.9 seconds past
		// it gives 1.
		return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
	}
}
