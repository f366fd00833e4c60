/*
 * Phone-payment window with fields for phone number, SMS code, countdown, code and pay buttons.
 */
using UnityEngine;

public class UIPhonePay : UIWindow
{
    UIInput m_phoneNumber;
    UIInput m_smsCode;
    UILabel m_title;
    UILabel m_countDown;
    float m_lastGetCodeTime;
    UIButton m_getCodeBtn;
    UILabel m_payMsg;
    UIButton m_payBtn;

    public UIPhonePay()
    {
    }
}
