/*
 * Name, width and height of one adventure map.
 */
using System;

public class AdventureMapInfo {
    public String name;
    public int w;
    public int h;

    public AdventureMapInfo(string name, int w, int h) {
        this.name = name;
        this.w = w;
        this.h = h;
    }
}
