namespace Hyperbolic
{
    /// <summary>
    /// Desktop start: the mouse stands in for the finger.
    /// </summary>
    public static class Program
    {
        static void Main()
        {
            using (HyperbolicGame game = new HyperbolicGame())
            {
                game.Components.Add(new MouseTouch(game));
                game.Run();
            }
        }
    }
}
