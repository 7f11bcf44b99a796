/*
 * Paints a 300×225 RGB picture for cards without art and encodes it as a PNG: a dark border,
 * diagonal stripes in the card's cost color and a centered NO ART label. CardImage fills the pixel
 * buffer. DrawText stamps the label from the 5×7 Glyphs bitmaps through the clipping Put. Png
 * wraps the pixels in IHDR, IDAT and IEND chunks, using Adler32 for the zlib stream and a CRC-32
 * for each chunk.
 */
using System;
using System.IO;
using System.IO.Compression;
using CallersBane.Gameplay;

namespace CallersBane.Server.Host
{
    /// Placeholder card art for content cards without art of their own, painted by cost color.
    public static class PlaceholderArt
    {
        public const int Width = 300, Height = 225;

        /// <summary>
        /// Placeholder image ids are the card id plus 9000000; card 5 gets 9000005.
        /// </summary>
        public static long ImageId(long cardTypeId) => 9000000 + cardTypeId;

        public static byte[] CardImage(ResourceType? color)
        {
            byte[] top = Color(color);
            // Three bytes per pixel, row by row: pixel (x, y) starts at (y × 300 + x) × 3.
            var rgb = new byte[Width * Height * 3];
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    // The outer 6 pixels on each side get a fixed dark value. Inside, bands 18
                    // wide along x + y alternate between the full color and three quarters of it,
                    // so 96 becomes 72.
                    bool border = x < 6 || y < 6 || x >= Width - 6 || y >= Height - 6;
                    bool stripe = ((x + y) / 18) % 2 == 0;
                    int pixel = (y * Width + x) * 3;
                    for (int c = 0; c < 3; c++)
                        rgb[pixel + c] = border ? (byte)30 : stripe ? top[c] : (byte)(top[c] * 3 / 4);
                }
            DrawText(rgb, "NO ART", 7);
            return Png(rgb, Width, Height);
        }

        static byte[] Color(ResourceType? r)
        {
            switch (r)
            {
                case ResourceType.GROWTH: return new byte[] { 96, 150, 70 };
                case ResourceType.ENERGY: return new byte[] { 200, 150, 60 };
                case ResourceType.ORDER: return new byte[] { 80, 120, 180 };
                case ResourceType.DECAY: return new byte[] { 130, 80, 150 };
                default: return new byte[] { 130, 130, 130 };
            }
        }

        static void DrawText(byte[] rgb, string text, int scale)
        {
            // Each character cell is 6 × scale wide (5 glyph columns plus a gap), and the last gap
            // is dropped. For "NO ART" at scale 7 the text is 6 × 42 − 7 = 245 wide and 49 high,
            // placed at left 27, top 88. The backing box reaches 2 × scale = 14 pixels past it on
            // every side.
            int charWidth = 6 * scale, textWidth = text.Length * charWidth - scale, textHeight = 7 * scale;
            int left = (Width - textWidth) / 2, top = (Height - textHeight) / 2;
            // Dark backing so the label reads on any stripe color.
            for (int y = top - scale * 2; y < top + textHeight + scale * 2; y++)
                for (int x = left - scale * 2; x < left + textWidth + scale * 2; x++)
                    Put(rgb, x, y, 20, 20, 20);
            for (int i = 0; i < text.Length; i++)
            {
                // Characters find their glyph by their position in "NOART". The space finds none
                // and is skipped, but its cell still advances the position, which leaves a gap
                // between the words.
                int g = "NOART".IndexOf(text[i]);
                if (g < 0) continue;
                for (int row = 0; row < 7; row++)
                    for (int col = 0; col < 5; col++)
                        if (Glyphs[g][row][col] == '#')
                            for (int sy = 0; sy < scale; sy++)
                                for (int sx = 0; sx < scale; sx++)
                                    Put(rgb, left + i * charWidth + col * scale + sx, top + row * scale + sy, 255, 225, 120);
            }
        }

        /// <summary>
        /// Writes outside the picture are dropped, so a box or glyph that runs past an edge is cut
        /// off instead of indexing outside the buffer.
        /// </summary>
        static void Put(byte[] rgb, int x, int y, byte r, byte g, byte b)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height) return;
            int p = (y * Width + x) * 3;
            rgb[p] = r; rgb[p + 1] = g; rgb[p + 2] = b;
        }

        // Minimal 8-bit RGB PNG: scanline filter byte then zlib-deflated data.
        public static byte[] Png(byte[] rgb, int width, int height)
        {
            // Each scanline gets a leading filter byte. New arrays are zeroed, so every row uses
            // filter 0 and carries its pixels unchanged: 901 bytes per 300-pixel row, 202725 in
            // all.
            var raw = new byte[(width * 3 + 1) * height];
            for (int y = 0; y < height; y++) Buffer.BlockCopy(rgb, y * width * 3, raw, y * (width * 3 + 1) + 1, width * 3);
            byte[] data;
            using (var ms = new MemoryStream())
            {
                // DeflateStream writes raw deflate. leaveOpen keeps ms usable, and disposing the
                // compressor flushes its final block before ToArray.
                using (var zip = new DeflateStream(ms, CompressionMode.Compress, true)) zip.Write(raw, 0, raw.Length);
                data = ms.ToArray();
            }
            var idat = new MemoryStream();
            // Adding the zlib header in front and the big-endian Adler-32 of the uncompressed
            // bytes at the end turns the raw deflate data into the zlib stream that PNG requires
            // in IDAT.
            idat.WriteByte(0x78); idat.WriteByte(0x9C); idat.Write(data, 0, data.Length);
            WriteBE(idat, Adler32(raw));

            var png = new MemoryStream();
            // The fixed PNG file signature.
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new MemoryStream();
            WriteBE(ihdr, (uint)width); WriteBE(ihdr, (uint)height);
            ihdr.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5); // 8-bit, RGB, standard compression/filter/interlace
            Chunk(png, "IHDR", ihdr.ToArray());
            Chunk(png, "IDAT", idat.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        /// <summary>
        /// A chunk is its big-endian data length, four ASCII type bytes, the data, and then a
        /// CRC-32 computed over type and data but not the length.
        /// </summary>
        static void Chunk(Stream s, string type, byte[] data)
        {
            WriteBE(s, (uint)data.Length);
            byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(t, 0, 4); s.Write(data, 0, data.Length);
            var crc = new java.util.zip.CRC32();
            crc.Update(t);
            crc.Update(data);
            WriteBE(s, (uint)crc.GetValue());
        }

        static void WriteBE(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        /// <summary>
        /// Adler-32 as zlib defines it: a starts at 1 and b at 0, both kept modulo 65521, then
        /// packed as b in the high half and a in the low half.
        /// </summary>
        static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (byte x in data) { a = (a + x) % 65521; b = (b + a) % 65521; }
            return (b << 16) | a;
        }

        static readonly string[][] Glyphs = new[]
        {
            new[] { "#...#", "##..#", "#.#.#", "#..##", "#...#", "#...#", "#...#" }, // N
            new[] { ".###.", "#...#", "#...#", "#...#", "#...#", "#...#", ".###." }, // O
            new[] { ".###.", "#...#", "#...#", "#####", "#...#", "#...#", "#...#" }, // A
            new[] { "####.", "#...#", "#...#", "####.", "#.#..", "#..#.", "#...#" }, // R
            new[] { "#####", "..#..", "..#..", "..#..", "..#..", "..#..", "..#.." }  // T
        };
    }
}
