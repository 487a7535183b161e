/*
 * Pairs a currency's description text with an image file name, both empty by default.
 */
namespace cct900
{
    internal class r_CurrencyDescription
    {
        internal string ms_Description = "";
        internal string ms_ImageFilename = "";
    }
}
