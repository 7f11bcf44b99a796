/*
 * Converts a JSON animation export into a zip that holds protobuf data plus the sprite sheet. The
 * export has three parts: an atlas description, animation data and a sprite PNG. The input can be
 * a folder path prefix, a zip file or zip bytes. Each entry point reads the three parts and
 * decodes the two text parts as UTF-8. BundleFromJson then parses them with Gson into a PD_Atlas
 * and a PD_AnimCollection, and Bundle.GetZipBytes writes the protobuf entries and the unchanged
 * PNG into a new zip.
 */
using asset.animation.serialization.json;
using asset.animation.serialization.proto;
using asset.animation.serialization.util;
using com.dyuproject.protostuff;
using com.dyuproject.protostuff.runtime;
using com.google.gson;
using com.google.gson.reflect;
using java.lang;
using System.Text;
using System.Collections.Generic;

namespace asset.animation.serialization
{

	public class AnimationIO
	{
		private const string FilenameAnimData = "anims.data";
		private const string FilenameSpritesPng = "sprites.png";
		private const string FilenameAtlasDesc = "sprites.pos";

		private static void JsonFolderToProtoZipFile(string infile, string outfile)
		{
			// The boolean returned by BytesToFile is not passed on, so a failed write goes
			// unreported here.
			FileUtil.BytesToFile(JsonFolderToProtoZipBytes(infile), outfile);
		}

		private static bool JsonZipFileToProtoZipFile(string infile, string outfile)
		{
			byte[] animDataBytes = ZipUtil.ReadBytesFromZip(infile, FilenameAnimData);
			byte[] imageBytes;
			byte[] atlasDescBytes;
			// Null here means reading the zip threw an IOException. An entry absent from the zip
			// comes back as an empty array and goes on to decoding and parsing.
			if (animDataBytes == null || (imageBytes = ZipUtil.ReadBytesFromZip(infile, FilenameSpritesPng)) == null || (atlasDescBytes = ZipUtil.ReadBytesFromZip(infile, FilenameAtlasDesc)) == null)
			{
				return false;
			}
			return FileUtil.BytesToFile(JsonBytesToProtoZipBytes(NewString(atlasDescBytes), NewString(animDataBytes), imageBytes), outfile);
		}

		private static byte[] JsonFolderToProtoZipBytes(string infile)
		{
			// The folder path is joined by plain concatenation, so it must end with a separator:
			// "assets/" gives "assets/anims.data". A text part that cannot be read arrives as
			// null, and BundleFromJson rejects it with ArgumentException.
			return JsonBytesToProtoZipBytes(FileUtil.FileToString(infile + FilenameAtlasDesc), FileUtil.FileToString(infile + FilenameAnimData), FileUtil.FileToBytes(infile + FilenameSpritesPng));
		}

		private static byte[] JsonBytesToProtoZipBytes(string atlasDesc, string animData, byte[] pngSpriteBytes)
		{
			return BundleFromJson(atlasDesc, animData).GetZipBytes(pngSpriteBytes);
		}

		/// <summary>
		/// Reads a frame part from a positional JSON array: [frame, meshId as string, layer, [a, b,
		/// c, d, tx, ty], optional colorBits].
		/// </summary>
		private class JsonPD_AnimFramePartDecoder : JsonDeserializer<PD_AnimFramePart>
		{
			public PD_AnimFramePart Deserialize(JsonElement json, global::System.Type typeOfT, JsonDeserializationContext context)
			{
				PD_AnimFramePart part = new PD_AnimFramePart();
				JsonArray vals = json.GetAsJsonArray();
				part.frame = vals.Get(0).GetAsInt();
				// The mesh id is one-based in the JSON and stored zero-based, so "1" becomes 0 and
				// "5" becomes 4.
				part.meshId = (short)(JavaNumbers.ParseShort(vals.Get(1).GetAsString()) - 1);
				part.layer = vals.Get(2).GetAsShort();
				JsonArray mat = vals.Get(3).GetAsJsonArray();
				part.a = mat.Get(0).GetAsFloat();
				part.b = mat.Get(1).GetAsFloat();
				part.c = mat.Get(2).GetAsFloat();
				part.d = mat.Get(3).GetAsFloat();
				part.tx = mat.Get(4).GetAsFloat();
				part.ty = mat.Get(5).GetAsFloat();
				// Without a fifth element, colorBits keeps its field default with all bits set.
				if (vals.Size() > 4)
				{
					part.colorBits = vals.Get(4).GetAsInt();
				}
				return part;
			}
		}

