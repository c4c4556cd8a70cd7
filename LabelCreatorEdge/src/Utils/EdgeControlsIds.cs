using System;

namespace LabelCreatorEdge.Utils
{
    /// <summary>
    /// Ids of the front end's text controls and their language buttons. The language button of text
    /// control "text" is "text-lang"; the n-th added text editor is "text1", "text2", ...
    /// </summary>
    public static class EdgeControlsIds
    {
        private const string DefaultTextId = "text";
        private const string LanguageButtonSuffix = "-lang";

        public static string TextLanguageButtonId(string controlId)
        {
            return controlId + LanguageButtonSuffix;
        }

        /// <summary>
        /// Gets the text control id of a language button id; null for any other id.
        /// </summary>
        public static string TextIdFromLanguageButtonId(string buttonId)
        {
            if (buttonId == null || buttonId.Length <= LanguageButtonSuffix.Length || !buttonId.EndsWith(LanguageButtonSuffix, StringComparison.Ordinal))
            {
                return null;
            }

            return buttonId.Substring(0, buttonId.Length - LanguageButtonSuffix.Length);
        }

        public static string DefaultLanguageButtonId()
        {
            return TextLanguageButtonId(DefaultTextId);
        }

        public static string TextLanguageEditId(int index)
        {
            return DefaultTextId + index;
        }
    }
}
