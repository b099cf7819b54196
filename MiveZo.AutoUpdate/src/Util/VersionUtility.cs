/*
 * Helpers to compare version strings and read a file's version resource.
 */
using System;
using System.Diagnostics;

namespace MiveZo.Util
{
    public class VersionUtility
    {
        /// <summary>
        /// Compares each component as a number, so "1.10" ranks above "1.9". Unparsable input such
        /// as null, "1" or text counts as equal and returns 0.
        /// </summary>
        public static int VersionCompare(string version1,string version2)
        {
            try
            {
                Version v1 = new Version(version1);
                Version v2 = new Version(version2);
                return v1.CompareTo(v2);
            }
            catch {
                return 0;
            }
        }
        public static FileVersionInfo GetFileVersion(string filePath)
        {
            return FileVersionInfo.GetVersionInfo(filePath);
        }
    }
}
