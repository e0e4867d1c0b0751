// The login server sends the bypass (server) names ready to show; the game holds no table to convert them, so they
// pass through as given.
public class GameLangTranslator
{
	public static string translate(string text)
	{
		return text;
	}
}
