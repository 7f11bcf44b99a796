/*
 * Computes a CRC-32 step by step across Update calls, using a 256-entry table built once for the
 * type.
 */
namespace java.util.zip
{
    /// <summary>
    /// Standard reflected CRC-32 (poly 0xEDB88320).
    /// </summary>
    public sealed class CRC32
    {
        static readonly uint[] Table = MakeTable();

        static uint[] MakeTable()
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                // Shifts the byte right eight times, folding in the polynomial whenever the
                // dropped bit is 1.
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[i] = c;
            }
            return t;
        }

        uint crc;
        public void Update(byte[] b) { Update(b, 0, b.Length); }

        public void Update(byte[] b, int off, int len)
        {
            // Storing the complement lets zero be the start state, so Reset and a new instance
            // begin fresh.
            uint c = ~crc;
            for (int i = off; i < off + len; i++) c = Table[(c ^ b[i]) & 0xFF] ^ (c >> 8);
            crc = ~c;
        }
        public long GetValue() { return crc; } // CRC32.getValue is an unsigned 32-bit value returned as a long.
        public void Reset() { crc = 0; }
    }
}
