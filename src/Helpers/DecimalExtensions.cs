using System.Globalization;

namespace TozinProject.Helpers
{
    public static class DecimalExtensions
    {
        /// <summary>
        /// Groups thousands with "," and shows up to the given decimals, as the number text boxes
        /// do: 395000 gives "395,000" and 1234.5 gives "1,234.5".
        /// </summary>
        public static string ThousandSeparator(this decimal value, int decimals)
        {
            return value.ToString("#,0." + new string('#', decimals), CultureInfo.InvariantCulture);
        }
    }
}