		/// <summary>
		/// Reads an atlas item from a positional JSON array: [id as string, x, y, w, h, realW,
		/// realH].
		/// </summary>
		private class JsonPD_AtlasItemDecoder : JsonDeserializer<PD_AtlasItem>
		{
			public PD_AtlasItem Deserialize(JsonElement json, global::System.Type typeOfT, JsonDeserializationContext context)
			{
				PD_AtlasItem item = new PD_AtlasItem();
				JsonArray vals = json.GetAsJsonArray();
				item.id = JavaNumbers.ParseShort(vals.Get(0).GetAsString());
				item.x = vals.Get(1).GetAsInt();
				item.y = vals.Get(2).GetAsInt();
				item.w = vals.Get(3).GetAsInt();
				item.h = vals.Get(4).GetAsInt();
				item.realW = vals.Get(5).GetAsInt();
				item.realH = vals.Get(6).GetAsInt();
				return item;
			}
		}

		/// <summary>
		/// Both decoders are registered on one Gson instance. Any PD_AtlasItem inside the atlas and
		/// any PD_AnimFramePart inside an Anim is therefore read from arrays, not objects. The
		/// animation JSON must be a top-level array, and each element becomes one PD_Anim.
		/// </summary>
		public static Bundle BundleFromJson(string atlasDesc, string animData)
		{
			if (atlasDesc == null)
			{
				throw new global::System.ArgumentException("atlasDesc is null");
			}
			if (animData == null)
			{
				throw new global::System.ArgumentException("animData is null");
			}
			GsonBuilder builder = new GsonBuilder();
			builder.RegisterTypeAdapter(typeof(PD_AnimFramePart), new JsonPD_AnimFramePartDecoder());
			builder.RegisterTypeAdapter(typeof(PD_AtlasItem), new JsonPD_AtlasItemDecoder());
			Gson gson = builder.Create();
			PD_Atlas atlas = (PD_Atlas)gson.FromJson(atlasDesc, typeof(PD_Atlas));
			Anim[] anims = (Anim[])gson.FromJson(animData, typeof(Anim[]));
			List<PD_Anim> convertedAnims = new List<PD_Anim>();
			foreach (Anim anim in anims)
			{
				// The parts constructor groups the flat part list into frames. A null name keeps
				// "Unnamed", and an fps of zero or less keeps 24.
				convertedAnims.Add(new PD_Anim(anim.anim.name, anim.frames, anim.locators, (float)anim.anim.fps));
			}
			return new Bundle(atlas, new PD_AnimCollection(convertedAnims));
		}

		/// <summary>
		/// Same flow as the zip-file variant, but it returns null instead of false when reading
		/// fails.
		/// </summary>
		public static byte[] JsonZipBytesToProtoZipBytes(byte[] data)
		{
			byte[] animDataBytes = ZipUtil.ReadBytesFromZip(data, FilenameAnimData);
			byte[] imageBytes;
			byte[] atlasDescBytes;
			if (animDataBytes == null || (imageBytes = ZipUtil.ReadBytesFromZip(data, FilenameSpritesPng)) == null || (atlasDescBytes = ZipUtil.ReadBytesFromZip(data, FilenameAtlasDesc)) == null)
			{
				return null;
			}
			return JsonBytesToProtoZipBytes(NewString(atlasDescBytes), NewString(animDataBytes), imageBytes);
		}

		private static string NewString(byte[] bytes)
		{
			return Encoding.UTF8.GetString(bytes);
		}
	}

}
