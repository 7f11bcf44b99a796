/*
 * Serializes an atlas and an animation collection to protobuf bytes with protostuff runtime
 * schemas. It then packs them, together with the sprite PNG, as three entries of an in-memory zip.
 * Both serializations reuse one LinkedBuffer and clear it first; calls on one instance are not
 * synchronized around that shared buffer.
 */
using asset.animation.serialization.json;
using asset.animation.serialization.proto;
using com.dyuproject.protostuff;
using com.dyuproject.protostuff.runtime;
using java.util.zip;
using System;
using System.IO;

namespace asset.animation.serialization
{

	public class Bundle
	{
		private readonly PD_Atlas atlas;
		private readonly PD_AnimCollection animations;
		/// <summary>
		/// Scratch buffer of 32768 bytes, shared by GetAtlasBytes and GetAnimationsBytes.
		/// </summary>
		private readonly LinkedBuffer buffer = LinkedBuffer.Allocate(32768);
		public const string FilenameSpritesPng = "sprites.png";
		public const string FilenameAnimProto = "anims.bytes";
		public const string FilenameAtlasProto = "spritespos.bytes";

		public Bundle(PD_Atlas atlas, PD_AnimCollection animations)
		{
			this.atlas = atlas;
			this.animations = animations;
		}

		/// <summary>
		/// Writes the entries in a fixed order: atlas, animations, PNG. On an IOException it prints
		/// the error to standard error and returns null.
		/// </summary>
		public byte[] GetZipBytes(byte[] pngSpriteBytes)
		{
			MemoryStream bos = new MemoryStream();
			try
			{
				ZipOutputStream zos = new ZipOutputStream(bos);
				AddZipEntry(zos, FilenameAtlasProto, GetAtlasBytes());
				AddZipEntry(zos, FilenameAnimProto, GetAnimationsBytes());
				AddZipEntry(zos, FilenameSpritesPng, pngSpriteBytes);
				bos.Flush();
				zos.Flush();
				// Closing the zip stream finishes the archive; ToArray still returns the bytes of
				// a closed MemoryStream.
				zos.Close();
			}
			catch (IOException e)
			{
				Console.Error.WriteLine(e);
				return null;
			}
			return bos.ToArray();
		}

		private static void AddZipEntry(ZipOutputStream zip, string filename, byte[] bytes)
		{
			ZipEntry entry = new ZipEntry(filename);
			// The entry size is taken from the array length, so bytes must not be null.
			entry.SetSize(bytes.Length);
			zip.PutNextEntry(entry);
			zip.Write(bytes);
			zip.CloseEntry();
		}

		public byte[] GetAtlasBytes()
		{
			// Clearing resets the shared buffer left over from the previous serialization.
			buffer.Clear();
			return ProtobufIOUtil.ToByteArray<PD_Atlas>(atlas, RuntimeSchema.GetSchema<PD_Atlas>(), buffer);
		}

		public byte[] GetAnimationsBytes()
		{
			buffer.Clear();
			return ProtobufIOUtil.ToByteArray<PD_AnimCollection>(animations, RuntimeSchema.GetSchema<PD_AnimCollection>(), buffer);
		}
	}

}
