/*
 * Shows story dialog lines one per touch with a typewriter effect, taken from a queue of
 * StoryData, and runs a stored action once the queue is empty. ShowBlockText appends one entry and
 * ShowAreaText replaces the queue with the area tips for the player's current map area; both show
 * the first entry at once. m_bBlocked is set when an entry starts typing and cleared by the
 * typewriter's onFinished, so touches during typing are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIStory : UIWindow
{
    private TypewriterEffect m_dialogTypeWriter;
    private UILabel m_dialogLabel;
    private UISprite m_headSprite;
    private System.Action m_afterDialogFunc;
    private PressReceiver m_pressReceiver;
    private List<StoryData> m_Tips;
    private bool m_bBlocked;

    public UIStory()
    {
    }

    public override void OnShow()
    {
        base.OnShow();
        m_pressReceiver.OnPressFunc = OnTouchBegin;
    }

    public override void OnHide()
    {
        base.OnHide();
        m_pressReceiver.OnPressFunc = null;
        // Drops unshown entries so the next show starts with an empty queue.
        m_Tips.Clear();
    }

    /// <summary>
    /// Each touch shows and removes the head of the queue; a touch on an empty queue runs
    /// m_afterDialogFunc.
    /// </summary>
    public void OnTouchBegin()
    {
        if (m_bBlocked)
        {
            return;
        }

        if(m_Tips!=null && m_Tips.Count > 0) 
        {
            m_bBlocked = true;//阻塞，避免点击两下,打字机效果会直接显示完整字
            m_dialogLabel.text = m_Tips[0].Content;
            m_headSprite.spriteName = m_Tips[0].Img;
            m_dialogTypeWriter.ResetToBeginning();
            m_Tips.RemoveAt(0);
        }
        else{ 
            m_afterDialogFunc();
        }

    }

    public void ShowBlockText(StoryData story, Action func)
    {
        m_Tips.Add(story);
        this.m_afterDialogFunc = func;

        EventDelegate.Set(m_dialogTypeWriter.onFinished, () =>
        {
            m_bBlocked = false;
        });

        OnTouchBegin();
    }

    public void ShowAreaText(Action func)
    {
        // Tips match when BlockStage equals the area index plus one; with no match nothing is
        // shown and func is not run yet.
        int mapArea = MapController.Instance.GetMapAreaIndex(LocalUser.Current.StageAvailableCount)+1;
        m_Tips = CapsConfig.AreaTips.Where(p => p.BlockStage == mapArea).ToList();
        this.m_afterDialogFunc = func;

        EventDelegate.Set(m_dialogTypeWriter.onFinished, () =>
        {
            m_bBlocked = false;
        });
      

        if (m_Tips.Count>0)
        {
            OnTouchBegin();
        }
    }

    public override void OnCreate()
    {
        base.OnCreate();

        CapsConfig.Instance.LoadAreaTips();
        m_Tips = new List<StoryData>();
        m_dialogTypeWriter = GetChildComponent<TypewriterEffect>("DialogContent");
        m_dialogLabel = GetChildComponent<UILabel>("DialogContent");
        m_headSprite = GetChildComponent<UISprite>("DialogImg");

        m_pressReceiver = GetChildComponent<PressReceiver>("Dialog");
    }
}
