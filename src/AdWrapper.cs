/*
 * Creates Google Mobile Ads interstitial ads for an ad unit ID. It also provides an extension
 * method that starts loading an ad with a default request and returns the same ad for chaining.
 */
using Android.Content;
using Android.Gms.Ads;

namespace Hyperbolic{
    public static class AdWrapper
    {
        public static InterstitialAd ConstructFullPageAdd(Context con, string UnitID)
        {
            InterstitialAd ad = new InterstitialAd(con);
            ad.AdUnitId = UnitID;
            return ad;
        }

        public static InterstitialAd CustomBuild(this InterstitialAd ad)
        {
            AdRequest.Builder builder = new AdRequest.Builder();
            ad.LoadAd(builder.Build());
            return ad;
        }
    }
}
