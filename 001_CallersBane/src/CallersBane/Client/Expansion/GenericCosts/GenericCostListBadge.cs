/*
 * Overlays a small special-resource icon with a yellow digit on the lower-right corner of a
 * faction icon when the generic cost is positive; costs above nine show 9.
 */
using UnityEngine;

namespace CallersBane.Client.Expansion.GenericCosts
{
	public static class GenericCostListBadge
	{
		public static void Draw(Rect factionIcon, int generic)
		{
			if (generic <= 0) return;
			var size = factionIcon.height * 0.6f;
			var badge = new Rect(factionIcon.xMax - size * 0.55f, factionIcon.yMax - size * 0.8f, size, size);
			GUI.DrawTexture(badge, ResourceManager.LoadTexture(ResourceType.SPECIAL.battleIconFilename()));
			GUI.DrawTexture(new Rect(badge.x + size * 0.28f, badge.y + size * 0.15f, size * 0.45f, size * 0.7f),
				ResourceManager.LoadTexture("Scrolls/yellow_" + Mathf.Min(generic, 9)));
		}
	}
}
