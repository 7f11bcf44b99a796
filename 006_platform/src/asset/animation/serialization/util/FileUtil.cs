/*
 * Whole-file read and write helpers. They turn I/O and permission failures into null or false
 * instead of letting the exceptions escape.
 */
using System;
using System.IO;
using System.Text;

namespace asset.animation.serialization.util
{

	public class FileUtil
	{
		/// <summary>
		/// A read failure gives null rather than an empty string; other text is decoded as UTF-8.
		/// </summary>
		public static string FileToString(string filename)
		{
			byte[] bytes = FileToBytes(filename);
			if (bytes == null)
			{
				return null;
			}
			return Encoding.UTF8.GetString(bytes);
		}

		public static byte[] FileToBytes(string filename)
		{
			try
			{
				return File.ReadAllBytes(filename);
			}
			catch (IOException)
			{
				return null;
			}
			catch (UnauthorizedAccessException)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns true only when the whole array was written; an existing file is replaced.
		/// </summary>
		public static bool BytesToFile(byte[] bytes, string filename)
		{
			try
			{
				File.WriteAllBytes(filename, bytes);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}
	}

}
