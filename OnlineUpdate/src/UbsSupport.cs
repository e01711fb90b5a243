using System;
using System.Collections.Generic;
using System.IO;

namespace UbsUtils
{
    /// <summary>
    /// Language file support. A .ubs file is UTF-8 text with one entry a line, written "!id!text".
    /// </summary>
    public class UbsSupport
    {
        private readonly Dictionary<string, string> m_Texts = new Dictionary<string, string>();

        //-------------------------------------------------------------
        //  Loads the language file; a bare name is looked up in the program's folder.
        //  A missing file loads nothing.
        //-------------------------------------------------------------
        public void LoadUBS(string fileName)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            if (!File.Exists(path))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                string id, text;
                if (Split(line, out id, out text))
                {
                    m_Texts[id] = text;
                }
            }
        }

        //-------------------------------------------------------------
        //  "!id!German text": the loaded text for id, else the German text.
        //-------------------------------------------------------------
        public string UBSS(string entry)
        {
            string id, text, loaded;
            if (!Split(entry, out id, out text))
            {
                return entry;
            }
            return m_Texts.TryGetValue(id, out loaded) ? loaded : text;
        }

        private static bool Split(string entry, out string id, out string text)
        {
            id = text = string.Empty;
            int end = entry.StartsWith("!") ? entry.IndexOf('!', 1) : -1;
            if (end < 0)
            {
                return false;
            }
            id = entry.Substring(1, end - 1);
            text = entry.Substring(end + 1);
            return true;
        }
    }
}
