/*
 * Wraps the SDK singleton for game code. The constructor starts initialisation, and the success
 * callback records the user, the ads setting and the exit setting in properties that only this
 * class can set. The remaining methods forward ad and exit requests straight to the SDK.
 */
using com.apptutti.sdk;

public class ApptuttiSystem
{
    public bool Initialized { get; private set; }
    public UserInfo UserInfo { get; private set; }
    public bool AdsEnabled { get; private set; }
    public bool ExitRequired { get; private set; }

    public ApptuttiSystem() 
    {
        // These defaults apply until the init callback runs, and they stay in force if
        // initialisation fails.
        AdsEnabled = true;
        ExitRequired = false;
        ApptuttiSDK.GetInstance().Init(new IInitListener(userInfo => 
        {
            UserInfo = userInfo;
            Initialized = true;
            AdsEnabled = ApptuttiSDK.GetInstance().IsAdsEnabled();
            ExitRequired = ApptuttiSDK.GetInstance().ShouldUseSDKExit();
            UnityEngine.Debug.Log("AdsEnabled: " + AdsEnabled);
        }, message => 
        {
            UnityEngine.Debug.Log(message);
        }));
    }

    public void BannerAd()
    {
        ApptuttiSDK.GetInstance().BannerAd();
    }

    public void InterstitialAd()
    {
        ApptuttiSDK.GetInstance().InterstitialAd();
    }

    public void VideoAd(IAdsListener listener)
    {
        ApptuttiSDK.GetInstance().RewardedVideoAd(listener);
    }

    public void Exit()
    {
        ApptuttiSDK.GetInstance().Exit();
    }
}
