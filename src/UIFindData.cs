/*
 * Recovery dialog for lost save data. ShowFindData stores a gold amount and per-item counts, then
 * pops the window up. OK grants them to the player, marks the cloud user with FindLoseData and
 * uploads it behind a 30-second wait screen.
 */
using Newtonsoft.Json.Linq;

public class UIFindData : UIWindow
{
    private int m_gold;
    private int[] m_items;
    private bool m_granted;

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("OKBtn", delegate
        {
            UIButton button = GetChildComponent<UIButton>("OKBtn");
            // Disabled while uploading; it is enabled again only when the upload fails, and a retry
            // then only uploads again.
            button.isEnabled = false;
            UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWait(30f, "正在连接服务器", null, null);
            // m_granted makes the grant happen once per ShowFindData: if the first upload fails
            // and OK is pressed again, the coins and items are not added a second time.
            if (!m_granted)
            {
                m_granted = true;
                if (m_gold > 0)
                    PaymentManager.GetInstance().AddCoins(m_gold, true);
                // 100 coins are added besides m_gold.
                PaymentManager.GetInstance().AddCoins(100, true);
                // The index in m_items is the item id: for example {0, 2} adds 2 of PurchasedItem
                // 1, and zero or negative counts are skipped.
                for (int i = 0; i < m_items.Length; i++)
                {
                    if (m_items[i] > 0)
                        GameUserItemManager.Instance.AddItem((PurchasedItem)i, m_items[i]);
                }
            }
            CloudLoginManager.Instance.CurrentUser["FindLoseData"] = 1;

            CloudLoginManager.Instance.UploadUserData(delegate
            {
                UIMessageBox.Show("数据恢复成功!", false);
                UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
            },
            delegate
            {
                UIMessageBox.Show("数据恢复失败,请点击按钮重试", true);
                UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
                button.isEnabled = true;
            });
        });
    }

    public void ShowFindData(int gold, int[] items)
    {
        m_gold = gold;
        m_items = items;
        m_granted = false;
        LoginState.Instance.PopUpWindow(this);
    }
}
