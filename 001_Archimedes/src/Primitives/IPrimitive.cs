/*
 * A drawable shape exposing a single parameterless Draw call.
 */
namespace Archimedes.Primitives
{
    public interface IPrimitive
    {
        void Draw();
    }
}
