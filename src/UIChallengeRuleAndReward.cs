/*
 * Shows the reward table for each rank bracket in the current challenge. Rows are created on the
 * first ShowReward and reused afterwards. Each reward is computed by
 * ChallengeManager.GetChallengeReward for the bracket's last rank and the current player count, so
 * the amounts change with the count each time the window is shown.
 */
using UnityEngine;
using System.Collections.Generic;
using Common.Util;
public class UIChallengeRuleAndReward : UIWindow
{
    public UIChallengeRuleAndReward()
    {
    }

    /// <summary>
    /// Each entry is the last rank of its bracket, and the row labels below must stay in step with
    /// these entries. 99999 covers every rank above 200.
    /// </summary>
    int[] m_bracketRanks = new int[]{
        1,2,3,4,5,10,20,50,100,200,99999,
    };
    List<Transform> m_list = new List<Transform>();
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("CancelBtn", delegate
        {
            AudioController.Play("UIClose");
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        ShowReward();
    }

    public void ShowReward()
    {
        int coin;
        int rep, nextRank, nextGold, nextReputation;
        bool findMe = false;
        for (int i = 0; i < m_bracketRanks.Length; i++)
        {
            Transform item = null;
            // Rows after the first are clones of item1, placed 60 units apart below it, so
            // m_list[0] already exists when they are positioned.
            if (m_list.Count <= i)
            {
                if (i > 0)
                {
                    Transform template = item = GetChildComponent<Transform>("item1");
                    Transform row = GameObject.Instantiate(template);
                    row.parent = template.parent;
                    row.localPosition = template.localPosition;
                    row.localScale = template.localScale;
                    row.transform.LocalPositionY(m_list[0].localPosition.y - 60 * i);
                    item = row;
                }
                else
                {
                    item = GetChildComponent<Transform>("item" + (i + 1));
                }
                m_list.Add(item);
            }
            else
            {
                item = m_list[i];
            }
            // For example, for i = 6 the reward is computed for rank 20, the worst rank in
            // "No.11~20".
            ChallengeManager.GetChallengeReward(RankManager.Singleton.CurrChallengeUserCount, m_bracketRanks[i], out coin, out rep, out nextRank, out nextGold, out nextReputation);
            item.FindComponent<UILabel>("GoldTxt").text = coin.ToString();
            item.FindComponent<UILabel>("ReputationTxt").text = rep.ToString();
            item.FindComponent<UILabel>("PetPointTxt").text = rep.ToString();
            // Odd rows hide their background, which gives alternating stripes.
            if (i % 2 == 1)
            {
                UIToolkits.FindChild(item, "bg").gameObject.SetActive(false);
            }
            if (!findMe)
            {
                if (RankManager.Singleton.MyRank <= m_bracketRanks[i] && RankManager.Singleton.MyRank > 0)
                {
                    findMe = true;
                }
            }

            UILabel codeTxt = item.FindComponent<UILabel>("code");
            if (i < 5)
            {
                codeTxt.text = "No." + (i + 1);
            }
            else if (i == 5)
            {
                codeTxt.text = "No.6~10";
            }
            else if (i == 6)
            {
                codeTxt.text = "No.11~20";
            }
            else if (i == 7)
            {
                codeTxt.text = "No.21~50";
            }
            else if (i == 8)
            {
                codeTxt.text = "No.51~100";
            }
            else if (i == 9)
            {
                codeTxt.text = "No.101~200";
            }
            else if (i == 10)
            {
                codeTxt.text = "No.>200";
            }
        }
    }
}
