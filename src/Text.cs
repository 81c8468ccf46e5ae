/*
 * Gives the Spanish text only when the selected language is Spanish, otherwise English.
 */
namespace SpiritPick
{
    internal static class Text
    {
        internal static string T(string en, string es) => Localization.instance?.GetSelectedLanguage() == "Spanish" ? es : en;
    }
}
