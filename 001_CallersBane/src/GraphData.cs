using System.Collections.Generic;
using UnityEngine;

/// <summary>The counts of a chart: one row per card kind, holding a count for each T (a column).</summary>
public class GraphData<T> : Dictionary<CardType.Kind, Dictionary<T, int>> {
}

/// <summary>The colours the resources are shown in.</summary>
public static class ResourceColor {
    public static Color getGui(ResourceType type) {
        switch (type) {
            case ResourceType.GROWTH: return new Color(0.45f, 0.75f, 0.3f);
            case ResourceType.ENERGY: return new Color(0.95f, 0.75f, 0.2f);
            case ResourceType.ORDER: return new Color(0.35f, 0.55f, 0.9f);
            case ResourceType.DECAY: return new Color(0.65f, 0.35f, 0.75f);
            default: return Color.white;
        }
    }
}
