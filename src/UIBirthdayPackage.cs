/*
 * When OK is clicked, grants a fixed birthday bundle of two each of three items and 100 coins,
 * sets the GetBirthdayReward flag to 1 and shows a message listing the rewards.
 */
using UnityEngine;

public class UIBirthdayPackage : UIWindow {

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick(("OKBtn"), () =>
        {
            GameUserItemManager.Instance.AddItem(PurchasedItem.ItemAfterGame_PlusStep, 2);
            GameUserItemManager.Instance.AddItem(PurchasedItem.ItemInGame_Hammer, 2);
            GameUserItemManager.Instance.AddItem(PurchasedItem.Item_AddOneHeart, 2);
            PaymentManager.GetInstance().AddCoins(100, true);
            DB.SetInt("GetBirthdayReward", 1);
            UIMessageBox.Show("您已经获得了 +5步道具X2 无敌锤子X2 100金币 小生命X2", false, null, "UIMessageTitle");
        });
    }
}
