using System;
using System.IO;
using System.Collections.Generic;

namespace Shared
{
    public class Configuration
    {
        private Dictionary<string, string> Values = new Dictionary<string, string>();

        /// <summary>
        /// Reads Key=Value lines; the path uses '\' as separator and a relative path is taken
        /// from the program's own folder.
        /// </summary>
        public Configuration(string Path)
        {
            Path = Path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            Path = System.IO.Path.Combine(AppContext.BaseDirectory, Path);

            foreach (string Line in File.ReadAllLines(Path))
            {
                string Entry = Line.Trim();
                int Split = Entry.IndexOf('=');
                if (Entry.Length == 0 || Entry.StartsWith("#") || Split < 0) continue;

                this.Values[Entry.Substring(0, Split).Trim()] = Entry.Substring(Split + 1).Trim();
            }
        }

        public string Get(string Key, string Default)
        {
            string Value;
            return this.Values.TryGetValue(Key, out Value) ? Value : Default;
        }
    }
}
