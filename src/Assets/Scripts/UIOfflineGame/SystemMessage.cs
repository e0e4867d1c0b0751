using System.Collections.Generic;

// The server's system messages as the main screen lists them, one line each.
public class SystemMessage
{
	public List<string> _msg = new List<string>();

	public static SystemMessage CreateNew(GameSystemMessageData systemMessageData)
	{
		SystemMessage systemMessage = new SystemMessage();
		foreach(GameSystemMessageData.Data data in systemMessageData._dataList) {
			systemMessage._msg.Add(data._msg);
		}
		return systemMessage;
	}
}
