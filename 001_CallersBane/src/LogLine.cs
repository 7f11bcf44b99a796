/*
 * One timestamped log record with a level, text and optional tag, formatted as time, then the tag
 * between colons, then the text.
 */
using System;

public class LogLine {
    public LogLevel level;
    public string text;
    public DateTime time;
    public string tag = String.Empty;

    public LogLine(LogLevel level, string text) {
        this.level = level;
        this.text = text;
        // This is local time taken when the line is created, not when it is output.
        this.time = DateTime.Now;
    }

    public string getDefaultFormatting() {
        return this.time.ToString() + " :" + this.tag + ": " + this.text;
    }

    public override string ToString() {
        return getDefaultFormatting();
    }
}
