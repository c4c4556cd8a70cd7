namespace LabelCreator.Utils
{
    public static class TextParameterIds
    {
        /// <summary>
        /// The id of one language's text parameter, e.g. "TextLanguage_en-us".
        /// </summary>
        public static string TextLanguageId(string language)
        {
            return "TextLanguage_" + language;
        }
    }
}
