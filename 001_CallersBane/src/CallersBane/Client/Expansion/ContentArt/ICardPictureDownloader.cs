using System;
using UnityEngine;

namespace CallersBane.Client.Expansion.ContentArt
{
	/// <summary>Fetches card pictures, reporting <c>done</c> with the picture or
	/// <c>failed</c>.</summary>
	public interface ICardPictureDownloader
	{
		/// <summary>Asks for a fetch of the image.</summary>
		void Fetch(string imageId, Action<Texture2D> done, Action failed);
	}
}
