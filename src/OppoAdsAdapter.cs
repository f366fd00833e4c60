/*
 * Ad adapter that forwards full-screen and banner requests to TalvaTraBinding, with a server flag
 * that can turn ads off per SDK name.
 */
using UnityEngine;

public class OppoAdsAdapter : AdsAdapter
{
    public OppoAdsAdapter()
        : base()
    {
    }

    public override bool DoCanPlayVideo()
    {
        // Video ads are never offered through this adapter.
        return false;
    }

    #region FULL SCREEN AD

    public override bool ShowFullScreenADStep1(FullScreenADPos pos)
    {
        // The flag key is "closeAd" followed by the SDK name, so SDK name "x" reads "closeAdx"; a
        // value of 1 suppresses the ad.
        if (ServerFlag.Instance.GetIntFlag("closeAd" + GameEnviroment.Instance.GetSDKName()) == 1)
        {
            return false;
        }
        if (HasBuyRemoveAds)
        {
            return false;
        }

        TalvaTraBinding.Instance.ShowCenterAd();

        // Returns true to tell the caller a center ad was requested; step 2 then has nothing to
        // do.
        return true;
    }

    public override void ShowFullScreenADStep2()
    {
    }
    #endregion
    #region BANNER AD
    public override void ShowBanner()
    {
        if (ServerFlag.Instance.GetIntFlag("closeAd" + GameEnviroment.Instance.GetSDKName()) == 1)
        {
            return;
        }
        if (HasBuyRemoveAds)
        {
            return;
        }

        TalvaTraBinding.Instance.ShowBanner();
    }

    public override void HideBanner()
    {
        // Unlike ShowBanner, this ignores HasBuyRemoveAds, so the hide request is still sent after
        // a remove-ads purchase.
        if (ServerFlag.Instance.GetIntFlag("closeAd" + GameEnviroment.Instance.GetSDKName()) == 1)
        {
            return;
        }

        TalvaTraBinding.Instance.HideBanner();
    }
    #endregion

}
