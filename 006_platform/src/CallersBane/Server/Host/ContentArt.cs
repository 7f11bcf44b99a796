using System;
using System.IO;
using System.Security.Cryptography;

namespace CallersBane.Server.Host
{
    /// <summary>
    /// Card and deck images from a content directory: where each source's PNG lives, the id an
    /// image gets under its card type, and the hash the catalogue carries for it.
    /// </summary>
    public static class ContentArt
    {
        /// <summary>Distinct image slots under one card type.</summary>
        public const int Slots = 100;

        /// <summary>First card type id for content cards.</summary>
        public const long FirstCardId = 9000L;

        /// <summary>The PNG for a source name in the content directory, or null when there is none.</summary>
        public static string FileFor(string contentDir, string source)
        {
            // The source's own extension is replaced, so "cards/imp.jpg" looks for
            // "cards/imp.png".
            string file = Path.ChangeExtension(Path.Combine(contentDir, source), ".png");
            return File.Exists(file) ? file : null;
        }

        /// <summary>
        /// An image id under a card type: the type times <see cref="Slots"/> plus a slot taken
        /// from the image's MD5.
        /// </summary>
        public static long ImageId(long cardTypeId, byte[] png)
        {
            byte[] md5 = Md5(png);
            // The slot is the first four MD5 bytes read as a little-endian uint, mod 100, so it
            // lies in 0 to 99; type 9001 gives ids 900100 to 900199. Two images of one type can
            // land in the same slot.
            return cardTypeId * Slots + BitConverter.ToUInt32(md5, 0) % (uint)Slots;
        }

        /// <summary>The catalogue's md5 column for an image: lowercase hex without leading zeros.</summary>
        public static string Hash(byte[] png) => ToHex(Md5(png)).TrimStart('0') is { Length: > 0 } hex ? hex : "0";

        static string ToHex(byte[] data) => BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();

        static byte[] Md5(byte[] data)
        {
            using (var md5 = MD5.Create()) return md5.ComputeHash(data);
        }
    }
}
