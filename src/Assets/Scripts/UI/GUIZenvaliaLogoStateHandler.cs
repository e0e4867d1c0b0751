/*
 * Sets up and draws the startup logo and loading screen. init finds the component group named by
 * getName and shows or hides its logos and background according to GameConfig. The draw callback
 * renders the loading bar, a full-screen background and the payment logo that matches the
 * configured pay method. Callers drive the bar through setLoadingProgressFlag and
 * setLoadingProgress, whose stored fraction scales the bar width at draw time.
 */
using UnityEngine;

public class GUIZenvaliaLogoStateHandler : GUIStateHandler
{
    private GUIMain.GUIComponentGroup zenvaliaLogoGroup;
    private GUIMain.GUIComponent loadingProgressBar;
    /// <summary>
    /// Fraction of the bar to fill; 0 until setLoadingProgress is called.
    /// </summary>
    private float loadingProgress;

    public GUIZenvaliaLogoStateHandler()
    {
    }

    public override string getName()
    {
        return "zenvaliaLogo";
    }

    public override void init()
    {
        // The group name is the value of getName(), so the two must change together.
        zenvaliaLogoGroup = GUIMain.Instance.getGUIComponentGroup(getName());
        if (zenvaliaLogoGroup != null)
        {
            loadingProgressBar = GUIMain.Instance.getGUIComponent(zenvaliaLogoGroup, "loadingProgressFg");
        }

        GUIMain.GUIComponent loginBg = GUIMain.Instance.getGUIComponent(zenvaliaLogoGroup, "loginBg");

        // Shown only when the logo page is disabled and the server is neither of the two listed
        // IDs.
        loginBg._visible = !GameConfig.EnableZenvaliaLogoPage &&
            GameConfig.GameServerID != GameConfig.ServerID.SERVER_ZALROVIK &&
            GameConfig.GameServerID != GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE;

        if (!GameConfig.EnableZenvaliaLogoPage)
        {
            GUIMain.GUIComponent zenvaliaText = GUIMain.Instance.getGUIComponent(zenvaliaLogoGroup, "zenvaliaText");
            GUIMain.GUIComponent lightGrey = GUIMain.Instance.getGUIComponent(zenvaliaLogoGroup, "lightGrey");
            GUIMain.GUIComponent zenvaliaLogo = GUIMain.Instance.getGUIComponent(zenvaliaLogoGroup, "zenvaliaLogo");
            GUIMain.GUIComponent url = GUIMain.Instance.getGUIComponent(zenvaliaLogoGroup, "url");
            zenvaliaText._visible = false;
            lightGrey._visible = false;
            zenvaliaLogo._visible = false;
            url._visible = false;
        }

        // Runs after the hide block above, so for these two servers url is shown again even when
        // the logo page is disabled.
        if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK ||
            GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE)
        {
            GUIMain.GUIComponent url = GUIMain.Instance.getGUIComponent(zenvaliaLogoGroup, "url");
            url._visible = true;
        }
        else
        {
            GUIMain.GUIComponent zalrovikLogo = GUIMain.Instance.getGUIComponent(zenvaliaLogoGroup, "zalrovikLogo");
            zalrovikLogo._visible = false;
        }
    }

    public void setLoadingProgressFlag(bool loadingFlag)
    {
        // Does nothing if init did not find the bar component.
        if (loadingProgressBar != null)
        {
            loadingProgressBar._visible = loadingFlag;
        }
    }

    public void setLoadingProgress(int curValue, int maxValue)
    {
        loadingProgress = GuiProgressBar.safeDiv(curValue, maxValue);
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        Rect rect = component._rect;

        if (groupName == "zenvaliaLogo")
        {
            if (componentName == "loadingProgressFg")
            {
                // Width scales with the stored fraction: 0.5 of a 400-pixel bar draws 200 pixels,
                // and the texture is stretched over that narrower rect.
                rect.width = loadingProgress * rect.width;
                GUI.DrawTexture(rect, component._texture2DList[0]);
                return true;
            }
            else if (componentName == "loginBg")
            {
                // loginBg force to cover all screen space
                GUI.EndGroup();
                // With the group ended and the matrix reset to identity, (0,0) and the Screen size
                // are raw screen pixels; the matrix is put back afterwards.
                Matrix4x4 svMat = GUI.matrix;
                GUI.matrix = Matrix4x4.identity;
                Rect newRect = rect;
                newRect.x = newRect.y = 0;
                newRect.width = Screen.width;
                newRect.height = Screen.height;
                GUI.DrawTexture(newRect, component._texture2DList[0]);
                GUI.matrix = svMat;
                // Reopens a group so that the EndGroup the caller issues later still has a
                // matching BeginGroup.
                GUI.BeginGroup(rect);
                return true;
            }
            else if (componentName == "mmpayLogo")
            {
                // Each pay logo is drawn only for its own pay method, and true is returned either
                // way, so the component counts as handled.
                if (GameConfig.elvivexPayMethod == GameConfig.ELVIVEXPayMethod.MMBILLING)
                {
                    GUI.DrawTexture(rect, component._texture2DList[0]);
                }
                return true;
            }
            else if (componentName == "egamepayLogo")
            {
                if (GameConfig.elvivexPayMethod == GameConfig.ELVIVEXPayMethod.EGAMEPAY)
                {
                    GUI.DrawTexture(rect, component._texture2DList[0]);
                }
                return true;
            }
        }

        return false;
    }
}
