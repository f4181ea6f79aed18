/*
 * Marks a pickup sprite and reports whether it has been taken.
 */
namespace Hyperbolic
{
    public interface ICollectable
    {
        bool Collected { get; }
    }
}
