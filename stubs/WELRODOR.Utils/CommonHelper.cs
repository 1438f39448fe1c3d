// Stand-in for the CommonHelper class of the outside WELRODOR.Utils library, which can't be had here.
namespace WELRODOR.Utils
{
    public static class CommonHelper
    {
        /// <summary>Reads "true"/"false" (any case) or "1"/"0"; anything else gives the default.</summary>
        public static bool GetBool(string text, bool defaultValue)
        {
            string value = (text ?? string.Empty).Trim();
            bool result;
            if (bool.TryParse(value, out result))
                return result;
            if (value == "1" || value == "0")
                return value == "1";
            return defaultValue;
        }
    }
}
