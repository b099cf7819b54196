using System.Text;

namespace MiveZo.Util
{
    public class EncodeUtility
    {
        /// <summary>
        /// Returns UTF-8 when the charset is empty or unknown.
        /// </summary>
        public static Encoding GetEncoding(string charset)
        {
            try
            {
                if (!string.IsNullOrEmpty(charset))
                {
                    return Encoding.GetEncoding(charset);
                }
            }
            catch { }
            return Encoding.UTF8;
        }
    }
}
