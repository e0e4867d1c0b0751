/*
 * State handler that only reports the name "Default" and keeps everything else inherited.
 */
using UnityEngine;

public class GUIDefaultStateHandler : GUIStateHandler 
{
    public GUIDefaultStateHandler()
	{
	}

	public override string getName()
	{
        return "Default";
	}
}
