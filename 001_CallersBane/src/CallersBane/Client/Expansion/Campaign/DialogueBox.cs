using System.Linq;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign {
/// <summary>
/// The folk talking, as portraits with a speech balloon rather than flat text.
/// A line types itself out; one click finishes it, the next one closes it.
/// </summary>
internal sealed class DialogueBox {
	private readonly PanelStyles styles;

	private GUIStyle ink;
	private GUIStyle hint;
	private GUIStyle heading;
	private GUIStyle caption;
	private NamePlate plate;
	private string plateName;
	private float plateRoom;
	private int plateSize;

	public DialogueBox(PanelStyles styles) {
		this.styles = styles;
	}


	/// <summary>
	/// Only the parts drawn last frame count: the bubble is empty until it starts to grow in, and
	/// the face is empty when there is no picture.
	/// </summary>
	public bool Takes(Vector2 p) {
		return drawnBubble.Contains(p) || drawnFace.Contains(p);
	}


	public bool Draw(Rect stage, SpokenLine line, bool more, bool modal) {
		float now = Time.realtimeSinceStartup;
		// A new key restarts the timers. A line that comes straight after the same speaker types
		// at once and keeps the face up; a new speaker pops in again and waits BubbleDelay for the
		// bubble.
		if (line.Key != shownKey) {
			bool cameStraight = shownKey != null && (line.PortraitName ?? line.Speaker) == shownSpeaker;
			shownKey = line.Key;
			shownSpeaker = line.PortraitName ?? line.Speaker;
			textAt = now;
			typingDelay = cameStraight ? 0 : BubbleDelay;
			if (!cameStraight) faceAt = now;
		}
		// popped drives the face and bubble fade-in, and typed drives the letter count. typed is
		// negative during the delay, and the clamp below treats that as nothing typed yet.
		float popped = now - faceAt;
		float typed = now - textAt - typingDelay;
		MakeStyles();

		float m = Mathf.Max(14, Screen.height * 0.02f);
		Texture face = Face(line);
		// A painted face wins. Otherwise the portrait falls back to card art, looked up by type id
		// when one is set, else by portrait name.
		CardType type = face != null ? null
			: line.PortraitTypeId != 0 ? CardFace.Type(line.PortraitTypeId)
			: CardFace.ByName(line.PortraitName);
		Texture picture = face
			?? (type != null ? App.AssetLoader.LoadCardImage(new Card(0, type).getCardImage())
			: null);

		// Who is talking — the card art stands in until the speaker has a face of their own.
		float size = modal ? Mathf.Min(Screen.height * 0.3f, 280) : Mathf.Min(stage.height * 0.62f, 210);
		Rect portrait = new Rect(stage.x + m * 2, stage.yMax - size - m * 2.2f, size, size);
		bool spoken = picture != null;
		if (spoken) DrawFace(portrait, picture, face == null, line.Speaker, Pop(Mathf.Clamp01(popped / PopTime)));

		float left = spoken ? portrait.xMax + m * 1.8f : stage.x + m * 2;
		float w = Mathf.Min(Screen.width * 0.52f, 760, stage.xMax - m * 2 - left);
		float pad = Mathf.Max(18, w * 0.05f);
		GUIContent words = new GUIContent(line.Text);
		float textH = ink.CalcHeight(words, w - pad * 2);
		float hintH = PanelStyles.LineHeight(hint);
		float h = textH + hintH + pad * 2;
		// The bubble's bottom sits at 0.42 of the way down the portrait, so the tail points at the
		// face. It is clamped so its top never rises above the stage.
		float beside = spoken ? portrait.y + size * 0.42f : stage.yMax - m * 4;
		Rect bubble = new Rect(left, Mathf.Max(stage.y + m, beside - h), w, h);
		// The bubble fades in over 0.2s, starting once the face has been up for BubbleDelay.
		float grow = Mathf.Clamp01((popped - BubbleDelay) / 0.2f);
		drawnBubble = grow > 0 ? bubble : Rect.zero;
		drawnFace = spoken ? portrait : Rect.zero;
		if (grow > 0) {
			Color wasAlf = GUI.color;
			GUI.color = new Color(1, 1, 1, grow);
			DrawBubble(bubble, spoken);
			// At 70 letters per second, a 140-letter line takes 2s to type out.
			int shown = Mathf.Clamp(Mathf.FloorToInt(typed * LettersPerSecond), 0, line.Text.Length);
			GUI.Label(new Rect(bubble.x + pad, bubble.y + pad, w - pad * 2, textH), line.Text.Substring(0, shown), ink);
			if (shown == line.Text.Length)
				GUI.Label(new Rect(bubble.x + pad, bubble.yMax - pad * 0.6f - hintH, w - pad * 2, hintH),
					modal ? (more ? "Click for more" : "Click to continue") : "Click to close", hint);
			GUI.color = wasAlf;
		}

		Event e = Event.current;
		// A non-modal line closes by itself once typed, plus 8s, plus length/15 seconds. For 140
		// letters that is 2 + 8 + 9.33, about 19.3s after typing starts.
		bool doneTyping = typed * LettersPerSecond >= line.Text.Length;
		if (!modal && doneTyping && typed > (float) line.Text.Length / LettersPerSecond + MatchHoldSeconds
				+ (float) line.Text.Length / ReadLettersPerSecond)
			return true;
		// A modal box takes a click anywhere. A non-modal one takes it only on the bubble or the
		// face, so clicks elsewhere reach the game.
		bool clicked = e.type == EventType.MouseDown && e.button == 0
			&& (modal || bubble.Contains(e.mousePosition) || (spoken && portrait.Contains(e.mousePosition)));
		bool keyed = modal && e.type == EventType.KeyDown
			&& (e.keyCode == KeyCode.Space || e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter);
		if (!clicked && !keyed) return false;

		// One click (or Space/Return) finishes the line first — double-clicking must not
		// sail over prose the player is still reading.
		e.Use();
		// Only a line that has already finished typing is closed by this press.
		if ((float) (typed * LettersPerSecond) >= line.Text.Length) {
			App.AudioScript.PlaySFX("Sounds/pelrerex/UI/ui_button_click");
			return true;
		}
		// Moves both clocks back past their ends, a second beyond, so the whole text and the
		// landed face show at once. The line still waits for another press to close.
		textAt = now - typingDelay - (float) line.Text.Length / LettersPerSecond - 1;
		faceAt = Mathf.Min(faceAt, now - PopTime - BubbleDelay - 1);
		return false;
	}


	/// <summary>
	/// What the listener says, as a column of answers under the speaker's bubble. Returns
	/// the choice picked this frame, or null.
	/// </summary>
	public string DrawAnswers(Rect stage, SpokenLine prompt, CampaignChoice[] answers, int gold) {
		MakeStyles();
		float m = Mathf.Max(14, Screen.height * 0.02f);

		// prompt may be null; then there is no face and only the answers are drawn, under an empty
		// bubble.
		Texture face = prompt == null ? null : Face(prompt);
		CardType type = face != null || prompt == null ? null
			: prompt.PortraitTypeId != 0 ? CardFace.Type(prompt.PortraitTypeId) : CardFace.ByName(prompt.PortraitName);
		Texture picture = face
			?? (type != null ? App.AssetLoader.LoadCardImage(new Card(0, type).getCardImage()) : null);
		float size = Mathf.Min(Screen.height * 0.3f, 280);
		Rect portrait = new Rect(stage.x + m * 2, stage.yMax - size - m * 2.2f, size, size);
		bool spoken = picture != null;
		if (spoken) DrawFace(portrait, picture, face == null, prompt.Speaker, 1);

		float left = spoken ? portrait.xMax + m * 1.8f : stage.x + m * 2;
		float w = Mathf.Min(Screen.width * 0.52f, 760, stage.xMax - m * 2 - left);
		float gap = m * 0.5f;
		float rowH = PanelStyles.ButtonHeight * 0.85f;
		int n = answers != null ? answers.Length : 0;
		float column = n * (rowH + gap);
		float pad = Mathf.Max(18, w * 0.05f);
		string words = prompt?.Text ?? "";
		float textH = ink.CalcHeight(new GUIContent(words), w - pad * 2);
		// The bubble sits above the answer column so that both end m*2 above the stage bottom. It
		// never rises above the stage top.
		Rect bubble = new Rect(left, Mathf.Max(stage.y + m, stage.yMax - m * 2 - column - m - textH - pad * 2), w, textH + pad * 2);
		DrawBubble(bubble, spoken);
		GUI.Label(new Rect(bubble.x + pad, bubble.y + pad, w - pad * 2, textH), words, ink);

		string picked = null;
		float y = bubble.yMax + m;
		// The answers indent past the bubble's tail. The 72 is scaled by the same corner factor
		// DrawBubble uses.
		float facePad = spoken ? Mathf.Max(0.7f, bubble.height / 260f) * 72 : 0;

		// One tab per answer on a shared rail — they read as a choice, not a stack of boxes.
		// The rail is the widest among them, and none is wider than the stage.
		float width = 0;
		for (int i = 0; i < n; i++)
			width = Mathf.Max(width, styles.MainButton.CalcSize(new GUIContent(answers[i].Label())).x + rowH * 2);
		// The rail takes its width from the widest answer. It is never narrower than min(w -
		// facePad - pad, 520) and never wider than the stage.
		float tab = Mathf.Min(Mathf.Max(Mathf.Min(w - facePad - pad, 520), width), stage.xMax - m * 2 - left - facePad);
		float reasons = 0;
		for (int i = 0; i < n; i++) {
			// A reason is shown beside a disabled answer only when its price does not already
			// explain it. The backing panel is widened to fit the longest such reason.
			if (answers[i].enabled || string.IsNullOrEmpty(answers[i].reason) || StopChrome.PriceSaysWhy(answers[i], gold)) continue;
			reasons = Mathf.Max(reasons, m * 0.6f + styles.Dim.CalcSize(new GUIContent(answers[i].reason)).x);
		}
		if (n > 0) {
			Rect panel = new Rect(left + facePad - m * 0.5f, y - m * 0.5f,
				Mathf.Min(tab + reasons, stage.xMax - m - left - facePad) + m, column - gap + m);
			PanelStyles.Fill(panel, new Color(0.05f, 0.035f, 0.02f, 0.82f));
			PanelStyles.Fill(new Rect(panel.x, panel.yMax - 2, panel.width, 2), new Color(PanelStyles.Gold.r, PanelStyles.Gold.g, PanelStyles.Gold.b, 0.5f));
		}
		for (int i = 0; i < n; i++) {
			CampaignChoice a = answers[i];
			Rect row = new Rect(left + facePad, y, tab, rowH);
			bool was = GUI.enabled;
			// This restores the previous GUI.enabled afterwards, so a disabled answer never
			// enables a surrounding block.
			GUI.enabled = was && a.enabled;
			if (StopChrome.Choice(styles, row, a, gold, true)) picked = a.id;
			GUI.enabled = was;
			if (!a.enabled && !string.IsNullOrEmpty(a.reason) && !StopChrome.PriceSaysWhy(a, gold))
				GUI.Label(new Rect(row.xMax + m * 0.6f, y, Mathf.Max(160, stage.xMax - row.xMax - m * 2), rowH), a.reason, styles.Dim);
			y += rowH + gap;
		}
		return picked;
	}


	// ------------------------------------------------------------- private

	private Texture Face(SpokenLine line) {
		string name = line.PortraitName ?? line.Speaker;
		// Cached per speaker and mood, so the painted face is looked up again only when either
		// changes.
		if (name != facedSpeaker || line.Mood != facedMood) {
			facedSpeaker = name;
			facedMood = line.Mood;
			faced = CardFace.Painted(name, line.Mood, "neutral", "taunt");
		}
		return faced;
	}


	private string facedSpeaker;
	private string facedMood;
	private Texture faced;

	private void DrawFace(Rect face, Texture picture, bool cardPicture, string name, float pop) {
		Rect drawn = face;
		// At pop 0 the face sits 0.7 of its height lower and rises as pop reaches 1. Pop
		// overshoots 1, so the face goes briefly above its rest place.
		drawn.y += (1 - pop) * face.height * 0.7f;
		float grow = Mathf.Max(6, face.width * 0.045f);
		new ScrollsFrame(new Rect(drawn.x - grow, drawn.y - grow, drawn.width + grow * 2, drawn.height + grow * 2))
			.AddNinePatch(ScrollsFrame.Border.LIGHT_SHARP, NinePatch.Patches.CENTER).Draw();
		// Card art is cropped to its middle 60% width from 20% in, so the figure fills the frame.
		if (cardPicture) GUI.DrawTextureWithTexCoords(drawn, picture, new Rect(0.2f, 0.2f, 0.6f, 0.8f));
		else GUI.DrawTexture(drawn, picture, ScaleMode.ScaleAndCrop);

		// Who they are, on a plate as wide as the frame; a long name never widens it —
		// the title breaks onto its own line instead.
		if (string.IsNullOrEmpty(name)) return;
		float plateW = drawn.width + grow * 2;
		float room = plateW - 10;
		NamePlate labels = FitPlate(name, room);
		float nameH = PanelStyles.LineHeight(heading);
		float titleH = labels.Title == null ? 0 : PanelStyles.LineHeight(caption);
		float gilt = 3;
		float plateH = nameH + gilt * 2;
		// The plate overlaps the bottom of the frame by 40% of the name row, and rises further by
		// the title row when there is one.
		Rect plate = new Rect(drawn.x - grow, drawn.yMax - plateH * 0.4f - titleH, plateW, plateH + titleH);
		PanelStyles.Fill(plate, new Color(0.07f, 0.05f, 0.03f, 0.92f));
		PanelStyles.Fill(new Rect(plate.x, plate.y, plate.width, 2), PanelStyles.Gold);
		GUI.Label(new Rect(plate.x, plate.y + gilt - 1, plate.width, nameH + gilt + 1), labels.Name, heading);
		if (labels.Title != null)
			GUI.Label(new Rect(plate.x, plate.y + nameH + gilt - 1, plate.width, titleH + gilt - 1), labels.Title, caption);
	}


	/// <summary>One plate per name, room and font size; the styles shrink to fit the room.</summary>
	private NamePlate FitPlate(string name, float room) {
		if (heading == null) {
			heading = new GUIStyle(styles.Heading) { alignment = TextAnchor.MiddleCenter, clipping = TextClipping.Overflow };
			caption = new GUIStyle(styles.Caption) { alignment = TextAnchor.MiddleCenter, clipping = TextClipping.Overflow };
		}
		// The plate is rebuilt only when the name, the room or the base heading size changes. Fit
		// shrinks the copied styles, so this compares against the base size, not the shrunk one.
		if (plate != null && name == plateName && Mathf.Approximately(room, plateRoom) && styles.Heading.fontSize == plateSize) return plate;
		// The font sizes are reset from the base styles before fitting, or an earlier shrink would
		// carry over.
		heading.font = styles.Heading.font; heading.fontSize = styles.Heading.fontSize;
		caption.font = styles.Caption.font; caption.fontSize = styles.Caption.fontSize;
		plate = NamePlate.For(name, s => heading.CalcSize(new GUIContent(s)).x, room);
		Fit(heading, plate.Name, room);
		if (plate.Title != null) Fit(caption, plate.Title, room);
		plateName = name; plateRoom = room; plateSize = styles.Heading.fontSize;
		return plate;
	}


	private static void Fit(GUIStyle style, string text, float room) {
		GUIContent content = new GUIContent(text);
		// The font is never made smaller than 9 points, so very long text overflows instead, since
		// clipping is Overflow.
		while (style.fontSize > 9 && style.CalcSize(content).x > room)
			style.fontSize -= 1;
	}


	/// <summary>
	/// The speech bubble — an oblong with a tail, or without one when no one speaks.
	/// One texture sliced nine ways so the corners keep their size at any box size;
	/// the tail is drawn as its own slice.
	/// </summary>
	internal static void DrawBubble(Rect box, bool tail, bool mirror = false) {
		// The scale factor k is the box height over 260, but never under 0.7. A 520px-tall box
		// gets 40px corners from 20px art.
		Texture tex = ResourceManager.LoadTexture(Bubble);
		// Corners scale with the box, never below 0.7 of the art.
		float k = Mathf.Max(0.7f, box.height / 260f);
		// Cut lines in the art.
		float[] tx = { 0, 20, 80, 180, 236, 256 };
		float[] ty = { 0, 20, 40, 150, 173, 193 };
		// Seams on screen.
		float[] x = { box.x, box.x + 20 * k, box.xMax - 20 * k, box.xMax };
		float[] y = { box.y, box.y + 20 * k, box.yMax - 20 * k, box.yMax };
		// Only art columns and rows 0–1, 2–3 and 4–5 are used as the nine slices; the bands
		// between them are skipped.
		int[] cxS = { 0, 2, 4 };
		int[] cyS = { 0, 2, 4 };
		// A mirrored bubble takes its columns from the other side of the art.
		for (int i = 0; i < 3; i++)
			for (int j = 0; j < 3; j++) {
				int a = mirror ? 2 - i : i;
				Slice(tex, new Rect(x[i], y[j], x[i + 1] - x[i], y[j + 1] - y[j]),
					tx[cxS[a]], ty[cyS[j]], tx[cxS[a] + 1], ty[cyS[j] + 1], mirror);
			}
		// The tail is cut from art pixels 8..68 across and 182..256 down, and hangs 11*k below the
		// bubble's bottom edge.
		if (tail) Slice(tex, new Rect(mirror ? box.xMax - 68 * k : box.x + 8 * k, box.yMax - 11 * k, 60 * k, 74 * k),
			8, 182, 68, 256, mirror);
	}


	private static void Slice(Texture tex, Rect dst, float x0, float y0, float x1, float y1, bool mirror = false) {
		float w = tex.width, h = tex.height;
		// Pixel coordinates from the top of the art, turned into texture coordinates;
		// a mirrored slice runs right to left.
		Rect uv = mirror ? new Rect(x1 / w, 1 - y1 / h, -(x1 - x0) / w, (y1 - y0) / h)
			: new Rect(x0 / w, 1 - y1 / h, (x1 - x0) / w, (y1 - y0) / h);
		GUI.DrawTextureWithTexCoords(dst, tex, uv);
	}


	/// <summary>Slight overshoot, so the face lands rather than appears.</summary>
	private static float Pop(float t) {
		// t runs from 0 to 1. Pop(0) = 0 and Pop(1) = 1; in between the curve peaks above 1,
		// because of the overshoot of 1.6.
		float a = t - 1, overshoot = 1.6f;
		return 1 + (overshoot + 1) * a * a * a + overshoot * a * a;
	}


	private void MakeStyles() {
		if (ink == null) {
			// richText is off so the typed substring never shows half a tag.
			ink = new GUIStyle(styles.Text) {
				wordWrap = true, alignment = TextAnchor.UpperLeft, richText = false,
			};
			hint = new GUIStyle(styles.Small) { alignment = TextAnchor.LowerRight };
		}
		// Scales with the client's text size: the balloons carry the words.
		ink.font = styles.Text.font;
		// Re-read every call, so a change to the text size takes effect at once.
		ink.fontSize = Mathf.RoundToInt(styles.Text.fontSize * 1.15f);
		ink.normal.textColor = Ink;
		hint.font = styles.Small.font;
		hint.fontSize = styles.Small.fontSize;
		hint.normal.textColor = new Color(0.45f, 0.3f, 0.15f);
	}


	private const string Bubble = "BattleMode/flavor/bubble";
	private const float PopTime = 0.35f;
	private const float BubbleDelay = 0.15f;
	private const float LettersPerSecond = 70;
	// A non-modal line holds once it has fully appeared, plus a reading beat in proportion
	// to its length; a click skips it. Modal boxes ignore the deadline and wait for the reader.
	private const float MatchHoldSeconds = 8;
	private const float ReadLettersPerSecond = 15;

	private static readonly Color Ink = new Color(0.13f, 0.09f, 0.06f);

	private string shownKey;
	private string shownSpeaker;
	private Rect drawnBubble;
	private Rect drawnFace;
	private float faceAt;
	private float textAt;
	private float typingDelay;
}
}
