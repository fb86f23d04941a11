// Stand-in for the pendant's resource manager (DRAVEVIO.Robotics.Tps.Resources): the texts come from
// the plain key=text table resources.txt; the pendant's art is missing, so images are blank.
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace DRAVEVIO.Robotics.Tps.Resources
{
    public class TpsResourceManager
    {
        private static readonly Dictionary<string, string> Texts = KeyValueFile.Read(
            new StreamReader(typeof(TpsResourceManager).Assembly.GetManifestResourceStream("resources.txt")));

        public string GetString(string key)
        {
            string text;
            return Texts.TryGetValue(key, out text) ? text : key;
        }

        public Image GetImage(string name)
        {
            return new Bitmap(16, 16);
        }
    }
}
