/*
 * Turns connection events into feedback for the user: while a server command runs it shows a wait
 * popup or freezes the GUI, and connection failures or failed game-status checks open popups. The
 * buttons on those popups relogin, reconnect or open a download link. init subscribes to the two
 * connection events and OnDestroy removes them. The class is the handler for most of the popups it
 * creates, so their button presses come back through onPopupButtonPressed.
 */
using UnityEngine;

public class GUIGameConnectionEventHandler : GUIStateHandler, PopupHandler 
{
	/// <summary>
	/// Set when Update has started the wait display, so the matching hide happens once, when the
	/// command finishes.
	/// </summary>
	private bool _flagFreezeGUI = false;

	public GUIGameConnectionEventHandler()
	{
	}

	public override void init()
	{
		setGameConnectionEventHandler(true);
	}

    private void setGameConnectionEventHandler(bool flag)
    {
        // Offline, or without a connection event instance, nothing is subscribed or removed.
        if (!GameConfig.OnlineMode)
        {
            return;
        }

        if (GameConnectionEvent.Instance == null)
        {
            return;
        }

        if (flag)
        {
            GameConnectionEvent.Instance.resultStateEvent += gameConnectionResultState;
            GameConnectionEvent.Instance.checkGameStatusEvent += checkGameStatus;
        }
        else
        {
            GameConnectionEvent.Instance.resultStateEvent -= gameConnectionResultState;
            GameConnectionEvent.Instance.checkGameStatusEvent -= checkGameStatus;
        }
    }

    private void OnDestroy()
    {
        setGameConnectionEventHandler(false);
    }

	private void Update()
	{
        // The wait display is handled only while no popup is open and no tutorial runs; at other
        // times the busy state is neither shown nor cleared.
        if (GUIPopupStateHandler.Instance != null &&
            GUITutorStateHandler.Instance != null &&
            !GUIPopupStateHandler.Instance.hasPopup() &&
            !GUITutorStateHandler.Instance.inTutorMode() )
		{
			bool busy = GameConnectionEvent.Instance.isExcutingCmd();

			if (busy)
			{
				// Skipped when the GUI is already frozen, so _flagFreezeGUI stays false and the
				// later hide leaves that freeze alone.
				if (!GUIMain.Instance._freezeGUI)
				{
                    if (GUIPopupWaitServerStateHandler.Instance != null)
                    {
                        GUIPopupWaitServerStateHandler.Instance.display();
                    }
                    else
                    {
                        // Without the wait popup handler, the waitServer group stays usable and
                        // the rest of the GUI is frozen.
                        GUIMain.Instance.setNonFreezableComponentGroup("waitServer");
                        GUIMain.Instance.setFreezeGUI(busy);
                    }
					
					_flagFreezeGUI = true;
				}
			}
			else
			{
				if (_flagFreezeGUI)
				{
                    if (GUIPopupWaitServerStateHandler.Instance != null)
                    {
                        GUIPopupWaitServerStateHandler.Instance.hide();
                    }
                    else
                    {
                        // Clears the non-freezable group set above.
                        GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
                    }
					
					_flagFreezeGUI = false;
				}
			}
		}	
	}

    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
    {
        // OK logs in again and loads the scene named here; any other button only closes the popup.
        if (popupId == "requireLogin" ||
            popupId == "checkGameStatus")
        {
            if (buttonType == PopupButtonType.OK)
            {
                GameConnectionEvent.Instance.relogin();

                Application.LoadLevel("Rfo_chi_begin");
            }

            return true;
        }
        else if (popupId == "networkError")
        {
            // OK retries the connection in place, and any other button goes back through relogin
            // and the scene load.
            if (buttonType == PopupButtonType.OK)
            {
                GameConnectionEvent.Instance.reconnect();
            }
            else
            {
                GameConnectionEvent.Instance.relogin();

                Application.LoadLevel("Rfo_chi_begin");
            }

            return true;
        }
        else if (popupId == "downloadNewVersion")
        {
            if (buttonType == PopupButtonType.OK)
            {
                // The link is picked by the current server ID, the same index checkGameStatus
                // tested before offering this popup.
                Application.OpenURL(GameConfig.DownloadLink[(int)GameConfig.GameServerID]);
                GameConnectionEvent.Instance.relogin();
                Application.LoadLevel("Rfo_chi_begin");
            }
        }

        return false;
    }

	private void gameConnectionResultState(GameConnection.ResultState state)
	{
        PopupInfo info = null;

		switch (state)
		{
		case GameConnection.ResultState.STATE_LOGIN_REQUIRE:
            // Passing this as handler routes the button press to onPopupButtonPressed.
            info = PopupInfo.Create(this, "requireLogin", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 5),
                                     PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
            GUIPopupStateHandler.Instance.addPopup(info);

			break;

		case GameConnection.ResultState.STATE_BUSY:
            // No handler is given, so the OK press reaches no code here.
            info = PopupInfo.Create(null, "stateBusy", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 19),
                                     PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
            GUIPopupStateHandler.Instance.addPopup(info);

			break;

		case GameConnection.ResultState.STATE_NETWORK_ERROR:
            info = PopupInfo.Create(this, "networkError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 6),
                                     PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
            GUIPopupStateHandler.Instance.addPopup(info);

			break;

		// Success needs no feedback, and states not listed are only logged.
		case GameConnection.ResultState.STATE_FINISHED:
			break;

		default:
			Debug.Log("uncatched state: " + state);
			break;
		}
	}

	private void checkGameStatus(bool result, string statusCode)
	{
		if (!result)
		{
            // A failed check first closes the login popup, then picks one popup by status code;
            // codes not listed fall to the last branch.
            GUIPopupStateHandler.Instance.removePopup("login");

			PopupInfo info = null;
			if (statusCode == "-99")
			{
                info = PopupInfo.Create(this, "checkGameStatus", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 60),
                                         PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
			}
			else if (statusCode == "-1")
			{
                info = PopupInfo.Create(this, "checkGameStatus", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 5),
                                         PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
			}
			else if (statusCode == "-2")
			{
                // The download popup is offered only when this server has a link for its OK to
                // open; otherwise it is a plain checkGameStatus popup whose OK logs in again.
                if (GameConfig.DownloadLink[(int)GameConfig.GameServerID] != null)
                {
                    info = PopupInfo.Create(this, "downloadNewVersion", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 4),
                                             PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
                }
                else
                {
                    info = PopupInfo.Create(this, "checkGameStatus", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 4),
                                     PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
                }
			}
            else if (statusCode == "-3")
            {
                info = PopupInfo.Create(this, "checkGameStatus", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 56),
                                         PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
            }
            else if (statusCode == "-4")
            {
                info = PopupInfo.Create(this, "checkGameStatus", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 57),
                                         PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
            }
            else
            {
                info = PopupInfo.Create(this, "checkGameStatus", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 3),
                             PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
            }

            if (GUIPopupStateHandler.Instance != null)
            {
                GUIPopupStateHandler.Instance.addPopup(info);
            }
		}
	}	
}
