/*
 * Reads the news text from the file named by news.file and stores it as the news var. A blank
 * setting does nothing and returns false.
 */
using System;
using System.IO;
using System.Text;

namespace CallersBane.Server.Host
{
    /// The news text, read from the file `news.file` points at and stored as the news var.
    public static class NewsSetting
    {
        public const string ConfigKey = "news.file";
        public const string VarKey = "news";

        public static bool Apply(ServerConfig config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));
            string path = config.Get(ConfigKey)?.Trim();
            if (string.IsNullOrEmpty(path)) return false;
            // A named file that is missing, or whose text is empty, throws instead of clearing the
            // news.
            if (!File.Exists(path)) throw new ArgumentException("news.file: no such file: " + path);
            // CRLF line ends become LF, and trimming happens before the emptiness check, so a file
            // of blank lines counts as empty.
            string text = File.ReadAllText(path, Encoding.UTF8).Replace("\r\n", "\n").Trim();
            if (text.Length == 0) throw new ArgumentException("news.file: the file is empty: " + path);
            platform.model.entity.vars.VarEntity.Set(VarKey, text);
            platform.model.entity.Dao.CloseEntityManager();
            return true;
        }
    }
}
