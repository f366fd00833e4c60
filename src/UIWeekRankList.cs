/*
 * Shows the weekly challenge ranking from CloudStore. OnCreate clones a template row into 100 rows
 * named RankItem1 to RankItem100. DisplayList fills those rows from the week list, hides unused
 * ones, and moves the player's own entry into a separate pinned row. OnUpdate moves that pinned
 * row each frame to follow the clip panel's scroll, clamped to ±170. Praising a user refreshes the
 * list, so button states update.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIWeekRankList : UIWindow
{
    /// <summary>
    /// Pinned row for the player's own rank, positioned in OnUpdate.
    /// </summary>
    private Transform m_myRankItem;
    /// <summary>
    /// Its local Y is the scroll offset OnUpdate uses.
    /// </summary>
    private Transform m_clipPanel;

    public override void OnCreate()
    {
        base.OnCreate();

        //初始化100个基础条目
        GameObject rankObj = GetChildComponent<Transform>("RankItem1").gameObject;
        // The template is RankItem1, so cloning starts at 2; clones share its position until
        // DisplayList sets each Y.
        for (int i = 2; i <= 100; i++)
        {
            GameObject newObj = GameObject.Instantiate(rankObj);
            newObj.transform.parent = rankObj.transform.parent;
            newObj.transform.localScale = rankObj.transform.localScale;
            newObj.transform.localPosition = rankObj.transform.localPosition;
            newObj.name = "RankItem" + i;
        }
        m_myRankItem = GetChildComponent<Transform>("RankItemMySelf");

        m_clipPanel = GetChildComponent<Transform>("ClipPanel");
        //注册组件回调
        AddChildComponentMouseClick("CancelBtn", delegate()
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
    }

    public void DisplayList(List<CloudChallengeMonthData> list, Transform myRankItem, Transform listTrans)
    {
        //没有排名则不显示MyRankItem
        if (CloudStore.Instance.ChallengeWeekRank == 0)
        {
            myRankItem.gameObject.SetActive(false);
        }
        else
        {
            myRankItem.gameObject.SetActive(true);
        }

        int length = 100;
        for (int i = 0; i < length; ++i)
        {
            if (i > 99) continue;
            Transform item = listTrans.FindChild("RankItem" + (i + 1));
            // Rows past the data are hidden; with 30 entries, RankItem31 to RankItem100 are
            // hidden.
            if (i > list.Count - 1)
            {
                item.gameObject.SetActive(false);
            }
            else if (i == CloudStore.Instance.ChallengeWeekRank - 1)  //如果是自己的排名，则用固定的条目显示
            {
                item.gameObject.SetActive(false);
                RefreshRankItem(myRankItem, CloudStore.Instance.ChallengeWeekRank, list[i].UserName,
                    list[i].Reputation, list[i].Head);
            }
            else
            {
                item.gameObject.SetActive(true);
                // Rows are spaced 65 apart from 180: index 0 at 180, index 3 at -15.
                item.LocalPositionY(180 - i * 65);

                UIButton goodjobBtn = UIToolkits.FindComponent<UIButton>(item.gameObject.transform, "GoodJobBtn");
                if (list.Count > i)
                {
                    // Each closure captures its own copy, because the for variable i is shared by
                    // all iterations and would hold its final value when clicked.
                    int tmpindex = i;
					UIToolkits.AddChildComponentMouseClick(item.gameObject, delegate() 
                    { 
                        UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(list[tmpindex].UserId);
                    });
                    // The praise button is enabled only when CanSentiment allows this user.
                    if (LocalUser.Current.CanSentiment(list[tmpindex].UserId))
                    {
                        goodjobBtn.isEnabled = true;
                        goodjobBtn.gameObject.SetActive(true);
						UIToolkits.AddChildComponentMouseClick(goodjobBtn.gameObject, delegate() 
                        {
                            // The other user's record is fetched and their sentiment saved, while
                            // the local total and praise record update right away.
                            CloudStore.Instance.GetOtherUserInfo(list[tmpindex].UserId, delegate(CloudGameUser userdata)
                            {
                                ++userdata.PublicData.Sentiment;
                                userdata.PublicData.Save();
                            });

                            ++LocalUser.Current.GameStatistics.TotalSentiment;
                            LocalUser.Current.SaveSentimentRecord(list[tmpindex].UserId);

                            goodjobBtn.isEnabled = false;

                            //给他头上播放动画
                            HudManager.Instance.PraiseUser(list[tmpindex].UserId, goodjobBtn, delegate() {
                                CloudLoginManager.Instance.UploadUserData();
                            });
                            // Redrawing makes CanSentiment re-run for every row after the praise.
                            DisplayList(CloudStore.Instance.ChallengeWeekList, m_myRankItem, m_clipPanel);
                        });
                    }
                    else
                    {
                        goodjobBtn.isEnabled = false;
                    }
                    RefreshRankItem(item, i + 1, list[i].UserName, list[i].Reputation, list[i].Head);
                }
            }
        }
    }

    public void RefreshRankItem(Transform rankitem, int rank, string name, int reputation, string head)
    {
        // The crown is optional; when it is missing, the rank label is still filled in.
        UISprite crown = UIToolkits.FindComponent<UISprite>(rankitem, "crown");
        UILabel rankLabel = UIToolkits.FindComponent<UILabel>(rankitem, "Rank");
        if (crown != null)
        {
            // Ranks 1 to 3 show a crown sprite, for example "ChallengeRank2", in place of the
            // number.
            if (rank <= 3 && rank > 0)
            {
                crown.gameObject.SetActive(true);
                crown.spriteName = "ChallengeRank" + rank;
                rankLabel.gameObject.SetActive(false);
            }
            else
            {
                crown.gameObject.SetActive(false);
                rankLabel.gameObject.SetActive(true);
            }
            crown.MakePixelPerfect();
        }
        if (rank == 0)
        {
            rankLabel.text = "？";
        }
        else
        {
            rankLabel.text = rank.ToString();
        }

        // The background shows on even ranks, giving alternating row shading.
        UIToolkits.FindComponent<UISprite>(rankitem, "RankBg").gameObject.SetActive(rank % 2 == 0);
        // Names over 8 characters are cut; a 10-character name shows its first 8 plus "...".
        UIToolkits.FindComponent<UILabel>(rankitem, "Name").text = (name.Length > 8 ? name.Substring(0, 8) + "..." : name);
        UIToolkits.FindComponent<UILabel>(rankitem, "Score").text = reputation.ToString();
        SocialHeadTexture headtexture = UIToolkits.FindComponent<SocialHeadTexture>(rankitem, "SocialHead");
        headtexture.gameObject.SetActive(true);
        headtexture.TryDisplayHead(head);

    }
    public override void OnShow()
    {
        base.OnShow();
        RefreshData();
    }
    public void RefreshData()
    {
        DisplayList(CloudStore.Instance.ChallengeWeekList, m_myRankItem, m_clipPanel);
        // The entry count is inserted into the localized WeekRankCount format.
        GetChildComponent<UILabel>("WeekRankCount").text = string.Format(Localization.Get("WeekRankCount"), CloudStore.Instance.ChallengeWeekList.Count.ToString());
        // The label shows the server year and week number.
        GetChildComponent<UILabel>("TimeTxt").text = GlobalVars.ServerTime.Year + "年第" + GlobalVars.ServerTime.WeekOfYear() + "周";
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        int rank = CloudStore.Instance.ChallengeWeekRank;
        // Ranks above 20 are placed as rank 16.
        if (CloudStore.Instance.ChallengeWeekRank > 20) rank = 16;
        // Rank 5 with no scroll gives 185 - 4*72 = -103, which is within range; rank 1 scrolled by
        // 100 gives 285, which is clamped to 170.
        float rowY = 185 - (rank - 1) * 72 + m_clipPanel.localPosition.y;
        float pinnedY = rowY;
        if (rowY > 170)
        {
            pinnedY = 170;
        }
        if (rowY < -170)
        {
            pinnedY = -170;
        }
        m_myRankItem.LocalPositionY(pinnedY);
    }
}
