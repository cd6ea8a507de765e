/*
 * Holds an integer width and height, and compares and hashes by both values rather than by
 * identity.
 */
namespace Archimedes.Math
{
    public struct Size2
    {
        public int Width;
        public int Height;

        public Size2(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public static bool operator ==(Size2 sizeA, Size2 sizeB)
        {
            return sizeA.Width == sizeB.Width && sizeA.Height == sizeB.Height;
        }

        public static bool operator !=(Size2 sizeA, Size2 sizeB)
        {
            return !(sizeA == sizeB);
        }

        public bool Equals(Size2 other)
        {
            return Width == other.Width && Height == other.Height;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is Size2 && Equals((Size2)obj);
        }

        public override int GetHashCode()
        {
            // Multiplying Width by 397 before the XOR keeps swapped sizes apart: 2x3 gives 794 ^ 3
            // = 793, while 3x2 gives 1191 ^ 2 = 1189.
            return Width*397 ^ Height;
        }
    }
}
