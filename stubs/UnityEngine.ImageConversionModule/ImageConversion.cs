// Stand-in for Unity's ImageConversion (an assembly of the same name, which the mod finds by
// reflection): reads a PNG's size from its header; decodes no pixels.
using System.Linq;

namespace UnityEngine
{
    public static class ImageConversion
    {
        private static readonly byte[] Signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// False for anything that is not a PNG; else the texture takes the width and height from
        /// the IHDR chunk that follows the signature.
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(Signature))
            {
                return false;
            }
            tex.width = ReadBigEndian(data, 16);
            tex.height = ReadBigEndian(data, 20);
            return true;
        }

        private static int ReadBigEndian(byte[] data, int offset)
        {
            return data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
        }
    }
}
