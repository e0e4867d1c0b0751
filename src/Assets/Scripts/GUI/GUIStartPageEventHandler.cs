/*
 * Drives the start page. Start reads the sound preferences, attaches the popup, setting, logo and
 * connection handlers, and enters either the sound page or the logo state. While
 * Inventory.mainInstance exists, Update runs a loading sequence that loads four scenes additively,
 * one per frame, and reports progress through the logo handler; the sequence is skipped when the
 * required inventory resources are already present. The static _displayLogo flag, set after two
 * seconds or at once when the sound page is shown, lets Update move from the logo or from no state
 * to the sound or start page once loading ends. Escape and the exit popup behave as on the main
 * page.
 */
using System;
using System.Diagnostics;
using UnityEngine;


public class GUIStartPageEventHandler : GUIStateHandler, PopupHandler
{
    GUIStateHandler _popupHandler;
    GUIStateHandler _popupSettingHandler;
    GUIZenvaliaLogoStateHandler _zenvaliaLogoStateHandler;

    /// <summary>
    /// Realtime recorded when Start ran. Update measures the two-second logo delay from it.
    /// </summary>
    float _time = 0.0F;
    /// <summary>
    /// 0 means loading has not started, positive values count the steps done, and -1 means finished
    /// or skipped. IsLoading is true for 0 and above.
    /// </summary>
    int loadingState;

    /// <summary>
    /// Static, so once set it stays set for later instances in the same run and the two-second
    /// delay is not repeated.
    /// </summary>
    static bool _displayLogo = false;

    static GUIStartPageEventHandler _instance;

    /// <summary>
    /// Scenes loaded additively, one per updateLoading call, in this order.
    /// </summary>
    static string[] inventoryAdditions = new string[]{
        "Rfo_chi_begin_addition1",
        "Rfo_chi_begin_addition2",
        "Rfo_chi_begin_addition3",
        "Rfo_chi_begin_additionFinal",
	};

    bool IsLoading
    {
        get { return loadingState >= 0; }
    }

	/// <summary>
	/// Keeps the first instance and destroys any later copy's game object.
	/// </summary>
	void Awake()
	{
		if (_instance != null) // This will happen when trying to use GUIDesigner.
		{
			UnityEngine.Object.Destroy(gameObject);
		}
		else
		{
			_instance = this;
		}
	}

    void OnDestroy()
    {
        if (_instance == this)
        {
            if (_curStateHandler != null)
            {
                _curStateHandler.leaveState();
            }

            _instance = null;
        }
    }


    public static GUIStartPageEventHandler Instance
    { get { return _instance; } }

    // Use this for initialization
    void Start()
    {
        // Missing preferences default to 1, so music and sound effects start enabled.
        GameConfig.EnableBackgroundMusic = PlayerPrefs.GetInt("BGMusic", 1) == 1;
        GameConfig.EnableSoundEffect = PlayerPrefs.GetInt("SoundEffect", 1) == 1;
        initGUIStateHandler();

        // Analytics starts only while _displayLogo is still false, so it is not started again by a
        // start page created after the flag was set.
        if (!_displayLogo)
        {
            if (GameConfig.ENABLE_UMENG)
            {
                Umeng.Analytics.StartWithAppKeyAndChannelId(GameConfig.UMENG_APP_KEY, GameConfig.UMENG_CHANNEL);
                Umeng.Analytics.SetLogEnabled(GameConfig.DebugMode);
            }
        }

        _popupHandler = GUIStateHandler.attachComponentTo<GUIPopupStateHandler>(gameObject);
        _popupSettingHandler = GUIStateHandler.attachComponentTo<GUIPopupSettingStateHandler>(gameObject);
        _zenvaliaLogoStateHandler = GUIStateHandler.attachComponentTo<GUIZenvaliaLogoStateHandler>(gameObject);
        GUIStateHandler.attachComponentTo<GUIGameConnectionEventHandler>(gameObject);

        if (GameConfig.DisplaySoundPage)
        {
            _displayLogo = true;
			GUIStateHandler gshSound = GUIStateHandler.attachComponentTo<GUISoundPageStateHandler>(gameObject);
			updateState(gshSound, null);
		}
		else
		{
            updateState(_zenvaliaLogoStateHandler, null);
		}

        // Starting point of the two-second logo delay checked in Update.
        _time = Time.realtimeSinceStartup;

    }

