/*
 * Gathers items and gold granted by the game into one window of up to eight slots, then shows
 * them. Callers fill slots with the static AppendItem and AppendGold and then call ShowItems to
 * pop the window. The static methods create the window when no instance has been recorded yet, and
 * OnCreate records it. OK plays the fly animations, credits the gold and closes the window, and
 * OnHide clears every collection and counter and runs the callback given to ShowItems.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UINewItem : UIWindow {
	Transform m_goldFrom;
	Transform m_goldTo;
	List<Transform> m_items = new List<Transform>();
	/// <summary>
	/// Amount per granted item. m_itemIndexMap holds each item's slot, and m_froms holds the slot
	/// transforms in the order the items first arrived, used as fly start points.
	/// </summary>
	Dictionary<PurchasedItem, int> m_getItemMap = new Dictionary<PurchasedItem, int>();
	Dictionary<PurchasedItem, int> m_itemIndexMap = new Dictionary<PurchasedItem, int>();
	List<Transform> m_froms = new List<Transform>();
	static UINewItem m_instance = null;
	int m_addGold = 0;
	/// <summary>
	/// Next unused slot among the eight; the gold and each distinct item take one slot each.
	/// </summary>
	int m_freeIndex = 0;
	int m_goldIndex = 0;
	System.Action m_callback;
	UIButton m_okBtn;

	public UINewItem()
	{

	}

	override public void OnCreate()
	{
		m_instance = this;
		base.OnCreate();
		m_okBtn = GetChildComponent<UIButton>("OKBtn");
		AddChildComponentMouseClick("OKBtn", OnBack);

		for (int i = 0; i < 8; i++) 
		{
			m_items.Add(GetChildComponent<Transform>("Item" + (i + 1)));
		}
	}

	public void OnBack()
	{
		m_okBtn.isEnabled = false;
        // Captured now because OnHide zeroes m_addGold and clears m_getItemMap before the delayed
        // callbacks run.
        int creditGold = m_addGold;
        bool hasItems = m_getItemMap.Count > 0;
		if (m_getItemMap.Count > 0)
		{
			// With items, the window closes 0.3 seconds after the fly animation ends; without
			// items, it closes after one second below.
			HudManager.Instance.PlayFlyItems(m_getItemMap.Keys.ToList(), m_froms, m_getItemMap.Values.ToList(), delegate() {
                
                Timer.AddDelayFunc(0.3f, delegate
                {
                    Match3Application.Singleton.mCurGameState.ClosePopUpWindow(true, false);
                });
                
			});

            
		}

		HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, m_goldFrom, m_addGold);
        Timer.AddDelayFunc(0.5f, delegate {
            // Adds back the gold that AppendGold subtracted, half a second after the gold fly
            // effect starts.
            LocalUser.Current.Coins += creditGold;
        });
        if (!hasItems)
        {
            Timer.AddDelayFunc(1f, delegate
            {
                Match3Application.Singleton.mCurGameState.ClosePopUpWindow(true, false);
            });
        }
	}

	/// <summary>
	/// Adds gold to the pending total. The first positive amount takes the next free slot and later
	/// calls reuse that slot. Example: after one item takes slot 0, AppendGold(50) takes slot 1,
	/// and AppendGold(30) then shows x80 there.
	/// </summary>
	public static void AppendGold(int goldNum)
	{
        if (m_instance == null)
        {
			UIWindowManager.Singleton.CreateWindow<UINewItem> ();
        }
        // Taken off the balance now; OnBack adds the whole total back.
        LocalUser.Current.Coins -= goldNum;
		if (m_instance.m_addGold == 0 && goldNum > 0)
		{
			m_instance.m_goldIndex = m_instance.m_freeIndex;
			m_instance.m_goldFrom = m_instance.m_items[m_instance.m_goldIndex];
            m_instance.m_freeIndex++;
		}
        m_instance.m_addGold += goldNum;
		UISprite icon = m_instance.m_items[m_instance.m_goldIndex].GetComponent<UISprite>();
		UILabel itemNum = UIToolkits.FindComponent<UILabel>(icon.transform, "ItemNum");
		icon.spriteName = "ItemGold";
		// Shows the accumulated total, as a repeated item does.
		itemNum.text = "x" + m_instance.m_addGold;
	}

	/// <summary>
	/// A repeated item adds to the count in its existing slot; a new item takes the next free slot
	/// and appends that slot as its fly start point.
	/// </summary>
	public static void AppendItem(PurchasedItem item, int num)
	{

		if (m_instance == null)
			UIWindowManager.Singleton.CreateWindow<UINewItem> ();
		if (m_instance.m_getItemMap.ContainsKey(item))
		{
			m_instance.m_getItemMap[item] += num;
		}
		else
		{
            m_instance.m_getItemMap.Add(item, num);
            m_instance.m_itemIndexMap.Add(item, m_instance.m_freeIndex);
            m_instance.m_froms.Add(m_instance.m_items[m_instance.m_freeIndex]);
            m_instance.m_freeIndex++;
		}
		UISprite icon = m_instance.m_items[m_instance.m_itemIndexMap[item]].GetComponent<UISprite>();
		UILabel itemNum = UIToolkits.FindComponent<UILabel>(icon.transform, "ItemNum");
		icon.spriteName = item.ToString();
		itemNum.text = "x" + m_instance.m_getItemMap[item];
	}

	public override void OnHide()
	{
		base.OnHide();
		m_instance.m_froms.Clear();
		m_instance.m_goldFrom = null;
		m_instance.m_itemIndexMap.Clear();
		m_instance.m_addGold = 0;
		m_instance.m_freeIndex = 0;
		m_instance.m_getItemMap.Clear();
		if (m_callback != null)
			m_callback();
		m_callback = null;
	}

	/// <summary>
	/// Shows the slots filled so far and hides the rest, re-enables OK after OnBack disabled it,
	/// and pops the window; OnHide runs the callback once.
	/// </summary>
	public static void ShowItems(System.Action callback = null)
	{
        if (m_instance == null)
            UIWindowManager.Singleton.CreateWindow<UINewItem> ();
		m_instance.m_callback = callback;
		for (int i = 0; i < 8; i++) 
		{
			m_instance.m_items[i].gameObject.SetActive(i < m_instance.m_freeIndex);
		}
		m_instance.m_okBtn.isEnabled = true;
		Match3Application.Singleton.mCurGameState.PopUpWindow(m_instance);
	}
}
