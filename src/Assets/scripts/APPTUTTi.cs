/*
 * Sends SDK setup and purchase reports from C# to native functions linked into the player binary,
 * which is what the "__Internal" import name means. All calls go through one lazily created
 * component that survives scene loads. initSDK hands the three IDs to the three native init
 * functions, and payMentSuccess reports one order to every native payment function. Each private
 * wrapper passes its arguments unchanged to one native function.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class APPTUTTi : MonoBehaviour
{
    private static APPTUTTi instance;

    [DllImport("__Internal")]
    private static extern void m_initDataEye(string appid);

    [DllImport("__Internal")]
    private static extern void m_DataEyepayment(string orderId, double currencyAmount);

    [DllImport("__Internal")]
    private static extern void m_initUMeng(string appkey);

    [DllImport("__Internal")]
    private static extern void m_Umentpayment(double currencyAmount);

    [DllImport("__Internal")]
    private static extern void m_initTalkingData(string appid);

    [DllImport("__Internal")]
    private static extern void m_onChargeRequst(string orderId, double currencyAmount);

    [DllImport("__Internal")]
    private static extern void m_onChargeSuccess(string orderId);

    public static APPTUTTi getInstance()
    {
        // Unity's bool conversion treats a destroyed component as false, so a destroyed instance
        // is rebuilt here as well as a missing one.
        if (!instance)
        {
            var obj = new GameObject("APPTUTTiData-v1.0");
            // Keeps the holder object alive across scene loads; without it a scene change would
            // destroy the instance and the next getInstance would build another.
            DontDestroyOnLoad(obj);

            instance = obj.AddComponent<APPTUTTi>();
        }

        return instance;
    }

    void initWithAppIdAndChannelId(string appId)
    {
        m_initDataEye(appId);
    }

    void paymentSuccess(string orderId, double currencyAmount)
    {
        m_DataEyepayment(orderId, currencyAmount);
    }

    void initUMengSDK(string appkey)
    {
        m_initUMeng(appkey);
    }

    void payMent(double currencyAmount)
    {
        m_Umentpayment(currencyAmount);
    }

    void initTalkingDataSDK(string appid)
    {
        m_initTalkingData(appid);
    }

    void pay_onChargeRequst(string orderid, double currencyAmount)
    {
        m_onChargeRequst(orderid, currencyAmount);
    }

    void pay_onChargeSuccess(string orderid)
    {
        m_onChargeSuccess(orderid);
    }

    /// <summary>
    /// Runs the init calls in this order: the first ID, then the second, then the third. Each
    /// argument goes to a different native init function, so swapped arguments reach the wrong
    /// function.
    /// </summary>
    public void initSDK(string DataEyeAPPID, string TalkingDataAPPID, string UMengAPPID)
    {
        initWithAppIdAndChannelId(DataEyeAPPID);
        initTalkingDataSDK(TalkingDataAPPID);
        initUMengSDK(UMengAPPID);
    }

    public void payMentSuccess(string orderid, double currencyAmount)
    {
        // Only a null order ID is rejected; an empty string still goes to every native call.
        if (orderid != null)
        {
            // The charge request is reported before the success for the same order.
            pay_onChargeRequst(orderid, currencyAmount);
            onChargeSuccess(orderid, currencyAmount);
        }
        else
        {
            Debug.Log("订单号为空");
        }
    }

    /// <summary>
    /// The order ID reaches m_onChargeSuccess, the order and amount reach m_DataEyepayment, and
    /// only the amount reaches m_Umentpayment.
    /// </summary>
    void onChargeSuccess(string orderid, double currencyAmount)
    {
        pay_onChargeSuccess(orderid);
        paymentSuccess(orderid, currencyAmount);
        payMent(currencyAmount);
    }
}
