// Stand-in for the pendant's settings (DRAVEVIO.Robotics.Tps.Settings), read from the plain file
// pendant.cfg in the controller folder (CONTROLLER_DIR), one "section.attribute=value" a line.
using System;
using System.Collections.Generic;
using System.IO;

namespace DRAVEVIO.Robotics.Tps.Settings
{
    public enum UASViewLevelTypes
    {
        Low,
        High
    }

    public class TpsFPSystemSettings
    {
        private readonly Dictionary<string, string> _values;

        public TpsFPSystemSettings(string file)
        {
            if (file.Length == 0)
                file = Path.Combine(Environment.GetEnvironmentVariable("CONTROLLER_DIR"), "pendant.cfg");
            _values = KeyValueFile.Read(new StreamReader(file));
        }

        public string GetProperty(string section, string attribute)
        {
            string value;
            return _values.TryGetValue(section + "." + attribute, out value) ? value : string.Empty;
        }
    }
}

namespace DRAVEVIO.Robotics
{
    /// <summary>
    /// Reads and writes the stand-ins' plain "key=value" files.
    /// </summary>
    internal static class KeyValueFile
    {
        public static Dictionary<string, string> Read(TextReader reader)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            using (reader)
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int i = line.IndexOf('=');
                    if (i > 0)
                        values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }
            return values;
        }

        public static void Write(string file, Dictionary<string, string> values)
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in values)
                lines.Add(pair.Key + "=" + pair.Value);
            File.WriteAllLines(file, lines);
        }
    }
}
