/*
 * Turns a card's single cost plate into a three-part plate with an extra-cost icon and digit when
 * a generic cost is present, and back again when it is not. Show creates the middle, right, icon
 * and digit planes the first time they are needed, then reuses them, and reshapes the passed plate
 * into the left end. SetColors and SetVisible do nothing until those planes exist. Lift and
 * FactionOffset share one rule, so the icon, digit and faction rise together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CallersBane.Client.Expansion.GenericCosts
{
	// Geometry and materials of the card's extra-cost plaque.
	public sealed class GenericCostPlate
	{
		private static readonly Vector3 SinglePos = new Vector3(-0.05f, 0.015f, -4.79f);
		private static readonly Vector3 SingleScale = new Vector3(0.316f, 1f, 0.118f);
		private static readonly Vector3 LeftPos = new Vector3(2.164f, 0.015f, -4.79f);
		/// <summary>
		/// The plate texture is split into a left 45%, a middle 10% and a right 45%, shown by the
		/// left, middle and right planes.
		/// </summary>
		private const float EndShare = 0.45f;
		private static readonly Vector3 MiddlePos = new Vector3(-0.05f, 0.015f, -4.79f);
		private static readonly Vector3 RightPos = new Vector3(-2.264f, 0.015f, -4.79f);
		private static readonly Vector3 EndScale = new Vector3(0.1422f, 1f, 0.118f);
		private static readonly Vector3 MiddleScale = new Vector3(0.3006f, 1f, 0.118f);
		private const string PlateTexture = "Scrolls/NewGraphics/scrolls__resource_cost";
		private static readonly Vector3 IconPos = new Vector3(-0.825f, 0.02f, -4.8f);
		private static readonly Vector3 IconScale = new Vector3(0.14f, 1f, 0.0756f);
		private static readonly Vector3 DigitPos = new Vector3(-2.025f, 0.06f, -4.78f);
		private static readonly Vector3 DigitScale = new Vector3(0.08f, 1f, 0.064f);

		private readonly GameObject card;
		private readonly string shader;
		private readonly bool explicitQueues;
		private readonly Action<Renderer, int> registerRenderQueue;
		/// <summary>
		/// All four are created together on the first Show with a positive cost; middle being null
		/// means none of them exist yet.
		/// </summary>
		private GameObject middle, right, icon, digit;

		public GenericCostPlate(GameObject card, string shader, bool explicitQueues, Action<Renderer, int> registerRenderQueue)
		{
			this.card = card;
			this.shader = shader;
			this.explicitQueues = explicitQueues;
			this.registerRenderQueue = registerRenderQueue;
		}

		public void Show(int generic, GameObject plate)
		{
			if (plate == null) return;
			var end = plate.GetComponent<Renderer>().material;
			// Restores the single-plate shape and full texture, so a card that loses its generic
			// cost looks as it did before.
			if (generic <= 0)
			{
				Place(plate, SinglePos, SingleScale);
				end.mainTextureScale = Vector2.one;
				end.mainTextureOffset = Vector2.zero;
				SetVisible(false);
				return;
			}

			if (middle == null)
			{
				// Render queue offsets rise from the plate pieces (-7) to the icon (-6) to the
				// digit (-5). They reach registerRenderQueue only when explicitQueues is set.
				middle = CreatePlane("Generic_Cost_BG_Middle", MiddlePos, MiddleScale, -7, PlateTexture);
				SetPart(middle, EndShare, 1 - 2 * EndShare);
				right = CreatePlane("Generic_Cost_BG_Right", RightPos, EndScale, -7, PlateTexture);
				SetPart(right, 1 - EndShare, EndShare);
				icon = CreatePlane("Generic_Cost_Icon", IconPos, IconScale, -6, ResourceType.SPECIAL.battleIconFilename());
				digit = CreatePlane("Generic_Cost_Number", DigitPos, DigitScale, -5, null);
			}
			Place(plate, LeftPos, EndScale);
			end.mainTextureScale = new Vector2(EndShare, 1);
			end.mainTextureOffset = Vector2.zero;

			// Without explicit render queues the badge and number are lifted clear of the plate.
			var lift = new Vector3(0, Lift(generic), 0);
			Place(icon, IconPos + lift, IconScale);
			Place(digit, DigitPos + lift, DigitScale);
			// Costs above nine reuse the texture for 9.
			digit.GetComponent<Renderer>().material.mainTexture = ResourceManager.LoadTexture("Scrolls/yellow_" + Math.Min(generic, 9));
			SetVisible(true);
		}

		public const float ExtraHalfWidth = 1.3449999f;
		// Sideways move of the faction while the extra cost is shown.
		private const float FactionShift = 1.275f;
		// Height the badge, number and faction are raised by when render queues are not set explicitly.
		private const float ContentLift = 0.15f;

		public Vector3 FactionOffset(int generic)
		{
			// For generic 2 without explicit queues this gives (1.275, 0.15, 0); for generic 0 it
			// gives zero.
			return new Vector3(generic > 0 ? FactionShift : 0, Lift(generic), 0);
		}

		private float Lift(int generic)
		{
			return generic <= 0 || explicitQueues ? 0 : ContentLift;
		}

		public void SetColors(Color digitColor, Color iconColor)
		{
			// Before the first positive Show the parts do not exist, so colours set then are not
			// kept.
			if (middle == null) return;
			digit.GetComponent<Renderer>().material.color = digitColor;
			icon.GetComponent<Renderer>().material.color = iconColor;
		}

		private static void Place(GameObject go, Vector3 position, Vector3 scale)
		{
			go.transform.localPosition = position;
			go.transform.localScale = scale;
		}

		private static void SetPart(GameObject go, float from, float share)
		{
			var material = go.GetComponent<Renderer>().material;
			material.mainTextureScale = new Vector2(share, 1);
			material.mainTextureOffset = new Vector2(from, 0);
		}

		private void SetVisible(bool visible)
		{
			if (middle == null) return;
			foreach (var part in new List<GameObject> { middle, right, icon, digit })
				part.GetComponent<Renderer>().enabled = visible;
		}

		private GameObject CreatePlane(string name, Vector3 position, Vector3 scale, int renderQueueOffset, string texture)
		{
			var go = PrimitiveFactory.createPlane(false);
			go.name = name;
			UnityUtil.addChild(card, go);
			Place(go, position, scale);
			var renderer = go.GetComponent<Renderer>();
			// Each plane gets its own material, so colour and texture changes touch only that
			// part.
			renderer.material = new Material(ResourceManager.LoadShader(shader));
			if (texture != null) renderer.material.mainTexture = ResourceManager.LoadTexture(texture);
			go.layer = card.layer;
			if (explicitQueues) registerRenderQueue(renderer, renderQueueOffset);
			return go;
		}
	}
}
