/*
 * Engine blend equations; TKExtensions maps each to OpenTK's BlendEquationMode.
 */
namespace Archimedes.Rendering
{
    public enum BlendEquation
    {
        FuncAdd,
        FuncSub,
        FuncReverseSub
    }
}
