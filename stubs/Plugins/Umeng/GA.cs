// Stand-in for the Umeng game analytics SDK (Umeng.GA): nothing is sent, every call is only logged.
using UnityEngine;

namespace Umeng
{
	public static class GA
	{
		/// <summary>
		/// Only Source9 is declared here, unlike Umeng's GA, whose PaySource lists many more
		/// payment sources.
		/// </summary>
		public enum PaySource { Source9 = 9 }

		public static void Pay(double cash, PaySource source, double coin)
		{
			Debug.Log("Umeng.GA.Pay " + cash + " " + source + " " + coin);
		}

		public static void Pay(double cash, PaySource source, string item, int amount, double price)
		{
			Debug.Log("Umeng.GA.Pay " + cash + " " + source + " " + item + " " + amount + " " + price);
		}

		public static void Use(string item, int amount, double price)
		{
			Debug.Log("Umeng.GA.Use " + item + " " + amount + " " + price);
		}

		public static void Buy(string item, int amount, double price)
		{
			Debug.Log("Umeng.GA.Buy " + item + " " + amount + " " + price);
		}

		public static void StartLevel(string level)
		{
			Debug.Log("Umeng.GA.StartLevel " + level);
		}

		public static void FinishLevel(string level)
		{
			Debug.Log("Umeng.GA.FinishLevel " + level);
		}

		public static void FailLevel(string level)
		{
			Debug.Log("Umeng.GA.FailLevel " + level);
		}
	}
}
