// Stand-in for Android's Android.Content.Context, which the desktop framework has no use for:
// the ad stand-in only needs something to be built from.
namespace Android.Content
{
    public class Context
    {
    }
}
