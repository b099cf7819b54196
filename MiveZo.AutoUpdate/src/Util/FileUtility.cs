/*
 * Formats byte counts for display, dividing by 1024 for each unit.
 */
namespace MiveZo.Util
{
    public class FileUtility
    {
        private static readonly string[] UNITS = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// Gives a readable size, e.g. 1572864 gives "1.5 MB".
        /// </summary>
        public static string CountSize(long bytes)
        {
            double size = bytes;
            int unit = 0;
            // The loop stops at TB, so 2048 TB shows as "2048 TB". Below 1024 nothing is divided,
            // so 1023 gives "1023 B".
            while (size >= 1024 && unit < UNITS.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return string.Format("{0:0.#} {1}", size, UNITS[unit]);
        }
    }
}
