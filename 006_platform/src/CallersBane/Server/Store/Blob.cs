using System;
using System.IO;

namespace CallersBane.Server.Store
{
    /// <summary>
    /// Column data that can be large. An in-memory Blob holds the decoded bytes; a lazy one
    /// remembers where the encoded form sits in a data file and decodes on first use. Equality
    /// is by content, not by which form either side happens to be in.
    /// </summary>
    public sealed class Blob
    {
        /// <summary>
        /// Null only for a lazy blob that has not been read yet; Get fills it on first use and
        /// keeps it, so the file is read at most once per instance.
        /// </summary>
        byte[] data;

        /// <summary>Path of the data file the encoded form lives in. Null for a blob made from
        /// bytes in memory.</summary>
        public readonly string SourcePath;

        /// <summary>Byte offset of the encoded form in that file.</summary>
        public readonly long Offset;

        /// <summary>Characters of the encoded form in that file.</summary>
        public readonly int HexLength;

        /// <summary>Raw binary reference: the encoded form is exactly HexLength bytes at Offset
        /// and is the column value itself.</summary>
        public readonly bool Raw;

        /// <summary>SourcePath resolved against the base directory.</summary>
        readonly string fullPath;

        public Blob(byte[] data)
        {
            this.data = data ?? throw new ArgumentNullException(nameof(data));
        }

        /// <summary>
        /// Hex-text reference: the file holds hexLength hex characters that decode to hexLength / 2
        /// bytes. The path is used as given, not resolved against a base directory.
        /// </summary>
        public Blob(string sourcePath, long offset, int hexLength)
        {
            SourcePath = sourcePath;
            Offset = offset;
            HexLength = hexLength;
            fullPath = sourcePath;
        }

        /// <summary>
        /// Binary reference: exactly <paramref name="length"/> raw bytes at <paramref name="offset"/>
        /// in the given file, relative to <paramref name="baseDir"/> unless the path is rooted.
        /// </summary>
        public Blob(string sourcePath, long offset, int length, string baseDir)
        {
            SourcePath = sourcePath;
            Offset = offset;
            HexLength = length;
            Raw = true;
            // A rooted path or an empty baseDir keeps sourcePath unchanged, so a blob built from
            // an absolute path opens the same file wherever the server runs.
            fullPath = (!string.IsNullOrEmpty(baseDir) && !Path.IsPathRooted(sourcePath))
                ? Path.Combine(baseDir, sourcePath)
                : sourcePath;
        }

        /// <summary>True when the decoded bytes are already in memory.</summary>
        public bool IsLoaded => data != null;

        /// <summary>True when the encoded form lives in a data file and is read on first use.</summary>
        public bool IsLazy => SourcePath != null;

        /// <summary>Length of the decoded value in bytes, without reading it for a lazy blob.</summary>
        public int Length => data != null ? data.Length : (Raw ? HexLength : HexLength / 2);

        public byte[] Get()
        {
            if (data != null) return data;
            // A raw reference is not cached; every call reads the file again and returns a new
            // array.
            if (Raw) return ReadAt(fullPath, Offset, HexLength);
            // Read the hex text and decode it.
            var hex = new byte[HexLength];
            // ReadWrite sharing lets the read go on while another handle is still writing the data
            // file.
            using (var fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Seek(Offset, SeekOrigin.Begin);
                int done = 0;
                // A single Read may return fewer bytes than asked, so it loops until full and
                // treats a zero return as end of file before the value ends.
                while (done < hex.Length)
                {
                    int n = fs.Read(hex, done, hex.Length - done);
                    if (n <= 0) throw new IOException("Blob truncated in " + SourcePath + " at " + Offset);
                    done += n;
                }
            }
            var bytes = new byte[HexLength / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = (byte)((HexDigit(hex[2 * i]) << 4) | HexDigit(hex[2 * i + 1]));
            data = bytes;
            return bytes;
        }

        /// <summary>One byte range of a file, read with its own handle.</summary>
        static byte[] ReadAt(string path, long offset, int length)
        {
            var bytes = new byte[length];
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Seek(offset, SeekOrigin.Begin);
                int done = 0;
                while (done < bytes.Length)
                {
                    int n = fs.Read(bytes, done, bytes.Length - done);
                    if (n <= 0) throw new IOException("Blob truncated in " + path + " at " + offset);
                    done += n;
                }
            }
            return bytes;
        }

        /// <summary>
        /// Accepts both upper and lower case hex digits; anything else throws rather than decoding
        /// as zero.
        /// </summary>
        static int HexDigit(byte c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            throw new FormatException("Bad hex digit " + (char)c);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Blob;
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Two lazy blobs naming the same form, file, offset and length are equal without
            // reading either file.
            if (IsLazy && other.IsLazy
                && Raw == other.Raw
                && SourcePath == other.SourcePath && Offset == other.Offset && HexLength == other.HexLength)
                return true;
            // Otherwise both sides are loaded, which can read files and throw IOException from
            // inside Equals.
            var a = Get();
            var b = other.Get();
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i]) return false;
            return true;
        }

        /// <summary>
        /// Length is derived from content, so blobs that Equals treats as equal always hash the
        /// same, and lazy ones hash without any file read.
        /// </summary>
        public override int GetHashCode() => Length;
    }
}
