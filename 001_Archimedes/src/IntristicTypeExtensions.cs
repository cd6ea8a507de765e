/*
 * Maps IntristicType values to their sizes in bytes, and maps CLR numeric types back to
 * IntristicType. Size returns 1, 2, 4 or 8 and throws InvalidEnumArgumentException for any value
 * outside the enum. FindIntristicType compares against eight primitive types by exact Type
 * equality and throws InvalidOperationException for all others, such as long, bool or an enum
 * type. The naming is crossed: byte maps to UByte, while sbyte maps to Byte.
 */
using System;
using System.ComponentModel;

namespace Archimedes
{
    public static class IntristicTypeExtensions {
        /// <summary>
        /// Float shares the 4-byte group with Int and UInt, and Double is the only 8-byte case.
        /// </summary>
        public static int Size(this IntristicType type)
        {
            var result = 0;
            switch (type)
            {
                case IntristicType.Byte:
                case IntristicType.UByte:
                    result = 1;
                    break;
                case IntristicType.Short:
                case IntristicType.UShort:
                    result = 2;
                    break;
                case IntristicType.Float:
                case IntristicType.Int:
                case IntristicType.UInt:
                    result = 4;
                    break;
                case IntristicType.Double:
                    result = 8;
                    break;
                default:
                    throw new InvalidEnumArgumentException("type", (int) type, typeof (IntristicType));
            }
            return result;
        }
    }

    public static class IntristicTypeHelper
    {
        public static IntristicType FindIntristicType(Type type)
        {
            if (type == typeof(float))
                return IntristicType.Float;

            if (type == typeof(double))
                return IntristicType.Double;

            if (type == typeof(byte))
                return IntristicType.UByte;

            if (type == typeof(sbyte))
                return IntristicType.Byte;

            if (type == typeof(ushort))
                return IntristicType.UShort;

            if (type == typeof(short))
                return IntristicType.Short;

            if (type == typeof(uint))
                return IntristicType.UInt;

            if (type == typeof(int))
                return IntristicType.Int;

            throw new InvalidOperationException("Invalid type.");
        }
    }
}
