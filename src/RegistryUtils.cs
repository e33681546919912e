using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using ZwStart.Properties;

namespace ZwStart
{
    public static class RegistryUtils
    {
        /// <summary>
        /// Returns the key paths exactly depth levels below parentKey, joined with '\', for
        /// example "A\B" for depth 2. Depth below 1 gives an empty array. Subkeys that cannot be
        /// opened, and branches that are too shallow, add nothing.
        /// </summary>
        public static string[] GetSubKeys(this RegistryKey parentKey, int depth = 1)
        {
            if (depth < 1)
            {
                return new string[0];
            }

            if (depth == 1)
            {
                return parentKey.GetSubKeyNames();
            }

            List<string> result= new List<string>();

            var subKeys = parentKey.GetSubKeyNames();
            foreach (var curKeyName in subKeys)
            {
                using (var curKey = parentKey.OpenSubKey(curKeyName))
                {
                    if (curKey == null)
                    {
                        continue;
                    }
                    var leftSubKeys = GetSubKeys(curKey, depth - 1);
                    result.AddRange(leftSubKeys.Select(k => curKeyName + '\\' + k));
                }
            }

            return result.ToArray();
        }
    }
}
