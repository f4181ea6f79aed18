// Stand-in for MonoGame Android's static Game.Activity, which the desktop Game lacks; the
// global using gives HyperbolicGame the simple name Activity.
global using static Hyperbolic.AndroidGame;

using Android.Content;

namespace Hyperbolic
{
    public static class AndroidGame
    {
        public static Context Activity { get; } = new Context();
    }
}
