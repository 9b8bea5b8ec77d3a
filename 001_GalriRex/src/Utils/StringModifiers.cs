using System.Text.RegularExpressions;

namespace GalriRex.Utils
{
    public static class StringModifiers
    {
        /// <summary>
        /// Puts back the space that a saved region lost: "NewYork" gives "New York".
        /// </summary>
        public static string SeparateDoubleWordRegion(string region)
        {
            return Regex.Replace(region, "(?<=[a-z])(?=[A-Z])", " ");
        }
    }
}
