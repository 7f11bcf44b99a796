/*
 * Extracts the contents of one named entry from a zip, given either a file path or a byte array.
 * Names are compared ignoring case. A read error gives null, while an entry that is not found
 * gives an empty array.
 */
using java.util.zip;
using System.IO;
using System;
using java.lang;

namespace asset.animation.serialization.util
{

	public class ZipUtil
	{
		/// <summary>
		/// The file stream is disposed by the using block. Failing to open the file is an
		/// IOException, so it is logged and null is returned.
		/// </summary>
		public static byte[] ReadBytesFromZip(string zip, string filename)
		{
			byte[] bytes = null;
			try
			{
				using (FileStream fs = new FileStream(zip, FileMode.Open, FileAccess.Read))
				{
					bytes = ReadBytesFromZip(new ZipInputStream(new BufferedStream(fs)), filename);
				}
			}
			catch (IOException e)
			{
				Console.Error.WriteLine(e);
			}
			return bytes;
		}

		public static byte[] ReadBytesFromZip(byte[] data, string filename)
		{
			MemoryStream bis = new MemoryStream(data);
			byte[] bytes = ReadBytesFromZip(new ZipInputStream(bis), filename);
			bis.Dispose();
			return bytes;
		}

		/// <summary>
		/// Scans every entry, not just the first match. If several names match ignoring case, their
		/// bytes are appended one after another into the single result.
		/// </summary>
		public static byte[] ReadBytesFromZip(ZipInputStream zis, string filename)
		{
			MemoryStream bos = new MemoryStream();
			try
			{
				if (zis.MarkSupported())
				{
					zis.Reset();
				}
				for (ZipEntry ze; (ze = zis.GetNextEntry()) != null;)
				{
					if (JString.EqualsIgnoreCase(ze.GetName(), filename))
					{
						int read;
						byte[] buffer = new byte[1024];
						// Read returns -1 at the end of the current entry, so this loop copies one
						// entry in blocks of 1024 bytes.
						while ((read = zis.Read(buffer, 0, 1024)) != -1)
						{
							bos.Write(buffer, 0, read);
						}
					}
				}
			}
			catch (IOException e)
			{
				Console.Error.WriteLine(e);
				return null;
			}
			return bos.ToArray();
		}
	}

}
