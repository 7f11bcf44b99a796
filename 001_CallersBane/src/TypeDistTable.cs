/*
 * Draws a grid of counts with Unity's immediate-mode GUI, with one row per kind and one column per
 * resource type. The constructor stores the skin, the drawing area and the data, and Draw rebuilds
 * the whole table on each call, so it must run inside an OnGUI pass. The area is cut into six rows
 * and seven columns. The first two columns hold row names, resource columns start at column 2 by
 * enum value, and column 6 holds row totals. A header row sits on top, and per-resource sums and a
 * grand total sit at the bottom.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TypeDistTable
{
    Rect rect;
    GraphData<ResourceType> data;
    GUISkin skin;

    public TypeDistTable(GUISkin skin, Rect rect, GraphData<ResourceType> data)
    {
        this.rect = rect;
        this.data = data;
        this.skin = skin;
    }

    public void Draw()
    {
        GUI.skin = skin;
        Dictionary<ResourceType, int> totals = new Dictionary<ResourceType, int>();
        var size = GUI.skin.label.fontSize;
        // The font size follows the screen height, so a height of 1080 divided by 50 gives 21 by
        // integer division; the saved size is restored at the end of Draw.
        GUI.skin.label.fontSize = Screen.height / 50;
        float height = rect.height / 6;
        float width = rect.width / 7;
        var whiteSolid = ResourceManager.LoadTexture("ChatUI/white");
        for (int i = 0; i < 5; ++i)
        {
            GUI.color = new Color(1, 1, 1, 0.3f);
            GUI.DrawTexture(new Rect(rect.x, rect.y + (i + 1) * height, rect.width, 1), whiteSolid);
            GUI.color = Color.white;
        }
        int index = 0;
        foreach (var type in (ResourceType[])Enum.GetValues(typeof(ResourceType)))
        {
            if (!type.isResource()) { continue; }
            // Resource columns start after the two name columns and are offset by the enum value,
            // so a value of 1 lands in column 3.
            float x = rect.x + width * 2 + width * ((int)type);
            Rect bg = new Rect(x, rect.y + index * height, width, height);
            GUI.Label(bg, type.ToString().Substring(0, 1));
            int buffer = 2;
            int innerBorder = 1;
            var guiColor = ResourceColor.getGui(type);
            GUI.color = guiColor;
            var color = guiColor;
            // The tinted bar spans the four rows below the header, inset 2 px on each side plus a
            // further 1 px border.
            var b = new Rect(x + buffer, rect.y + height, width - buffer * 2, height * 4);
            GUI.color = new Color(color.r, color.g, color.b, color.a * 0.25f);
            GUI.DrawTexture(new Rect(b.x + innerBorder, b.y + innerBorder, b.width - innerBorder * 2, b.height - innerBorder * 2 + 1), whiteSolid);
            GUI.color = Color.white;
        }
        GUI.Label(new Rect(rect.x + width * 2 + width * 4, rect.y + index * height, width, height), "TOTAL");
        index++;
        var defaultAlignment = GUI.skin.label.alignment;
        foreach (var kv in data)
        {
            var type = (CardType.Kind)kv.Key;
            Rect bg = new Rect(rect.x, rect.y + index * height, width * 2, height);
            GUI.skin.label.alignment = TextAnchor.MiddleLeft;
            // Names up to nine characters get an S appended, so CREATURE becomes CREATURES; longer
            // names are cut to seven characters plus a dot.
            string typeStr = type.ToString().Length <= 9 ? type.ToString() + "S" : (type.ToString().Substring(0, 7) + ".");
            GUI.Label(bg, typeStr);
            GUI.skin.label.alignment = defaultAlignment;
            int total = 0;
            foreach (var colorData in kv.Value)
            {
                // Each resource's counts are summed across all rows here to feed the bottom totals
                // row.
                if (!totals.ContainsKey(colorData.Key))
                {
                    totals.Add(colorData.Key, 0);
                }
                totals[colorData.Key] = totals[colorData.Key] + colorData.Value;
                var color = (int)colorData.Key;
                Rect b = new Rect(rect.x + width * 2 + width * (int)color, rect.y + index * height, width, height);
                GUI.Label(b, "" + colorData.Value);
                total += colorData.Value;
            }
            GUI.Label(new Rect(rect.x + width * 2 + width * 4, rect.y + index * height, width, height), "" + total);
            index++;
        }

        var totalsSum = 0;
        foreach (var total in totals)
        {
            Rect b = new Rect(rect.x + width * 2 + width * (int)total.Key, rect.y + index * height, width, height);
            GUI.Label(b, "" + total.Value);
            totalsSum += total.Value;
        }

        // The bottom TOTAL label and the grand sum are placed at fixed row 5, the last of the six
        // rows.
        Rect bg2 = new Rect(rect.x, rect.y + (5) * height, width * 2, height);
        GUI.skin.label.alignment = TextAnchor.MiddleLeft;
        GUI.Label(bg2, "TOTAL");
        GUI.skin.label.alignment = defaultAlignment;
        GUI.Label(new Rect(rect.x + width * 2 + width * 4, rect.y + (5) * height, width, height), "" + totalsSum);

        GUI.skin.label.fontSize = size;
    }
}
