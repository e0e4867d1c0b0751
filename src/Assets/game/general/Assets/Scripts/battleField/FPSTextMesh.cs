/*
 * Shows the frame rate on a text mesh, measured in real time across the renders of the camera this
 * is attached to.
 */
using UnityEngine;

public class FPSTextMesh : MonoBehaviour 
{
	private int frameCounted = 0;
	private float lastSecRealTimer = 0;
	private float lastFrameRealTime;
	
	public TextMesh targetTextMesh;
	
	void Awake()
	{
		lastSecRealTimer = Time.realtimeSinceStartup;
		frameCounted = 0;
	}
	
	void OnPostRender()
	{
		frameCounted++;
		lastFrameRealTime = Time.realtimeSinceStartup;
		// Updates about once a second, and only after at least 5 frames; for example, 45 frames
		// over 1.5 s shows "30.0 fps".
		if(lastFrameRealTime-lastSecRealTimer >= 1.0f && frameCounted >= 5)
		{
			float realFPS = frameCounted/(lastFrameRealTime-lastSecRealTimer);
			frameCounted = 0;
			lastSecRealTimer = lastFrameRealTime;
			targetTextMesh.text = string.Format("{0:F1} fps", realFPS);
		}
	}
}
