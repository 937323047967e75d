/*
 * Demo scene script for the SDK. Awake starts SDK initialisation, and the success callback stores
 * the user and sets the initialized flag. Start loads the saved gold count. If initialisation has
 * already finished by then, Start checks ads, queries owned purchases and consumes each one. Every
 * purchase, query or rewarded video credits gold through IncreaseGolds, which also saves the new
 * total in PlayerPrefs.
 */
using com.apptutti.sdk;
using UnityEngine;
using UnityEngine.UI;

public class ApptuttiSDKDemo : MonoBehaviour
{
    /// <summary>
    /// Set only by the Init success callback. Start reads it once, so setup is skipped when the
    /// callback comes after Start.
    /// </summary>
    private bool initialized;
    private bool adsEnabled;

    /// <summary>
    /// Null until initialisation succeeds. The query and pay calls read userInfo.userId from it.
    /// </summary>
    private UserInfo userInfo;

    public Button interstitialAdButton;
    public Button videoAdButton;

    public int goldNum;
    public Text goldText;

    void Awake()
    {
        // Keeps the demo object, and the callbacks that refer to it, alive across scene loads.
        DontDestroyOnLoad(this.gameObject);

        ApptuttiSDK.GetInstance().Init(new IInitListener(userInfo => {
                this.userInfo = userInfo;
                this.initialized = true;
            }, message => Debug.Log(message)));

    }

    // Start is called before the first frame update
    void Start()
    {
        // Reads the total saved under "Golds" by IncreaseGolds, or 0 on first run.
        goldNum = PlayerPrefs.GetInt("Golds", 0);
        goldText.text = "Golds: " + goldNum;

        if (initialized)
        {
            adsEnabled = ApptuttiSDK.GetInstance().IsAdsEnabled();

            // Pending purchases are consumed here so that items bought earlier are delivered at
            // startup.
            ApptuttiSDK.GetInstance().QueryInventory(userInfo.userId,
                new IQueryListener(
                    purchaseInfos => {
                        foreach (PurchaseInfo purchaseInfo in purchaseInfos)
                        {
                            // Gold is credited only inside the consume success callback, and only
                            // for the "100golds" product. Other products are consumed but give
                            // nothing.
                            ApptuttiSDK.GetInstance().ConsumePurchase(purchaseInfo,
                                new IConsumeListener(() => {
                                    if (purchaseInfo.productId.Equals("100golds"))
                                    {
                                        IncreaseGolds(100, "query");
                                        Debug.Log("[AfterQuery] Consume success, deliver one gold to player!");
                                    }
                                }, message => Debug.Log(message)));
                        }
                    }, message => Debug.Log(message)));
            HandleAds();
        }
        else
        {
            Debug.Log("Not initialized.");
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.Log("Escape key was pressed.");

            // The SDK decides whether its own exit flow handles Escape. Otherwise the press is
            // only logged and the game keeps running.
            if (ApptuttiSDK.GetInstance().ShouldUseSDKExit())
            {
                ApptuttiSDK.GetInstance().Exit();
            }
            else
            {
                Debug.Log("Game exit");
            }
        }
    }

    public void BuyOneGold()
    {
        Debug.Log("BuyOneGold");
        // Pay and then consume the same order. The 100 gold is added only after the consume
        // succeeds, and a failed consume only logs.
        ApptuttiSDK.GetInstance().Pay("100golds", userInfo.userId, new IPayListener(payResult => {
                Debug.Log("onPaid");
                ApptuttiSDK.GetInstance().ConsumePurchase(payResult.productId, payResult.cpOrderId, new IConsumeListener(() => {
                        Debug.Log("onConsumed");
                        IncreaseGolds(100, "paid");
                        Debug.Log("Consume success, deliver one hundred gold to player!");
                    }, message => Debug.Log("Failed to consume => " + message)));
            }, message => Debug.Log(message)));
    }

    public void HandleAds()
    {
        // With ads on, a banner is requested. With ads off, both ad buttons are hidden so their
        // handlers can't be pressed.
        if (adsEnabled)
        {
            ApptuttiSDK.GetInstance().BannerAd();
        }
        else
        {
            Debug.Log("Ads is not enabled");
            interstitialAdButton.gameObject.SetActive(false);
            videoAdButton.gameObject.SetActive(false);
        }
    }

    public void InterstitialAd()
    {
        ApptuttiSDK.GetInstance().InterstitialAd();
    }

    public void VideoAd()
    {
        // The first callback runs when the ad loads and only logs. The second credits 10 gold.
        ApptuttiSDK.GetInstance().RewardedVideoAd(new IAdsListener(() => {
                Debug.Log("onAdsLoad");
            }, () => {
                IncreaseGolds(10, "video complete");
        }));
    }

    void IncreaseGolds(int num, string reason)
    {
        // Example: 50 gold plus a paid 100 gives 150. The label then shows "Golds: 150, Reason:
        // paid", and 150 is saved under "Golds".
        goldNum = goldNum + num;
        goldText.text = "Golds: " + goldNum + ", Reason: " + reason;
        PlayerPrefs.SetInt("Golds", goldNum);
    }
}
