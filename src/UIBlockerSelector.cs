/*
 * Bottom-anchored strip of map areas, with one card for each entry of
 * CapsConfig.MapAreaEndStageArray, built once in OnCreate by reusing the template card and cloning
 * it for the rest. On each show, RefreshMaps fills every card with its stage range and star total
 * and locks the areas past the one that holds StageAvailableCount. It also scrolls to the current
 * area and places a head along each area's road for every logged-in friend and for the player.
 * Tapping an unlocked card other than the current one closes the popup and switches the map area
 * behind a loading screen.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class UIBlockerSelector : UIWindow
{
    private Transform m_mapItem;
    /// <summary>
    /// Cards in area order; OnGoToMap uses a card's position in this list as its area index.
    /// </summary>
    private List<Transform> m_maps = new List<Transform>();
    private UIPanel m_scrollView;

    public UIBlockerSelector()
    {
    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }

    public override UIWindow.WindowCamera GetDefaultCamera()
    {
        return UIWindow.WindowCamera.UICamera;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_mapItem = GetChildComponent<Transform>("MapItem");
        m_scrollView = GetChildComponent<UIPanel>("BlockerList");

        for (int i = 0; i < CapsConfig.MapAreaEndStageArray.Length; i++)
        {
            Transform mapItem = null;
            // The first card is the template itself and the others are clones, each placed 290
            // units further along from the template's x.
            if (i > 0)
            {
                mapItem = UIToolkits.Instantiate(m_mapItem.gameObject).transform;
            }
            else
            {
                mapItem = m_mapItem;
            }

            UIToolkits.AddChildComponentMouseClick(UIToolkits.FindComponent<Transform>(mapItem, "Map").gameObject, OnGoToMap);
            mapItem.LocalPositionX(m_mapItem.localPosition.x + 290 * i);
            m_maps.Add(mapItem);
        }
        AddChildComponentMouseClick("BackGroundClick", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }

    private void OnGoToMap()
    {
        // The clicked button's parent is the card, so its index here is the area: tapping the
        // third card gives 2.
        int mapIndex = m_maps.IndexOf(UIButton.current.transform.parent);
        LoginState.Instance.ClosePopUpWindow();
        var lockedAreaIndex = MapController.Instance.GetMapAreaIndex(LocalUser.Current.StageAvailableCount);
        // The area changes only when the target differs from the current area and lies no further
        // than the area holding the latest available stage; otherwise the popup just closes.
        if(MapController.Instance.CurrentMapIndex != mapIndex && mapIndex <= lockedAreaIndex)
        {
            UILoading.ShowLoading(() =>
            {
                MapController.Instance.ChangeMapArea(mapIndex);
                // The loading screen stays up for half a second after the area change is issued.
                Timer.AddDelayFunc(0.5f, () =>
                {
                    UILoading.HideLoading();
                });
            });
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        RefreshMaps();
    }

    private void RefreshMaps()
    {
        // The highest reachable area is the one containing StageAvailableCount.
        var lockedAreaIndex = MapController.Instance.GetMapAreaIndex(LocalUser.Current.StageAvailableCount);
        int curMapAreaIndex = MapController.Instance.CurrentMapIndex;
        GetChildComponent<UIScrollView>("BlockerList").ResetPosition();
        List<CloudFriendData> friends = new List<CloudFriendData>();
        string myId = DB.GetString("CloudUserId");
        // Without a successful login the list holds only the player, who is added below with
        // StageAvailableCount as the finished stage.
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
        {
            friends = CloudLoginManager.Instance.CurrentUser.Friends.Select(p => p).ToList();
        }
        friends.Add(new CloudFriendData()
        {
            FriendUserId = myId,
            FinishedStage  = LocalUser.Current.StageAvailableCount,
            DisplayName = LocalUser.Current.GetDisplayName(),
            Scores = LocalUser.Current.StageScores,
            HeadUrl = LocalUser.Current.LocalHead
        });
        
        for (int i = 0; i < m_maps.Count; i++)
        {
            int totalStage = 0;
            int totalStar = 0;
            if (i == 0)
            {
                totalStage = CapsConfig.MapAreaEndStageArray[0];
                totalStar = LocalUser.Current.StageStars.Take(totalStage).Sum();
                UIToolkits.FindComponent<UILabel>(m_maps[i], "StageStart").text = "1";
                UIToolkits.FindComponent<UILabel>(m_maps[i], "StageEnd").text = CapsConfig.MapAreaEndStageArray[i].ToString();
            }
            else
            {
                // Areas after the first count the stages between the previous end and this one;
                // with ends 15 and 35, area 1 has 20 stages, sums the stars of stages 16 to 35 and
                // shows x/60.
                totalStage = CapsConfig.MapAreaEndStageArray[i] - CapsConfig.MapAreaEndStageArray[i-1];
                totalStar = LocalUser.Current.StageStars.Skip(CapsConfig.MapAreaEndStageArray[i - 1]).Take(totalStage).Sum();
                // The previous card's end label is hidden and this card starts with that same
                // number, so each boundary stage appears once.
                UIToolkits.FindComponent<UILabel>(m_maps[i - 1], "StageEnd").gameObject.SetActive(false);
                UIToolkits.FindComponent<UILabel>(m_maps[i], "StageStart").text = CapsConfig.MapAreaEndStageArray[i - 1].ToString();
                UIToolkits.FindComponent<UILabel>(m_maps[i], "StageEnd").text = CapsConfig.MapAreaEndStageArray[i].ToString();
            }
            
            UILabel starNum = UIToolkits.FindComponent<UILabel>(m_maps[i], "StarNum");
            starNum.text = totalStar + "/" + (totalStage * 3);
            UIButton map = UIToolkits.FindComponent<UIButton>(m_maps[i], "Map");
            UISprite mapPoint = UIToolkits.FindComponent<UISprite>(m_maps[i], "MapPoint");
            UISprite spLock = UIToolkits.FindComponent<UISprite>(m_maps[i], "Lock");
            map.pixelSnap = true;
            map.normalSprite = "Map" + (i + 1);
            mapPoint.gameObject.SetActive(false);
            // Areas past the reachable one show the lock icon, and their button is disabled.
            if (i > lockedAreaIndex)
            {
                spLock.gameObject.SetActive(true);
                map.isEnabled = false;
            }
            else
            {
                map.isEnabled = true;
                spLock.gameObject.SetActive(false);
                if (curMapAreaIndex == i)
                {
                    mapPoint.gameObject.SetActive(true);
                    // Marks the current area and scrolls to it at 300 units per card, keeping
                    // position and clip offset opposite; the last area scrolls to i-1 instead, so
                    // the strip stops one card earlier.
                    if (i == m_maps.Count - 1)
                    {
                        m_scrollView.transform.LocalPositionX(-300 * (i - 1));
                        m_scrollView.clipOffset = new Vector2(300 * (i - 1), 0f);
                    }
                    else
                    {
                        m_scrollView.transform.LocalPositionX(-300 * (i));
                        m_scrollView.clipOffset = new Vector2(300 * (i), 0f);
                    }
                }
            }
            Transform friendRoot = UIToolkits.FindComponent<Transform>(m_maps[i], "Road");
            Transform firstHead = UIToolkits.FindComponent<Transform>(m_maps[i], "SocialHead");
            // Players whose finished stage lies in this area, in ascending order of finished
            // stage.
            var areaPlayers = friends.Where(p => MapController.Instance.GetMapAreaIndex(p.FinishedStage) == i).OrderBy(p => p.FinishedStage).ToList();
            // Existing road children are reused, and heads past that count are cloned from the
            // first head; surplus children are removed below.
            int maxCount = friendRoot.childCount > areaPlayers.Count ? friendRoot.childCount : areaPlayers.Count;
            for (int j = 0; j < maxCount; j++)
            {
                SocialHeadTexture head = null;
                if (j >= friendRoot.childCount)
                {
                    head = UIToolkits.Instantiate(firstHead.gameObject).GetComponent<SocialHeadTexture>();
                }
                else
                {
                    head = friendRoot.GetChild(j).GetComponent<SocialHeadTexture>();
                }
                head.gameObject.SetActive(false);
                if (j < areaPlayers.Count)
                {
                    head.gameObject.SetActive(true);
                    int stageIndex = MapController.Instance.GetIndexFromStageNum(areaPlayers[j].FinishedStage);
                    // Integer division gives whole units per stage: with 20 stages 224/20 is 11,
                    // so stage index 5 sits at x 55.
                    head.transform.LocalPositionX((224 / totalStage) * stageIndex);
                    head.TryDisplayHead(areaPlayers[j].HeadUrl);
                    bool isMe = areaPlayers[j].FriendUserId == myId;
                    // The Me marker appears only on the head whose id matches the stored cloud
                    // user id.
                    UI_Extensions.FindChild<Transform>(head.transform, "Me").gameObject.SetActive(isMe);
                    List<UIWidget> widgets= new List<UIWidget>();
                    UIToolkits.FindComponents(head.transform, widgets);
                    List<UIWidget> srcWidgets = new List<UIWidget>();
                    // The head's widgets are matched to the first head's widgets by order, so both
                    // must have the same widget layout.
                    UIToolkits.FindComponents(firstHead, srcWidgets);
                    for (int k = 0; k < widgets.Count; k++)
                    {
                        // Depth rises by 10 per head over the first head's, so later heads, further
                        // along the area, draw above earlier ones.
                        widgets[k].depth = srcWidgets[k].depth + 10 * j;
                    }
                }
                else
                {
                    // Unused heads are destroyed, but the first child is kept for the next show.
                    if(j > 0)
                        GameObject.Destroy(head.gameObject);
                }
            }
        }
    }
}
