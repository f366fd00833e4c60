/*
 * Pet list window. It shows a grid of pet buttons cloned from a hidden template and, for the
 * selected pet, its name, skill texts, type, level and level-up progress. ShowPetList stores the
 * pet and pops the window up. OnShow, grid clicks and both level-up buttons all call RefreshPets
 * and then RefreshSelectPetInfo, which rely on the id and button lists lining up by index.
 * OnCreate builds one DialogManager per pet; selection clears them all and shows only the owned
 * selected pet's one, and OnUpdate ticks them each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPetList : UIWindow
{
    /// <summary>
    /// Grid buttons, index-aligned with m_pets; the list grows by cloning the template and is
    /// reused, never shrunk.
    /// </summary>
    List<UIButton> m_petTranList = new List<UIButton>();
    /// <summary>
    /// Pet ids in PetsList order, rebuilt by RefreshPets; RefreshSelectPetInfo finds a pet's button
    /// through this list.
    /// </summary>
    List<PetEnum> m_pets = new List<PetEnum>();
    Transform m_pet;
    UIButton m_levelByPetPointBtn;
    UIButton m_levelUpByGoldBtn;
    UILabel m_username;
    UILabel m_level;
    UILabel m_alert;
    UILabel m_userType;
    UILabel m_nextLvlTxt;
    UISprite m_progress;
    UILabel m_progressTxt;
    Transform m_levelUpTrans;
    Transform m_openTrans;
    /// <summary>
    /// Level-up costs for the selected pet, filled by GetLevelUpNeed. The progress bar measures
    /// against m_basePoint, and OnLevelUpByGold checks coins against m_needGold.
    /// </summary>
    int m_needGold;
    int m_needPoint;
    int m_basePoint;
    UILabel m_skillTxt;
    UILabel m_goldNum;
    UISprite m_userHead;
    Transform m_lockTrans;
    UILabel m_lockTxt;
    /// <summary>
    /// Selected pet, set by ShowPetList before showing and by each grid click.
    /// </summary>
    PetEnum m_currentSelectPetId;
    /// <summary>
    /// One DialogManager per pet, all bound to the same DialogItem and UserHead nodes.
    /// </summary>
    Dictionary<PetEnum, DialogManager> m_dialogMap = new Dictionary<PetEnum, DialogManager>();

    public UIPetList()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_lockTxt = GetChildComponent<UILabel>("LockTxt");
        m_levelUpTrans = GetChildComponent<Transform>("LevelUp");
        m_openTrans = GetChildComponent<Transform>("Open");
        m_lockTrans = GetChildComponent<Transform>("Close");
        m_goldNum = GetChildComponent<UILabel>("GoldNum");
        m_skillTxt = GetChildComponent<UILabel>("SkillTxt");
        m_progress = GetChildComponent<UISprite>("Progress");
        m_userHead = GetChildComponent<UISprite>("UserHead");
        m_nextLvlTxt = GetChildComponent<UILabel>("NextLvlTxt");
        m_username = GetChildComponent<UILabel>("UserName");
        m_level = GetChildComponent<UILabel>("LVTxt");
        m_alert = GetChildComponent<UILabel>("Alert");
        m_userType = GetChildComponent<UILabel>("UserType");
        m_progressTxt = GetChildComponent<UILabel>("ProgressTxt");

        //用来克隆的宠物栏位按钮
        m_pet = GetChildComponent<Transform>("Pet1Btn");
        // Only clones of the template are ever shown.
        m_pet.gameObject.SetActive(false);

        m_levelByPetPointBtn = GetChildComponent<UIButton>("LevelUpByPoint");
        m_levelUpByGoldBtn = GetChildComponent<UIButton>("LevelUpByGold");
        //关闭界面
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });
        AddChildComponentMouseClick("LevelUpByPoint", OnLevelUpByPetPoint);
        AddChildComponentMouseClick("LevelUpByGold", OnLevelUpByGold);

        // Dictionary.Add throws if PetsList holds a pet id twice. Every manager gets the window's
        // single DialogItem and UserHead, so only one can show at a time.
        for (int i = 0; i < PetManager.Singleton.PetsList.Count; i++)
        {
            PetEnum pet = PetManager.Singleton.PetsList[i].id;
            m_dialogMap.Add(pet, new DialogManager("PetDialog" + pet.ToInt()));

            List<Transform> dialogItems = new List<Transform>();
            List<Transform> UserHeadItems = new List<Transform>();
            dialogItems.Add(GetChildComponent<Transform>("DialogItem"));
            UserHeadItems.Add(GetChildComponent<Transform>("UserHead"));
            m_dialogMap[pet].SetDialogTrans(dialogItems, UserHeadItems, this);
        }
    }

    private void OnLevelUpByGold()
    {
        // At max level this only refreshes. Otherwise it levels up when coins cover the last
        // computed m_needGold, and opens the store on its coin tab when they do not.
        PetObj petObj = PetManager.Singleton.GetPetObj(m_currentSelectPetId);
        if (petObj.level >= PetManager.MaxLevel)  //break up the level
        {
            RefreshPets();
            RefreshSelectPetInfo(m_currentSelectPetId);
            return;
        }

        {
            if (LocalUser.Current.Coins >= m_needGold)
            {
                PetManager.Singleton.LevelUp(m_currentSelectPetId);
                RefreshPets();
                RefreshSelectPetInfo(m_currentSelectPetId);
            }
            else
            {
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            }
        }
    }

    private void OnLevelUpByPetPoint()
    {
        // Calls LevelUp without its own point check; RefreshSelectPetInfo disables this button
        // while points are short.
        PetObj petObj = PetManager.Singleton.GetPetObj(m_currentSelectPetId);
        if (petObj.level >= PetManager.MaxLevel)  //break up the level
        {
            RefreshPets();
            RefreshSelectPetInfo(m_currentSelectPetId);
            return;
        }

        {
            PetManager.Singleton.LevelUp(m_currentSelectPetId);
            RefreshPets();
            RefreshSelectPetInfo(m_currentSelectPetId);
        }
    }

    private void RefreshSelectPetInfo(PetEnum petid)
    {
        // The dialogs share nodes, so all are cleared before the selected pet's dialog may be
        // shown again.
        foreach (var item in m_dialogMap.Keys)
        {
            m_dialogMap[item].Clear(true);
        }

        // petid must be in m_pets, so RefreshPets has to run first; an unknown id gives -1 and the
        // indexer throws. The highlight sticks because RefreshPets just reset every button's
        // sprite.
        int index = m_pets.IndexOf(petid);

        m_petTranList[index].normalSprite = "SelectUser1";

        m_currentSelectPetId = petid;
        PetData petData = PetManager.Singleton.GetPetData(petid);
        string curSkillDesc, nextLevelSkillDesc;
        PetManager.Singleton.GetPetSkillDescription(petid, out curSkillDesc, out nextLevelSkillDesc);
        {
            m_username.text = petData.name;
            m_skillTxt.text = curSkillDesc;
            m_nextLvlTxt.text = nextLevelSkillDesc;
            m_userType.text = Localization.Get("PetType" + petData.type.ToInt());

            //等级变化的逻辑，添加按钮
            m_levelUpTrans.gameObject.SetActive(false);
            // Starts from the locked layout; an owned pet below max level switches to the open and
            // level-up panels.
            m_lockTrans.gameObject.SetActive(true);
            m_openTrans.gameObject.SetActive(false);
            if (PetManager.Singleton.MyPets.ContainsKey(petid))
            {
                // Only owned pets get their dialog shown.
                m_dialogMap[petid].SetPetId(petid);
                m_dialogMap[petid].ShowDialog(5);
                m_dialogMap[petid].UpdateDialogPos(40, 0, 0, 45);

                PetObj petObj = PetManager.Singleton.MyPets[petid];
                m_userHead.spriteName = "User" + ((int)petid).ToString();
                if (petObj.level < PetManager.MaxLevel)
                {
                    m_openTrans.gameObject.SetActive(true);
                    m_levelUpTrans.gameObject.SetActive(true);
                    m_lockTrans.gameObject.SetActive(false);
                    //显示待解锁的信息
                    PetManager.Singleton.GetLevelUpNeed(petid, out m_needGold, out m_needPoint, out m_basePoint);
                    m_level.text = petObj.level.ToString();
                    // Points over m_basePoint, capped at 1: 30 of 120 fills 0.25 and reads 30/120,
                    // while 150 of 120 fills 1.
                    m_progress.fillAmount = Math.Min(1.0f, (float)LocalUser.Current.PetPoint / m_basePoint);
                    m_progressTxt.text = LocalUser.Current.PetPoint + "/" + m_basePoint;

                    {
                        //hide the continue by gold button if pet point enough.

                        m_levelByPetPointBtn.isEnabled = true;
                        // Both buttons are re-enabled, shown and placed side by side on every
                        // refresh, since an earlier refresh may have disabled, hidden or moved
                        // them.
                        m_levelUpByGoldBtn.isEnabled = true;
                        m_levelByPetPointBtn.gameObject.SetActive(true);
                        m_levelUpByGoldBtn.gameObject.SetActive(true);
                        m_levelUpByGoldBtn.transform.localPosition = new Vector3(-100, -490);
                        m_levelByPetPointBtn.transform.localPosition = new Vector3(135, -490);

                        m_alert.text = string.Empty;
                        // Short on points: the point button is disabled, a warning shows and the
                        // gold price is displayed. Otherwise the gold button is hidden and the
                        // point button moves to the centre.
                        if (m_progress.fillAmount < 1.0f)
                        {
                            m_alert.text = "提示:店员点数不足,无法升级...";
                            m_levelByPetPointBtn.isEnabled = false;
                            m_goldNum.text = m_needGold.ToString();
                        }
                        else
                        {
                            m_levelUpByGoldBtn.gameObject.SetActive(false);
                            m_levelByPetPointBtn.transform.localPosition = new Vector3(0, -490);
                        }
                    }
                }
                else
                {
                    //到达等级上限
                    m_lockTxt.text = "已到达等级上限  \\^o^/ ";
                    // At max level the locked panel stays up with a cap message and no next-level
                    // text.
                    m_nextLvlTxt.text = "无";
                }
            }
            else
            {
                // A pet not owned shows the stage that unlocks it and the unlock head.
                m_lockTxt.text = "通过" + petData.openStage + "关解锁";
                m_userHead.spriteName = "UserUnLock";
            }
        }
    }

    public void ShowPetList(PetEnum petid)
    {
        // Storing the pet before the popup lets OnShow refresh with this selection.
        m_currentSelectPetId = petid;
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(this);
    }

    /// <summary>
    /// 打开的时候显示宠物列表以及选中宠物的信息
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        RefreshPets();
        RefreshSelectPetInfo(m_currentSelectPetId);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Every manager is ticked each frame, cleared ones included.
        foreach (var item in m_dialogMap.Keys)
        {
            m_dialogMap[item].Update();
        }
    }

    void RefreshPets()
    {
        // levels lines up with m_pets, and 0 stands for a pet not in MyPets.
        m_pets.Clear();
        List<int> levels = new List<int>();
        foreach (var petData in PetManager.Singleton.PetsList)
        {
            m_pets.Add(petData.id);
            if (PetManager.Singleton.MyPets.ContainsKey(petData.id))
            {
                levels.Add(PetManager.Singleton.MyPets[petData.id].level);
            }
            else
            {
                levels.Add(0);
            }
        }

        foreach (var petBtn in m_petTranList)
        {
            // Hiding every button first keeps buttons beyond the current pet count hidden.
            petBtn.gameObject.SetActive(false);
        }
        for (int i = 0; i < m_pets.Count; i++)
        {
            UIButton petBtn = null;
            // petId is declared inside the loop, so each click lambda captures its own pet.
            PetEnum petId = m_pets[i];
            if (i >= m_petTranList.Count)
            {
                //改成克隆用户的按钮，而不是克隆整个列表
                petBtn = UIToolkits.Instantiate(m_pet.gameObject).GetComponent<UIButton>();
                // Only newly cloned buttons get a click handler; a reused button keeps the one
                // bound when it was cloned.
                UIToolkits.AddChildComponentMouseClick(petBtn.gameObject, () =>
                     {
                         RefreshPets();
                         RefreshSelectPetInfo(petId);
                     });
                m_petTranList.Add(petBtn);
            }
            else
            {
                petBtn = m_petTranList[i];
            }
            petBtn.gameObject.SetActive(true);
            // Four columns 115 apart and rows 160 apart from the template: index 5 is column 1,
            // row 1, so x + 115 and y - 160.
            petBtn.transform.localPosition = new Vector3(m_pet.localPosition.x + i % 4 * 115, m_pet.localPosition.y - 160 * (i / 4));

            //取出icon sprite
            UISprite icon = UIToolkits.FindComponent<UISprite>(petBtn.transform, "PetIcon");
            UILabel levelLabel = UIToolkits.FindComponent<UILabel>(petBtn.transform, "PetLevel");
            UILabel levelLabel1 = UIToolkits.FindComponent<UILabel>(petBtn.transform, "PetLevel1");
            levelLabel.gameObject.SetActive(false);
            levelLabel1.gameObject.SetActive(false);
            icon.spriteName = "User" + m_pets[i].ToInt();
            icon.gameObject.SetActive(true);
            // A level above 0 means owned: the level shows, and the sprite is SelectUser2 for pets
            // used in the challenge, SelectUser3 otherwise.
            if (levels[i] > 0)
            {
                levelLabel.gameObject.SetActive(true);
                levelLabel1.gameObject.SetActive(true);
                levelLabel.text = levels[i].ToString();
                if (PetManager.Singleton.PetsUsedInChallenge.Contains(petId))
                {
                    petBtn.normalSprite = "SelectUser2";
                }
                else
                {
                    petBtn.normalSprite = "SelectUser3";
                }
            }
            else //locked pet.no star showing
            {
                petBtn.normalSprite = "SelectUser3";
                icon.spriteName = "UserUnLock";
            }
        }
    }
}
