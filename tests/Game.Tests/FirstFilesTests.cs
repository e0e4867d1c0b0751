/*
 * Checks small pieces of the game on their own: the string cipher round trip, the ground-plane
 * vector helpers, hit data lookup on a component, and the language manager switching text and
 * scene language over frames run by the player. Tests run one after another because the player,
 * its scenes and its managers are process-wide state that every test shares.
 */
using System;
using System.Linq;
using EncryptStringSample;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FirstFilesTests
{
	[Fact]
	public void StringCipherRoundTripsLongTexts()
	{
		// 700 entries, each two non-ASCII characters, the number and a semicolon: 10 of 4
		// characters, 90 of 5 and 600 of 6 give 4090, so the text is past 3000.
		string text = string.Concat(Enumerable.Range(0, 700).Select(i => "三国" + i + ";"));
		Assert.True(text.Length > 3000);
		string cipher = StringCipher.Encrypt(text, "OFFLINE");
		Assert.NotEqual(text, cipher);
		Assert.Equal(text, StringCipher.Decrypt(cipher, "OFFLINE"));
	}

	[Fact]
	public void Vector3BWorksOnTheGroundPlane()
	{
		// Only x and z count: dx 3 and dz 4 give a distance of 5 and a squared distance of 25,
		// whatever the y values.
		Vector3 a = new Vector3(1, 5, 1), b = new Vector3(4, -2, 5);
		Assert.Equal(5f, Vector3B.HDistance(a, b), 4);
		Assert.Equal(25f, Vector3B.HSqrDistance(a, b), 4);
		Assert.Equal(90f, Vector3B.EulerY(new Vector3(2, 0, 0)), 3);
		Assert.Equal(30f, Vector3B.EulerY(Vector3.zero, 30f), 3);
		// x and z are divided by their ground length 5, giving 0.6 and 0.8, while y stays 7;
		// HNormalize below instead drops y, so (0, 9, 2) becomes (0, 0, 1).
		Vector3 n = Vector3B.HNormalizedKeepY(new Vector3(3, 7, 4));
		Assert.True(n == new Vector3(0.6f, 7f, 0.8f));
		Vector3 d = new Vector3(0, 9, 2);
		Vector3B.HNormalize(ref d);
		Assert.True(d == new Vector3(0, 0, 1));
		// The order of the factors sets the sign: (1, 0, 0) against (0, 0, 4) gives -4, not 4.
		Assert.Equal(-4f, Vector3B.HCrossProduct(new Vector3(1, 0, 0), new Vector3(0, 0, 4)), 4);
		Vector3 r = Vector3B.EulerYQuaternion(90f) * Vector3.forward;
		Assert.True(r == Vector3B.EulerYVector(90f));
	}

	[Fact]
	public void AttackHitInfoPicksHitDataByPainGrade()
	{
		GameObject go = new GameObject("hit");
		AttackHitInfo info = go.AddComponent<AttackHitInfo>();
		info.painGrade = 3;
		info.hitDataArray = new[] { new AttackHitData { painGrade = 3, beingHitAnimName = "fall" }, new AttackHitData { painGrade = 1, beingHitAnimName = "hitted" } };
		// The argument is not compared with the pain grade field here: 0 and 1 return the array's
		// entries in order, and 3 returns null.
		Assert.Equal("fall", info.getHitData(0).beingHitAnimName);
		Assert.Equal("hitted", info.getHitData(1).beingHitAnimName);
		Assert.Null(info.getHitData(3));
		UnityEngine.Object.DestroyImmediate(go);
	}

	[Fact]
	public void LanguageMgrLoadsTheLanguageSceneAndSwitchesLanguage()
	{
		Player.Start();
		Player.Run("frames 3");
		LanguageMgr mgr = LanguageMgr.instance();
		Assert.NotNull(GameObject.Find("all.scene"));
		Assert.Equal("all.", mgr.getLanguagePrefix());

		Language.LangType? raised = null;
		LanguageMgr.LanguageChangeDelegate handler = t => raised = t;
		LanguageMgr.langChangeEvent += handler;
		try
		{
			// Setting the field is enough: within one frame the new type is applied and
			// langChangeEvent is raised with it.
			mgr._langType = Language.LangType.CHS;
			Player.Run("frames 1");
			Assert.Equal(Language.LangType.CHS, raised);
			Assert.Equal(Language.LangType.CHS, mgr.getCurLangType());

			// The scene resource language is kept apart from the text language; two frames load
			// the matching scene object and change the prefix.
			mgr._sceneResOfLangType = Language.LangType.CHT;
			Player.Run("frames 2");
			Assert.NotNull(GameObject.Find("cht.scene"));
			Assert.Equal("cht.", mgr.getLanguagePrefix());
		}
		finally { LanguageMgr.langChangeEvent -= handler; }
	}
}
