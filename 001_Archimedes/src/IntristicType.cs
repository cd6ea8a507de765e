/*
 * Lists eight numeric element types, with Byte signed and UByte unsigned.
 */
namespace Archimedes
{
    public enum IntristicType
    {
        UByte,
        UShort,
        UInt,
        Float,
        Double,
        Byte,
        Short,
        Int
    }
}
