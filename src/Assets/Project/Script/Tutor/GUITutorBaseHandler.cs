using UnityEngine;

// Base of the tutorials: a state and a sub-step (each tutorial casts its own TutorState enum), advanced by requests
// that updatePending applies at the end of the draw pass; "read the tip" steps enable a tap-anywhere button after a delay.
public class GUITutorBaseHandler : GUIStateHandler
{
	const float WAIT_TIME = 1f;

	protected int _tutorState;
	protected int _tutorSubStep;
	protected bool _enableDummyButtonNextState;
	protected bool _enableDummyButtonNextSubStep;
	// the whole 960x640 screen; the tutorTips group sits at the origin
	protected Rect _screenRect = new Rect(0, 0, 960, 640);

	bool _pendingNextState;
	bool _pendingNextSubStep;
	float _waitStartTime = -1;

	void resetStep()
	{
		_enableDummyButtonNextState = false;
		_enableDummyButtonNextSubStep = false;
		_pendingNextState = false;
		_pendingNextSubStep = false;
		_waitStartTime = -1;
	}

	protected void setTutorState(int tutorState)
	{
		_tutorState = tutorState;
		_tutorSubStep = 0;
		resetStep();
	}

	protected void nextTutorState()
	{
		_pendingNextState = true;
	}

	protected void nextTutorSubStep()
	{
		_pendingNextSubStep = true;
	}

	protected void updatePending()
	{
		if (_pendingNextState)
		{
			setTutorState(_tutorState + 1);
		}
		else if (_pendingNextSubStep)
		{
			_tutorSubStep++;
			resetStep();
		}
	}

	bool waitTimePassed()
	{
		if (_waitStartTime < 0)
		{
			_waitStartTime = Time.realtimeSinceStartup;
		}
		return Time.realtimeSinceStartup - _waitStartTime >= WAIT_TIME;
	}

	protected void waitTimeNextSubStep()
	{
		if (waitTimePassed())
		{
			_enableDummyButtonNextSubStep = true;
		}
	}

	protected void waitTimeNextState()
	{
		if (waitTimePassed())
		{
			_enableDummyButtonNextState = true;
		}
	}

	protected void drawDummyButton(Rect rect, string text)
	{
		if (GUIMain.Instance.drawDummyButton(rect))
		{
			if (_enableDummyButtonNextState)
			{
				nextTutorState();
			}
			else
			{
				nextTutorSubStep();
			}
		}
	}

	protected void drawTips(Rect rect, string text, Texture2D bg)
	{
		GUI.DrawTexture(rect, bg);
		GUI.Label(rect, text, GUIMain._popupTipLabel);
	}

	protected void drawBlinkTexture(Rect rect, Texture2D texture)
	{
		if ((Time.time % 0.8f) <= 0.4f)
		{
			GUI.DrawTexture(rect, texture);
		}
	}
}
