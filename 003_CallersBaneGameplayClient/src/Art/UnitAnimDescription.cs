using System;
using System.Collections.Generic;
using System.IO;

namespace CallersBane.Gameplay.Client.Art
{
	/// <summary>
	/// A unit's atlas, animation file and quads: the UVs
	/// normalised by the atlas size, and one quad per atlas item.
	/// <see cref="GetAnimation"/> and
	/// <see cref="GetAnimationNames"/> count only the non-empty animations,
	/// in file order.
	/// </summary>
	public sealed class UnitAnimDescription
	{
		public readonly Atlas Atlas;
		public readonly AnimCollection Anims;
		public bool IsPreview { get; private set; }
		private readonly Dictionary<int, QuadMesh> quads = new Dictionary<int, QuadMesh>();
		private readonly List<AnimClip> clips = new List<AnimClip>();

		public UnitAnimDescription(Atlas atlas, AnimCollection anims)
		{
			Atlas = atlas;
			Anims = anims;
			foreach (var anim in anims.Animations)
			{
				// Empty animations are dropped, so loaded ids can differ from file positions.
				if (anim.Frames != null && anim.Frames.Count > 0)
					clips.Add(new AnimClip(anim));
			}

			// Atlas pixels become 0-1 UVs; x 64 in a 256-wide atlas gives u 0.25.
			float du = 1f / atlas.Width, dv = 1f / atlas.Height;
			foreach (var item in atlas.Items)
				quads[(int)item.Id] = new QuadMesh(item.RealW, item.RealH, item.X * du, item.Y * dv, item.W * du, item.H * dv);

			foreach (var clip in clips)
			{
				if (clip.Frames == null)
					continue;
				foreach (var frame in clip.Frames)
				{
					foreach (var part in frame.Parts)
					{
						// Every part must name an existing atlas item, or construction fails.
						if (!quads.TryGetValue((int)part.MeshId, out var quad))
							throw new KeyNotFoundException("Meshes doesn't contain: " + part.MeshId);
						// Parts share one quad per atlas item; building keeps no copy.
						part.Quad = quad;
					}
				}
			}
		}

		public static UnitAnimDescription FromBundleFiles(byte[] spritespos, byte[] anims) =>
			new UnitAnimDescription(AnimationSerializer.ReadAtlas(spritespos), AnimationSerializer.ReadAnimCollection(anims));

		/// <summary>
		/// An unpacked bundle (see <see cref="BundleZip"/>).
		/// </summary>
		public static UnitAnimDescription FromProtoFolder(string folder)
		{
			var spritespos = folder + "/" + BundleZip.AtlasFile;
			var anims = folder + "/" + BundleZip.AnimsFile;
			// Either file missing gives null, not an exception.
			if (!File.Exists(spritespos) || !File.Exists(anims))
				return null;
			return FromBundleFiles(File.ReadAllBytes(spritespos), File.ReadAllBytes(anims));
		}

		/// <summary>
		/// The bundle zip, stored or deflated.
		/// </summary>
		public static UnitAnimDescription FromZip(byte[] zip)
		{
			var files = BundleZip.Read(zip);
			if (!files.TryGetValue(BundleZip.AtlasFile, out var spritespos) ||
				!files.TryGetValue(BundleZip.AnimsFile, out var anims))
				return null;
			return FromBundleFiles(spritespos, anims);
		}

		/// <summary>
		/// A one-item atlas covering the whole texture, drawn at the given
		/// position and scale, with idle, charge, attack and retreat
		/// animations that all show it; marked as a preview.
		/// </summary>
		public static UnitAnimDescription FromImageAndRect(int textureWidth, int textureHeight, float x, float y, float scale)
		{
			var item = new AtlasItem { Id = 0, W = textureWidth, H = textureHeight };
			// The quad size is the scaled pixel size, truncated to whole pixels.
			item.RealW = (int)(item.W * scale);
			item.RealH = (int)(item.H * scale);
			var part = new AnimFramePart { A = 1, D = 1, Tx = x, Ty = y, Frame = 0, Layer = 0, MeshId = 0 };
			// Every call builds a new list around the same part object.
			List<AnimFramePart> Parts() => new List<AnimFramePart> { part };
			var anims = new AnimCollection
			{
				Animations = new List<Anim>
				{
					new Anim("idle", Parts(), new List<AnimLocatorData>(), -1),
					new Anim("charge", Parts(), new List<AnimLocatorData>(), -1),
					new Anim("attack", Parts(), new List<AnimLocatorData> { new AnimLocatorData { Name = "hit", Frame = 0 } }, -1),
					new Anim("retreat", Parts(), new List<AnimLocatorData>(), -1),
				},
			};
			return new UnitAnimDescription(
				new Atlas { Width = textureWidth, Height = textureHeight, Items = new List<AtlasItem> { item } },
				anims)
			{
				IsPreview = true,
			};
		}

		/// <returns>The quad for an atlas item id.</returns>
		public QuadMesh Quad(int atlasId) => quads[atlasId];

		/// <summary>The non-empty animations, in file order.</summary>
		public int AnimationCount => clips.Count;

		public bool HasAnimation(int id) => id >= 0 && id < clips.Count;

		/// <returns>The animation with this loaded-id (0 up), or null.</returns>
		public AnimClip GetAnimation(int id) => HasAnimation(id) ? clips[id].AssureLoaded() : null;

		/// <returns>The loaded-id of an animation name, or -1.</returns>
		public int GetAnimationId(string name)
		{
			// Matching ignores case, culture-invariant; the first match wins.
			name = name.ToLowerInvariant();
			for (int i = 0; i < clips.Count; i++)
			{
				if (clips[i].Name.ToLowerInvariant() == name)
					return i;
			}
			return -1;
		}

		public string[] GetAnimationNames()
		{
			var names = new string[clips.Count];
			for (int i = 0; i < clips.Count; i++)
				names[i] = clips[i].Name;
			return names;
		}
	}
}
