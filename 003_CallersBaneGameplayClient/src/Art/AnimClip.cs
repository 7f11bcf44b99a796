using System.Collections.Generic;

namespace CallersBane.Gameplay.Client.Art
{
	/// <summary>
	/// An <see cref="Anim"/>, plus the lazy build run the first
	/// time the animation is asked for: the minimum layer of each frame is
	/// found and normalised to zero, and each frame
	/// folds its parts' meshes into one <see cref="FrameMesh"/>.
	/// </summary>
	public sealed class AnimClip
	{
		private readonly Anim anim;
		private readonly Dictionary<int, short> minLayers = new Dictionary<int, short>();
		/// <summary>
		/// Starts at 0 and the "&lt; 0" test never fires, so firstFrame stays 0 unless a frame has
		/// a negative number.
		/// </summary>
		private int firstFrame;
		private int lastFrame = -1;
		private FrameMesh[] frameMeshes;
		private bool loaded;

		internal AnimClip(Anim anim)
		{
			this.anim = anim;
		}

		public string Name => anim.Name;

		public float Fps => anim.Fps;

		/// <summary>The file's frames and locators, whether or not loaded.</summary>
		public Anim Data => anim;

		public List<AnimFrame> Frames => anim.Frames;

		public List<AnimLocatorData> Locators => anim.Locators;

		/// <summary>Highest frame index + 1; 0 until the clip is loaded.</summary>
		public int NumFrames => lastFrame + 1;

		public bool IsLoaded => loaded;

		/// <returns>this clip, with the frame meshes built on the first call</returns>
		internal AnimClip AssureLoaded()
		{
			if (loaded)
				return this;
			UpdateMinMaxLayers();
			NormalizeLayers();

			// Sized by the highest frame number, so gaps in numbering leave null slots, built
			// later on request.
			frameMeshes = new FrameMesh[lastFrame + 1];
			for (int i = firstFrame; i < lastFrame + 1; i++)
				BuildFrameMesh(i);

			loaded = true;
			return this;
		}

		/// <returns>the frame's mesh, or null when the frame is out of range or the clip not loaded</returns>
		public FrameMesh GetMeshForFrame(int frame)
		{
			if (frameMeshes == null || frame < 0 || frame >= frameMeshes.Length)
				return null;
			if (frameMeshes[frame] == null)
				BuildFrameMesh(frame);
			return frameMeshes[frame];
		}

		private void BuildFrameMesh(int frame)
		{
			// Gathers the parts of every entry carrying this frame number; a number with no
			// entry gets an empty mesh.
			var parts = new List<AnimFramePart>();
			foreach (var entry in anim.Frames)
				if (entry.Frame == frame)
					parts.AddRange(entry.Parts);
			frameMeshes[frame] = parts.Count > 0 ? FrameMesh.Combine(parts) : FrameMesh.Empty;
		}

		private void UpdateMinMaxLayers()
		{
			foreach (var animFrame in anim.Frames)
			{
				// Frame numbers set the range; several entries with one number share a minimum
				// layer.
				if (firstFrame < 0 || animFrame.Frame < firstFrame)
					firstFrame = animFrame.Frame;
				if (lastFrame < 0 || animFrame.Frame > lastFrame)
					lastFrame = animFrame.Frame;
				foreach (var part in animFrame.Parts)
				{
					short layer;
					if (!minLayers.TryGetValue(animFrame.Frame, out layer) || part.Layer < layer)
						minLayers[animFrame.Frame] = part.Layer;
				}
			}
		}

		private void NormalizeLayers()
		{
			foreach (var animFrame in anim.Frames)
				foreach (var part in animFrame.Parts)
					part.Layer -= minLayers[animFrame.Frame];
		}
	}
}
