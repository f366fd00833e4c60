/*
 * Popup shown once a blocker can be passed: it shows the current blocker's tip image and text and
 * the player's star total against that blocker's requirement. Confirming reports the player's
 * level to any enabled analytics service, unlocks the blocker on the map, refreshes the portals
 * and closes the popup; cancelling only closes it.
 */
using UnityEngine;
using System.Linq;

public class UIBlockComplete : UIWindow
{
    private UILabel m_starCount;
    private UISprite m_dialogImg;
    private UILabel m_dialogContent;

	public UIBlockComplete()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_starCount = GetChildComponent<UILabel>("StarCount");
        m_dialogContent = GetChildComponent<UILabel>("DialogContent");
        m_dialogImg = GetChildComponent<UISprite>("DialogImg");
        // Tips are loaded at creation so that LoadTips, which runs on every show, can read
        // CapsConfig.BlockerTips.
        CapsConfig.Instance.LoadBlockerTips();
        AddChildComponentMouseClick("ConfirmBtn", () =>
        {
            if (GameEnviroment.Instance.EnableTD)
            {
                GlobalVars.TDAccount.SetLevel(LocalUser.Current.StageAvailableCount);
            }
            if (GameEnviroment.Instance.EnableUMeng)
            {
                Umeng.GA.SetUserLevel(LocalUser.Current.StageAvailableCount);
            }
            MapController.Instance.UnlockBlocker();
            MapController.Instance.RefreshPortals();
            LoginState.Instance.ClosePopUpWindow();
        });
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }

    private void LoadTips()
    {
        if (CapsConfig.BlockerTips != null)
        {
            var tip = CapsConfig.BlockerTips[GlobalVars.CurBlockerIndex];
            if (tip != null)
            {
                // Sprite names count from one, so blocker index 0 shows BlockTip1.
                m_dialogImg.spriteName = "BlockTip" + (GlobalVars.CurBlockerIndex + 1);
                m_dialogContent.text = tip.Content;
            }
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        LoadTips();
        // Sums the stars of the first StageAvailableCount stages inside green colour markup; stars
        // 3, 2, 1 with three stages available give 6 over the blocker's requirement.
        m_starCount.text = "[88ff88]" + LocalUser.Current.StageStars.Take(LocalUser.Current.StageAvailableCount).Sum() + "[-]/" + CapsConfig.BlockStarsArray[GlobalVars.CurBlockerIndex];
    }
}
