// Stand-in for Google Mobile Ads' Android.Gms.Ads.AdListener: the callbacks an ad reports to.
namespace Android.Gms.Ads
{
    public class AdListener
    {
        public virtual void OnAdLoaded()
        {
        }

        public virtual void OnAdClosed()
        {
        }

        public virtual void OnAdOpened()
        {
        }
    }
}
