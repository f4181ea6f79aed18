// Stand-in for Google Mobile Ads' Android.Gms.Ads.InterstitialAd. There is no ad service here:
// loading always succeeds, and showing writes one line naming the ad unit.
using System;
using Android.Content;

namespace Android.Gms.Ads
{
    public class InterstitialAd
    {
        public string AdUnitId { get; set; }

        public AdListener AdListener { get; set; }

        public bool IsLoaded { get; private set; }

        public InterstitialAd(Context context)
        {
        }

        public void LoadAd(AdRequest request)
        {
            IsLoaded = true;
            if (AdListener != null)
                AdListener.OnAdLoaded();
        }

        public void Show()
        {
            Console.WriteLine("Interstitial ad shown: " + AdUnitId);
            if (AdListener != null)
            {
                AdListener.OnAdOpened();
                AdListener.OnAdClosed();
            }
        }
    }
}