    /// <summary>
    /// Base class first, then the generic popup, then the setting popup. The first true result ends
    /// the chain.
    /// </summary>
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex,
        GUIMain.GUIComponent component)
    {
        if (base.onButtonPressed(componentGroup, listItemIndex, component))
        {
            return true;
        }

        if (null != _popupHandler)
        {
            if (_popupHandler.onButtonPressed(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupSettingHandler != null)
        {
            if (_popupSettingHandler.onButtonPressed(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        return false;
    }


    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex,
        GUIMain.GUIComponent component)
    {
        if (base.onDummyDrawComponent(componentGroup, listItemIndex, component))
        {
            return true;
        }

        if (null != _popupHandler)
        {
            if (_popupHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        if (_popupSettingHandler != null)
        {
            if (_popupSettingHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same exit handling as the main page: OK on "exitGame" quits and kills the process, and every
    /// input returns true.
    /// </summary>
    public bool onPopupButtonPressed(string popupId, PopupButtonType popupButton)
    {
        if (popupId == "exitGame")
        {
            if (popupButton == PopupButtonType.OK)
            {
                Application.Quit();

                if (GameConfig.ENABLE_UMENG)
                {
                    Umeng.Analytics.onKillProcess();
                }
                
                Process.GetCurrentProcess().Kill();
            }
        }

        return true;
    }

    // Update is called once per frame
    void Update()
    {
        // Loading advances before the Escape check, so it keeps moving even on frames where Escape
        // returns early.
        if (Inventory.mainInstance != null)
        {
            updateLoading();
        }

        if (Input.GetKeyDown(KeyCode.Escape) && GUIPopupStateHandler.Instance.canReplacePopup())
        {
            if (GameConfig.OnlineMode == false &&
                GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_CM &&
                UnityCMPlugin.exitGameUI())
            {
                ;
            }
            else
            {
                int msgIdx = 50; // 是否確定要結束遊戲
                if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM)
                {
                    msgIdx = 115;
                }

                PopupInfo popupInfo = PopupInfo.Create(this, "exitGame", TextResLang.get(GameConfig.TextResGroupEnum.Popup, msgIdx),
                                                     PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0F);

                GUIPopupStateHandler.Instance.addPopup(popupInfo);
            }

            return;
        }

        // Until the flag is set, no state change happens here; the flag turns on once more than
        // two seconds have passed since Start.
        if (!_displayLogo)
        {
            if (Time.realtimeSinceStartup - _time > 2.0F)
            {
                _displayLogo = true;
            }
        }
        else
        {
            if (IsLoading) // Awake in the logo stage.
            {
                return;
            }

            // Only moves on from no state or the logo state, so a state entered by other code is
            // not replaced.
            if (_curStateHandler == null || _curStateHandler == _zenvaliaLogoStateHandler)
            {
                if (GameConfig.DisplaySoundPage)
                {
                    GUIStateHandler gshSound = GUIStateHandler.attachComponentTo<GUISoundPageStateHandler>(gameObject);
                    updateState(gshSound, null);
                }
                else
                {
                    GUIStateHandler gshStart = GUIStateHandler.attachComponentTo<GUIStartPageStateHandler>(gameObject);
                    updateState(gshStart, null);
                }
            }
        }
    }

    /// <summary>
    /// Returns true when a loading step ran this frame. With four additions, max is 5. States 0 to
    /// 3 each load one scene and show progress 1/6 to 4/6. States 4 and 5 load nothing and show 5/6
    /// and 6/6. After the state-5 call the counter passes max and resets to -1.
    /// </summary>
    bool updateLoading()
    {
        if (loadingState == -1)
            return false;
        // Only the first call checks for ready resources. If all four resource sets exist, loading
        // is skipped entirely and the progress display never appears.
        if (loadingState == 0)
        {
            // 起始的LOGO必須要載入遊戲資料最少量的檔案，所以當Inventory類別建立時，檢查
            // 必備遊戲資訊是否都有則直接進入下一個關卡
            if (Inventory.mainInstance.charInfoRes != null &&
                Inventory.mainInstance.supporterInfoRes != null &&
                Inventory.mainInstance.invItemInfoRes != null &&
                Inventory.mainInstance.stageInfoRes != null)
            {
                loadingState = -1; // Don't show loading, as materials are ready.
                return false;
            }


            // Forces the logo state, because the progress display lives there, and switches that
            // display on before the first step.
            if (CurStateHandler != _zenvaliaLogoStateHandler)
            {
                updateState(_zenvaliaLogoStateHandler, null);
            }
            _zenvaliaLogoStateHandler.setLoadingProgressFlag(true);
        }

        var max = inventoryAdditions.Length + 1;
        _zenvaliaLogoStateHandler.setLoadingProgress(loadingState + 1, max + 1);


        if (loadingState < inventoryAdditions.Length)
        {
            Application.LoadLevelAdditive(inventoryAdditions[loadingState]);
        }

        // Once the step counter exceeds max, the progress display is hidden and loading ends with
        // -1.
        if (++loadingState > max)
        {
            _zenvaliaLogoStateHandler.setLoadingProgressFlag(false);
            loadingState = -1;
        }
        return true;
    }

    public void playMusic(bool flag)
    {
        if (audio != null)
        {
            if (flag == true)
            {
                audio.Play();
            }
            else
            {
                audio.Stop();
            }
        }
    }

    public void OnApplicationQuit()
    {
        if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM)
        {
            Application.OpenURL(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 73)); // 遊戲網站
        }
    }
}
