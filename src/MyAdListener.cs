/*
 * Turns the ad SDK's loaded, opened and closed callbacks into C# events, so callers can subscribe
 * with += instead of subclassing AdListener. Each override raises its event if a handler is
 * attached, then runs the base callback.
 */
using Android.Gms.Ads;

namespace Hyperbolic{
    public class MyAdListener : AdListener
    {
        public delegate void AdLoadedEvent();
        public delegate void AdClosedEvent();
        public delegate void AdOpenedEvent();

        /// <summary>
        /// Backing delegates for the three events; each stays null until its first handler is
        /// added.
        /// </summary>
        AdLoadedEvent adLoadedEvent;
        AdClosedEvent adClosedEvent;
        AdOpenedEvent adOpenedEvent;

        public event AdLoadedEvent AdLoaded
        {
            add { adLoadedEvent += value; }
            remove { adLoadedEvent -= value; }
        }

        public event AdClosedEvent AdClosed
        {
            add { adClosedEvent += value; }
            remove { adClosedEvent -= value; }
        }

        public event AdOpenedEvent AdOpened
        {
            add { adOpenedEvent += value; }
            remove { adOpenedEvent -= value; }
        }

        public override void OnAdLoaded()
        {
            // Invoking a null delegate would throw, so the event fires only when a handler exists.
            if (adLoadedEvent != null)
                adLoadedEvent();
            base.OnAdLoaded();
        }

        public override void OnAdClosed()
        {
            if (adClosedEvent != null)
                adClosedEvent();
            base.OnAdClosed();
        }

        public override void OnAdOpened()
        {
            if (adOpenedEvent != null)
                adOpenedEvent();
            base.OnAdOpened();
        }
    }
}
