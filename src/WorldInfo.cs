/*
 * Plain data describing one world: its number, name and background name.
 */
namespace Hyperbolic
{
    public class WorldInfo
    {
        public int Number { get; set; }
        public string Name { get; set; }
        public string BackgroundName { get; set; }
    }
}
