// Stand-in for the I2 Localization library: no translation data ships with it, so a term reads back
// as its own key.
namespace I2.Loc
{
    public static class LocalizationManager
    {
        public static string GetTranslation(string Term)
        {
            return Term;
        }
    }
}
