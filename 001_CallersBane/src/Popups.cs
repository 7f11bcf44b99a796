using System;
using UnityEngine;

public interface IOkCancelCallback : IOkCallback, ICancelCallback {
}

public interface IOkStringCancelCallback : IOkStringCallback, ICancelCallback {
}

/// <summary>
/// Answers a popup with the given actions; a null action does nothing.
/// </summary>
public class OkCancelCallback : IOkCancelCallback {
    private readonly Action<string> ok;
    private readonly Action<string> cancel;

    public OkCancelCallback(Action<string> ok, Action<string> cancel) {
        this.ok = ok;
        this.cancel = cancel;
    }

    public void PopupOk(string popupType) {
        if (ok != null) ok(popupType);
    }

    public void PopupCancel(string popupType) {
        if (cancel != null) cancel(popupType);
    }
}

/// <summary>
/// One popup at a time, drawn over everything: a text with Ok, Ok and Cancel, or a line to type
/// in. The button pressed answers the caller with the popup's type; a new popup replaces the old.
/// </summary>
public class Popups : MonoBehaviour {
    private object callback;
    private string popupType;
    private string header;
    private string text;
    private string okText;
    private string cancelText;
    private string entry;

    /// <summary>The text of the popup shown, or null when none is.</summary>
    public string Text {
        get { return text; }
    }

    public void ShowOk(IOkCallback callback, string popupType, string header, string text, string okText) {
        Show(callback, popupType, header, text, okText, null, null);
    }

    public void ShowOkCancel(IOkCancelCallback callback, string popupType, string header, string text, string okText, string cancelText) {
        Show(callback, popupType, header, text, okText, cancelText, null);
    }

    public void ShowTextEntry(IOkStringCancelCallback callback, string popupType, string header, string text, string okText, string cancelText, string defaultText) {
        Show(callback, popupType, header, text, okText, cancelText, defaultText ?? "");
    }

    private void Show(object callback, string popupType, string header, string text, string okText, string cancelText, string entry) {
        this.callback = callback;
        this.popupType = popupType;
        this.header = header;
        this.text = text ?? "";
        this.okText = okText;
        this.cancelText = cancelText;
        this.entry = entry;
    }

    private void OnGUI() {
        if (text == null) {
            return;
        }
        // Drawn in front of the scenes' own GUI, so it takes the clicks first.
        GUI.depth = -1000;
        float w = Screen.width * 0.4f, h = Screen.height * 0.3f;
        Rect box = new Rect((Screen.width - w) / 2f, (Screen.height - h) / 2f, w, h);
        GUI.Box(box, header, GUI.skin.box);
        GUI.Label(new Rect(box.x + 12f, box.y + 30f, w - 24f, h * 0.4f), text, GUI.skin.label);
        if (entry != null) {
            entry = GUI.TextField(new Rect(box.x + 12f, box.y + h * 0.55f, w - 24f, 24f), entry, GUI.skin.textField);
        }
        float buttonWidth = (w - 36f) / 2f;
        Rect okRect = cancelText == null ? new Rect(box.x + (w - buttonWidth) / 2f, box.yMax - 40f, buttonWidth, 30f)
            : new Rect(box.x + 12f, box.yMax - 40f, buttonWidth, 30f);
        if (GUI.Button(okRect, okText, GUI.skin.button)) {
            Answer(true);
        }
        else if (cancelText != null && GUI.Button(new Rect(okRect.xMax + 12f, okRect.y, buttonWidth, 30f), cancelText, GUI.skin.button)) {
            Answer(false);
        }
        // Nothing under the popup takes a click.
        if (Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseUp) {
            Event.current.Use();
        }
    }

    private void Answer(bool ok) {
        object answered = callback;
        string type = popupType;
        string typed = entry;
        // Closed before the caller hears, so the caller may open another popup.
        text = null;
        callback = null;
        if (!ok) {
            ICancelCallback cancel = answered as ICancelCallback;
            if (cancel != null) cancel.PopupCancel(type);
        }
        else if (typed != null && answered is IOkStringCallback) {
            ((IOkStringCallback)answered).PopupOk(type, typed);
        }
        else if (answered is IOkCallback) {
            ((IOkCallback)answered).PopupOk(type);
        }
    }
}

/// <summary>
/// A line of help shown by the mouse for the frame it is set in.
/// </summary>
public class Tooltip : MonoBehaviour {
    private string text;

    public void setText(string text) {
        this.text = text;
    }

    private void OnGUI() {
        if (string.IsNullOrEmpty(text) || Event.current.type != EventType.Repaint) {
            return;
        }
        GUI.depth = -900;
        Vector2 at = Event.current.mousePosition;
        Vector2 size = GUI.skin.box.CalcSize(new GUIContent(text));
        GUI.Box(new Rect(at.x + 16f, at.y + 16f, size.x, size.y), text, GUI.skin.box);
        text = null;
    }
}
