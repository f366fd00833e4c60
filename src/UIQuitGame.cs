/*
 * Confirmation popup for leaving a stage. The quit button records quit statistics, quits the game
 * and opens the retry popup 1.3 seconds later, and the back button just closes the popup. OnShow
 * clears the message, and once the show effect ends, OnShowEffectPlayOver sets the text and
 * restarts the typewriter so it types in.
 */
using UnityEngine;

public class UIQuitGame : UIWindow
{
	TypewriterEffect m_dialogEffect;
	UILabel                 m_quitMsg;
	public override void OnCreate()
	{
		base.OnCreate();
		m_dialogEffect = GetChildComponent<TypewriterEffect>("QuitMsg");
		m_quitMsg = GetChildComponent<UILabel>("QuitMsg");

		AddChildComponentMouseClick("QuitBtn", () =>
            {
                UIWindowManager.Singleton.GetUIWindow<UIGameHead>().PlayEldaDexAnim(UIGameHead.EldaDexState.Failed);

                // The quit step is the number of steps used: the stage's limit minus the steps
                // left in the playing data.
                LocalUser.Current.GameStatistics.GetStageStatistics().QuitStep = GlobalVars.CurStageData.StepLimit - GameLogic.Singleton.PlayingStageData.StepLimit;
                LocalUser.Current.GameStatistics.GetStageStatistics().QuitCount++;
                GameState.Instance.QuitGame();
                Timer.AddDelayFunc(1.3f, () => { GameState.Instance.PopUpRetryUI(true); });
            });
		AddChildComponentMouseClick("GoBackBtn", () => { GameState.Instance.ClosePopUpWindow(true); });
	}

	public override void OnShow ()
	{
		base.OnShow();
		m_quitMsg.text = string.Empty;

		// On the wechat SDK, a pause ad is also shown with the popup.
		if(GameEnviroment.Instance.GetSDKName() == "wechat")
            WeChatBinding.Instance.ShowpauseAd();
	}

	public override void OnShowEffectPlayOver ()
	{
		base.OnShowEffectPlayOver ();
		m_dialogEffect.enabled = true;
		m_quitMsg.text = "退出游戏会损失1点体力是否退出游戏？";
		// Restarting the typewriter after the text is set makes the message type in from its first
		// character.
		m_dialogEffect.ResetToBeginning();
	}
}
