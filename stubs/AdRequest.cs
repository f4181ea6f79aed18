// Stand-in for Google Mobile Ads' Android.Gms.Ads.AdRequest and its Builder.
namespace Android.Gms.Ads
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }
}
