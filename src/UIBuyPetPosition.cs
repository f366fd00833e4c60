/*
 * Popup that unlocks a pet position, paid for either in coins or in pet points. BuyPosition picks
 * the item and opens the window, and OnShow then reads that item's price, so the item must be set
 * before the window shows. Either purchase unlocks the position, uploads the user data, closes the
 * popup and refreshes the challenge list.
 */
using UnityEngine;
using GameAnalyticsSDK.Wrapper;

public class UIBuyPetPosition : UIWindow {
	/// <summary>
	/// Coin price of m_item, set in OnShow.
	/// </summary>
	int m_price;
	/// <summary>
	/// Pet points to spend: half the coin price with integer division, so 51 gives 25.
	/// </summary>
	int m_petPoint;
	NumberDrawer m_needGoldNum;
	NumberDrawer m_needPetPoint;
	PurchasedItem m_item;
	public override void OnCreate ()
	{
		base.OnCreate ();
		m_needGoldNum = GetChildComponent<NumberDrawer>("PositionGoldNum");
		m_needPetPoint = GetChildComponent<NumberDrawer>("PositionPetPointNum");
		AddChildComponentMouseClick("CancelPositionBtn",  
		                            delegate() 
		                            {
			LoginState.Instance.ClosePopUpWindow(true);
		});
		AddChildComponentMouseClick("BuyPositionGoldBtn", OnBuyPositionGold);
		AddChildComponentMouseClick("BuyPositionPetPointBtn",  
		                            delegate() 
		                            {
			AudioController.Play("Button");
			if(GameEnviroment.Instance.EnableGA)
			{
				GA_Wrapper.AddDesignEvent("Pet:"+m_item+"_PetPoint");
				GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink,"PetPoint", m_petPoint, "Pet", m_item.ToString());
			}
			// Points are spent before the unlock and the upload, so the uploaded data holds both
			// changes.
			PetManager.Singleton.UsePetPoint(m_petPoint);
			PetManager.Singleton.UnlockPetPosition();
			CloudLoginManager.Instance.UploadUserData();
			LoginState.Instance.ClosePopUpWindow(true, false);
			UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshPetPosition();
		});	
	}
	
	public void BuyPosition(int index)
	{
		// Any index other than 1 or 2 leaves the item as None.
		m_item = PurchasedItem.None;
		if(index == 1)
		{
			m_item = PurchasedItem.Item_PetPosition1;
		}
		if(index == 2)
		{
			m_item = PurchasedItem.Item_PetPosition2;
		}
		LoginState.Instance.PopUpWindow(this);
	}
	
	public override void OnShow ()
	{		
		base.OnShow ();
		m_price = CapsConfig.GetItemPrice(m_item);
		m_petPoint = m_price / 2;
		m_needGoldNum.SetNumberRapid(m_price);
		m_needPetPoint.SetNumberRapid(m_price);
		// The pet-point button is enabled only while the user's PetPoint is at least m_price.
		if(LocalUser.Current.PetPoint < m_price)
		{
			GetChildComponent<UIButton>("BuyPositionPetPointBtn").isEnabled = false;
		}
		else
		{
			GetChildComponent<UIButton>("BuyPositionPetPointBtn").isEnabled = true;
		}
	}
	
	public override void OnHide ()
	{
		base.OnHide ();		
	}
	
	void OnBuyPositionGold()
	{
		
		// When ConsumeCoins returns false, nothing is unlocked and the coin tab of the store opens
		// instead.
		if(PaymentManager.GetInstance().ConsumeCoins(m_price))
		{
			AudioController.Play("Purchase");
			
			if(GameEnviroment.Instance.EnableGA)
			{
				GA_Wrapper.AddDesignEvent("Pet:"+m_item+"_Gold");
				GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink,"Coins", m_price, "Pet", m_item.ToString());
			}
			if(GameEnviroment.Instance.EnableTD)
			{
				TDGAItem.OnPurchase(m_item.ToString(),1,m_price);
				TDGAItem.OnUse(m_item.ToString(),1);
			}
			
			PetManager.Singleton.UnlockPetPosition();
			CloudLoginManager.Instance.UploadUserData();
			
			LoginState.Instance.ClosePopUpWindow(true, false);
			UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshPetPosition();
		}
		else //弹银币不足界面
		{
			AudioController.Play("Button");
			PaymentManager.GetInstance().CartType = "UIChallenge";
			LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
		}
	}
}
