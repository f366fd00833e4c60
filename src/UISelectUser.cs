/*
 * Shows a popup where the player picks one of their pets as a worker, and returns the chosen pet
 * id to a caller. SelectWorker stores the callback and pops the window. OnShow clears the
 * selection and calls Refresh, which lays out one button per eligible pet and marks each one as
 * selected, in use or free. Clicking a button reads the pet id back from its sprite and refreshes.
 * OK passes the id to the callback only for a selected pet not in PetsUsedInChallenge; Close drops
 * the callback without calling it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class UISelectUser : UIWindow
{
    /// <summary>
    /// Hidden template that every pet button is cloned from; its local position is the top-left
    /// anchor of the button grid.
    /// </summary>
    private Transform m_PetItem;
    private UILabel m_skillInfo;
    private UILabel m_selectUserName;
    /// <summary>
    /// Holds -1 while nothing is picked, otherwise the id parsed from the clicked button's sprite
    /// name.
    /// </summary>
    private int m_selectedPetId;
    /// <summary>
    /// Pool of cloned buttons, grown in Refresh and reused by index on later refreshes.
    /// </summary>
    private List<UIButton> m_petButtons = new List<UIButton>();
    /// <summary>
    /// Set by SelectWorker and cleared on both closing paths, so a callback never carries over to a
    /// later showing.
    /// </summary>
    private Action<int> m_callback;

    public UISelectUser()
        : base()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_PetItem = GetChildComponent<Transform>("Pet");
        m_PetItem.gameObject.SetActive(false);
        m_skillInfo = GetChildComponent<UILabel>("SkillInfo");
        m_selectUserName = GetChildComponent<UILabel>("SelectUserName");
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            // Cancelling clears the callback without invoking it, so the caller gets no id at all.
            this.m_callback = null;
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
        AddChildComponentMouseClick("OKBtn", () =>
        {
            // Only a pet that is not working yet is taken, as the prompt asks.
            if (m_selectedPetId > -1 && !PetManager.Singleton.PetsUsedInChallenge.Contains((PetEnum)m_selectedPetId))
            {
                if (this.m_callback != null)
                {
                    this.m_callback(m_selectedPetId);
                }
                this.m_callback = null;
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            }
            else
            {
                m_skillInfo.text = "→_→ 选了店员才能开始工作哦~ ";
            }
        });
    }

    void OnSelectUser()
    {
        // The button's only link to its pet is the sprite name set in Refresh, "User" plus the id,
        // e.g. "User7" becomes "7" and then 7.
        m_selectedPetId = UIButton.current.transform.FindComponent<UISprite>("PetImg").spriteName.Replace("User", string.Empty).ToInt();
        Refresh();
    }

    public override void OnShow()
    {
        base.OnShow();
        // -1 means nothing chosen; OK refuses to close until a pet not yet working is picked.
        m_selectedPetId = -1;
        m_selectUserName.text = "店员能力";
        m_skillInfo.text = "请选择一个未工作的店员";
        Refresh();

    }

    public void SelectWorker(Action<int> callback)
    {
        m_callback = callback;
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(this);
    }

    void Refresh()
    {
        // Only pets with canUseInChallenge equal to 1 and openStage other than 9999 get a button.
        var pets = PetManager.Singleton.PetsList.Where<PetData>(p => p.canUseInChallenge == 1 && p.openStage != 9999).ToList();
        for (int i = 0; i < pets.Count; i++)
        {
            UIButton button = null;
            // The click handler is attached only when a button is first cloned; reused buttons
            // keep it.
            if (i >= m_petButtons.Count)
            {
                button = m_PetItem.gameObject.Instantiate().GetComponent<UIButton>();
                m_petButtons.Add(button);
                button.gameObject.AddChildComponentMouseClick(OnSelectUser);
            }
            else
            {
                button = m_petButtons[i];
            }
            // Each button starts hidden and stays hidden if the player does not own this pet,
            // leaving its grid slot empty because the position uses the index among eligible pets.
            button.gameObject.SetActive(false);
            var pet = pets[i];
            var petObj = PetManager.Singleton.MyPets.Values.FirstOrDefault<PetObj>(p => p.petData.id == pet.id);
            if (petObj != null)
            {
                // Four columns 115 apart and rows 150 lower, e.g. i = 5 gives column 1, row 1:
                // anchor x + 115, anchor y - 150.
                button.transform.localPosition = new Vector3(m_PetItem.localPosition.x + (i % 4) * 115, m_PetItem.localPosition.y - (i / 4) * 150, 0f);
                button.gameObject.SetActive(true);
                UISprite Bg = button.transform.FindComponent<UISprite>("Bg");
                UISprite Img = button.transform.FindComponent<UISprite>("PetImg");
                UILabel level = button.transform.FindComponent<UILabel>("Level");
                level.text = petObj.level.ToString();
                Img.spriteName = "User" + petObj.petData.id.ToInt();
                button.isEnabled = true;
                var detail = string.Empty;
                var description = string.Empty;
                // The selected state wins over the in-use state, so a pet already working can
                // still be picked and shown as selected, though OK refuses it.
                if (m_selectedPetId > -1 && m_selectedPetId == petObj.petData.id.ToInt())
                {
                    button.normalSprite = "SelectUser1";
                    // The selected pet's skill description and name replace the prompt texts set
                    // in OnShow.
                    PetManager.Singleton.GetPetSkillDescription(pet.id, out description, out detail);
                    m_skillInfo.text = description;
                    m_selectUserName.text = pet.name;
                }
                else if (PetManager.Singleton.PetsUsedInChallenge.Contains(petObj.petData.id))
                {
                    button.normalSprite = "SelectUser2";
                }
                else
                {
                    button.normalSprite = "SelectUser3";
                }
                button.pixelSnap = true;
            }
        }

        // The empty panel depends on owning no pets at all, not on the filtered list being empty.
        if (PetManager.Singleton.MyPets.Count == 0)
        {
            this.GetChildComponent<Transform>("Body").gameObject.SetActive(false);
            this.GetChildComponent<Transform>("Empty").gameObject.SetActive(true);
            this.GetChildComponent<UILabel>("EmptyInfo").text = "快去解锁新城市招募店员吧!";
        }
        else
        {
            this.GetChildComponent<Transform>("Body").gameObject.SetActive(true);
            this.GetChildComponent<Transform>("Empty").gameObject.SetActive(false);
        }


    }
}
