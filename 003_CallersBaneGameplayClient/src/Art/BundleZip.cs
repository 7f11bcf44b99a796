using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CallersBane.Gameplay.Client.Art
{
	/// <summary>
	/// Reads a bundle zip (stored or deflated entries, no encryption) by
	/// walking its whole central directory, entry by entry.
	/// </summary>
	public static class BundleZip
	{
		public const string SpritesFile = "sprites.png";
		public const string AtlasFile = "spritespos.bytes";
		public const string AnimsFile = "anims.bytes";

		/// <summary>
		/// Entry name to content.
		/// </summary>
		public static Dictionary<string, byte[]> Read(byte[] zip)
		{
			// The end-of-central-directory record: last one within 64 KiB of
			// the end (a comment can push it back).
			int eocd = -1;
			// The record is 22 bytes, so the scan starts 22 from the end and goes back at most the
			// 65535 bytes a zip comment can take.
			for (int i = zip.Length - 22; i >= 0 && i >= zip.Length - 22 - 65535; i--)
			{
				if (U32(zip, i) == 0x06054B50)
				{
					eocd = i;
					break;
				}
			}
			if (eocd < 0)
				throw new InvalidDataException("zip has no central directory (truncated?)");

			// Offset 10 holds the total entry count and offset 16 the central directory's start; a
			// count above the real entries fails the signature check below.
			var count = U16(zip, eocd + 10);
			var dir = (int)U32(zip, eocd + 16);
			var output = new Dictionary<string, byte[]>();
			for (int e = 0; e < count; e++)
			{
				// Each central entry has a 46-byte fixed part before its name.
				if (dir + 46 > zip.Length || U32(zip, dir) != 0x02014B50)
					throw new InvalidDataException("bad zip central directory entry");
				var method = U16(zip, dir + 10);
				var compressedSize = (int)U32(zip, dir + 20);
				var size = (int)U32(zip, dir + 24);
				var nameLen = U16(zip, dir + 28);
				var extraLen = U16(zip, dir + 30);
				var commentLen = U16(zip, dir + 32);
				var headerOffset = (int)U32(zip, dir + 42);

				var name = Encoding.UTF8.GetString(zip, dir + 46, nameLen);
				// The local header's fixed part is 30 bytes; its name and extra lengths sit at
				// offsets 26 and 28.
				if (headerOffset + 30 > zip.Length || U32(zip, headerOffset) != 0x04034B50)
					throw new InvalidDataException("bad zip local header for " + name);
				// The local header repeats name and extra lengths; trust that,
				// not the central directory's (they can differ).
				var start =
					headerOffset + 30 + U16(zip, headerOffset + 26) + U16(zip, headerOffset + 28);
				if (start + compressedSize > zip.Length)
					throw new InvalidDataException("zip entry " + name + " runs past the end");

				// A repeated name keeps the last entry's content.
				output[name] = Extract(zip, start, compressedSize, size, method, name);
				// Moves to the next central entry: 46 fixed bytes plus name, extra and comment.
				dir += 46 + nameLen + extraLen + commentLen;
			}
			return output;
		}

		/// <summary>
		/// Unpacks the zip into a folder, subfolders and all,
		/// if it isn't there already.
		/// </summary>
		public static void ExtractTo(byte[] zip, string folder)
		{
			// An existing folder counts as already unpacked, even when it is partial or stale.
			if (Directory.Exists(folder))
				return;
			var files = Read(zip);
			Directory.CreateDirectory(folder);
			// The trailing separator stops a sibling such as "out2" from passing a prefix test
			// against "out".
			var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
				+ Path.DirectorySeparatorChar;
			foreach (var file in files)
			{
				var path = Path.Combine(folder, file.Key);
				// Entries that would land outside the folder are skipped.
				if (!Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase))
					continue;
				var dir = Path.GetDirectoryName(path);
				if (!string.IsNullOrEmpty(dir))
					Directory.CreateDirectory(dir);
				// Directory entries only need their folder, which was just created.
				if (file.Key.EndsWith("/") || file.Key.EndsWith("\\"))
					continue;
				File.WriteAllBytes(path, file.Value);
			}
		}

		private static byte[] Extract(
			byte[] zip,
			int start,
			int compressed,
			int size,
			int method,
			string name)
		{
			if (method == 0)
			{
				// "Stored": as-is, nothing to inflate.
				var stored = new byte[size];
				// Copies no more than the stored bytes; when size exceeds them, the rest stays
				// zero.
				System.Buffer.BlockCopy(zip, start, stored, 0, size < compressed ? size : compressed);
				return stored;
			}
			if (method != 8)
				throw new InvalidDataException("zip entry " + name + ": compression method " + method);
			var output = new byte[size];
			using (var inflate = new DeflateStream(new MemoryStream(zip, start, compressed, false), CompressionMode.Decompress))
			{
				int got = 0, read;
				// DeflateStream may return fewer bytes than asked, so reads repeat until size is
				// reached or the stream ends.
				while (got < size && (read = inflate.Read(output, got, size - got)) > 0)
					got += read;
				if (got != size)
					throw new InvalidDataException("zip entry " + name + " inflates to " + got + " of " + size + " bytes");
			}
			return output;
		}

		private static uint U32(byte[] b, int p) =>
			b[p] | ((uint)b[p + 1] << 8) | ((uint)b[p + 2] << 16) | ((uint)b[p + 3] << 24);

		private static int U16(byte[] b, int p) => b[p] | (b[p + 1] << 8);
	}
}
