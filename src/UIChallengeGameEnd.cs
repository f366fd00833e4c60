/*
 * Runs the challenge-mode stage-end popup. On show it fills the rank label and fetches the alert
 * text, gold cost and item stock from GameEnd. After a 0.3 second delay it plays the map animation
 * up to the current progress, then opens dialog 3, which OnUpdate ticks every frame. Cancel closes
 * the popup and gives up, first waiting for the time bomb animation when a bomb caused the
 * failure.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


/// <summary>
/// 闯关模式副本结束界面
/// </summary>
public class UIChallengeGameEnd : UIWindow
{

    /// <summary>
    /// 副本总览
    /// </summary>
    ChallengeMap m_challengeMap;

    /// <summary>
    /// 奖励重生次数
    /// </summary>
    UILabel m_rank;

    /// <summary>
    /// 奖励金币
    /// </summary>
    UILabel m_goldTxt;

    /// <summary>
    /// 道具图片
    /// </summary>
    ItemSprite m_itemImg;

    /// <summary>
    /// 道具数量(库存)
    /// </summary>
    int m_itemCount;

    /// <summary>
    /// 所需金币
    /// </summary>
    int m_needGold;

    /// <summary>
    /// 对话管理器
    /// </summary>
    DialogManager m_dialogManager;

    public override void OnCreate()
    {
        base.OnCreate();

        m_challengeMap = new ChallengeMap();
        // The map is bound here so that OnShow can call ShowHead and PlayAnim on it.
        m_challengeMap.OnCreate(mUIObject.transform);

        m_rank = GetChildComponent<UILabel>("Rank");

        m_itemImg = GetChildComponent<ItemSprite>("ItemImg");
        m_goldTxt = GetChildComponent<UILabel>("GoldNum");

        AddChildComponentMouseClick("CancelBtn", OnBack);
        AddChildComponentMouseClick("PlayOnWithItem", GameEnd.TryToUserItem);

        m_dialogManager = new DialogManager("ChallengeGameEnd");
        List<Transform> poses = new List<Transform>();
        List<Transform> effects = new List<Transform>();
        poses.Add(GetChildComponent<Transform>("DialogItem"));
        // One dialog position and one effect anchor, the Head under MapBoard.
        effects.Add(this.GetChildComponent<Transform>("MapBoard").FindComponent<Transform>("Head"));
        m_dialogManager.SetDialogTrans(poses, effects, this);


    }
    public override void OnShow()
    {
        base.OnShow();

        m_dialogManager.Clear(true);
        // For example, a current rank of 5 and a list of 2 entries gives "3".
        m_rank.text = (ChallengeManager.CurrChallengeRank - CloudStore.Instance.CurrLevelChallengeRankList.Count).ToString();

        string alert;
        // Fills m_needGold and m_itemCount, which the button text below reads.
        GameEnd.GetGameEndItem(out alert, out m_needGold, out m_itemCount);

        GetChildComponent<UILabel>("Alert").text = alert;

        m_itemImg.SetItemNum(m_itemCount);

        // Any item in stock takes precedence; with none, the gold cost is shown.
        if (m_itemCount > 0)
        {
            m_goldTxt.text = "使用道具";
        }
        else
        {
            m_goldTxt.text = m_needGold + "金币";
        }

        m_challengeMap.ShowHead(true);

        Timer.AddDelayFunc(0.3f, () =>
        {
            m_challengeMap.PlayAnim(ChallengeManager.CurrChallengeProgress, () =>
            {
                // Clears again so that only dialog 3 remains once the animation ends.
                m_dialogManager.Clear(true);
                m_dialogManager.ShowDialog(3);

                m_dialogManager.UpdateDialogPos(25, 0, 0, 50);
            });
        });




    }

    public void OnBack()
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);

        if (GameLogic.Singleton.GetFailReason() == TGameFailReason.TimeBombIsBombed
            || GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimitAndTimeBombIsBombed)
        {
            // The animation call returns the delay to wait before GiveUp.
            Timer.AddDelayFunc(GameLogic.Singleton.PlayTimeBombBombedAnimation(), GameEnd.GiveUp);
        }
        else
        {
            GameEnd.GiveUp();
        }
    }
    public override void OnUpdate()
    {
        base.OnUpdate();
        m_dialogManager.Update();
    }
}
