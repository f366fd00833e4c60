/*
 * Shows in-game item effects over the board on the game camera: a restore panel, a hammer swing
 * and a rainbow. Each is a child object activated on demand, and all of them are deactivated when
 * the window hides. UIGameBottom ignores its cancel button while this window is visible.
 */
using UnityEngine;

public class UIGameEffect : UIWindow
{
    private GameObject m_restore;
    private GameObject m_hammer;
    public Transform m_flyPoint;

    private GameObject m_rainbow;
    private PurchasedItem m_item;
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Center;
    }
    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }
    public override void OnCreate()
    {
        base.OnCreate();
        m_restore = GetChildComponent<Transform>("Restore").gameObject;
        m_flyPoint = m_restore.transform.FindComponent<Transform>("FlyPoint");

        m_hammer = GetChildComponent<Transform>("itemhammer").gameObject;
        m_rainbow = GetChildComponent<Transform>("itemrainbow").gameObject;
    }

    public void ShowRestore()
    {
        m_restore.SetActive(true);
        ShowWindow();
    }
    /// <summary>
    /// The hammer is placed at trans. For board columns with x &gt;= 6 it is mirrored and moved 153
    /// left, otherwise moved 153 right, and it is raised 60 either way; callback runs after 0.56 s.
    /// Rainbow and other items run callback at once.
    /// </summary>
    public void ShowUserItemEffect(Position gamePos, Transform trans,PurchasedItem item, System.Action callback)
    {
        m_item = item;
        ShowWindow();
        if (item == PurchasedItem.ItemInGame_Hammer)
        {
            m_hammer.transform.position = trans.position;
            m_hammer.gameObject.SetActive(true);
            if (gamePos.x >= 6)
            {
                m_hammer.transform.LocalScaleX(-1);
                m_hammer.transform.localPosition = new Vector3(m_hammer.transform.localPosition.x - 153, m_hammer.transform.localPosition.y + 60, 0);
            }
            else
            {
                m_hammer.transform.LocalScaleX(1);
                m_hammer.transform.localPosition = new Vector3(m_hammer.transform.localPosition.x + 153, m_hammer.transform.localPosition.y + 60 , 0);
            }
            Timer.AddDelayFunc(0.56f, callback);
        }
        else if (item == PurchasedItem.ItemInGame_Rainbow)
        {
            m_rainbow.transform.position = trans.position;
            m_rainbow.SetActive(true);
            callback();
        }
        else
        {
            callback();
        }
    }
    public override void OnHide()
    {
        base.OnHide();
        m_restore.gameObject.SetActive(false);
        m_hammer.gameObject.SetActive(false);
        m_rainbow.gameObject.SetActive(false);
    }

}
