/*
 * Holds the set of languages chosen for a button, identified by Id, and a short label summarising
 * them. AddLanguage and RemoveLanguage change the list case-insensitively, raise
 * ButtonLanguageAdded or ButtonLanguageRemoved with Id and the language, and then rebuild the
 * label with GetLanguageTextLabel. The label setter raises LanguageLabelModifing before the change
 * and LanguageLabelModified after it, and does so only when the new label differs ignoring case.
 * RemoveLanguageLinks and RestoreLanguageLinks replay the removed or added events for every
 * current language without touching the list or the label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LabelCreator.Utils;

namespace LabelCreatorEdge.Models
{
    internal class LanguageBigButton
    {
        #region public events
        internal event TextModifiedHandler LanguageLabelModifing;
        internal event TextModifiedHandler LanguageLabelModified;
        internal event ButtonLanguageAddedHandler ButtonLanguageAdded;
        internal event ButtonLanguageRemovedHandler ButtonLanguageRemoved;
        #endregion public events

        #region private members
        /// <summary>
        /// Starts as the same label that GetLanguageTextLabel gives for no languages.
        /// </summary>
        private string languageLabel = "-";

        private List<string> languages = new List<string>();
        #endregion private members

        #region public properties

        internal string Id { get; set; }

        internal IEnumerable<string> Languages
        {
            get { return languages; }
        }

        internal string LanguageLabel
        {
            get { return languageLabel; }

            private set { SetLanguageLabel(value); }
        }

        private void SetLanguageLabel(string value)
        {
            if (string.Equals(languageLabel, value, StringComparison.InvariantCultureIgnoreCase))
                return;

            // Both events receive the new value, while handlers of the first event still see the
            // old value in LanguageLabel.
            LanguageLabelModifing?.Invoke(this, value);
            languageLabel = value;
            LanguageLabelModified?.Invoke(this, value);
        }
        #endregion public properties

        /// <summary>
        /// Adds a language.
        /// </summary>
        /// <param name="language">The language.</param>
        internal void AddLanguage(string language)
        {
            // Null, empty and case-insensitive duplicates are ignored, so no event fires for them.
            if (string.IsNullOrEmpty(language) || languages.Contains(language, StringComparer.InvariantCultureIgnoreCase))
            {
                return;
            }

            languages.Add(language);

            ButtonLanguageAdded?.Invoke(this, Id, language);
            LanguageLabel = GetLanguageTextLabel(Languages);
        }

        /// <summary>
        /// Removes the language.
        /// </summary>
        /// <param name="language">The language.</param>
        internal void RemoveLanguage(string language)
        {
            if (string.IsNullOrEmpty(language))
                return;

            int i = languages.FindIndex(n => string.Equals(n, language, StringComparison.InvariantCultureIgnoreCase));

            if (i < 0)
                return;

            languages.RemoveAt(i);

            ButtonLanguageRemoved?.Invoke(this, Id, language);
            LanguageLabel = GetLanguageTextLabel(Languages);
        }

        internal void RemoveLanguageLinks()
        {
            foreach (string language in languages)
            {
                ButtonLanguageRemoved?.Invoke(this, Id, language);
            }
        }

        internal void RestoreLanguageLinks()
        {
            foreach (string language in languages)
            {
                ButtonLanguageAdded?.Invoke(this, Id, language);
            }
        }

        /// <summary>
        /// Gets the language text label.
        /// </summary>
        /// <param name="languages">The languages.</param>
        /// <returns></returns>
        internal static string GetLanguageTextLabel(IEnumerable<string> languages)
        {
            // Null or empty input gives "-". Otherwise the label is the first language cut at the
            // first position where any later language differs or ends, with "*" marking the cut.
            if (languages == null || !languages.Any())
                return "-";

            string result = languages.First();

            foreach (string language in languages.Skip(1))
            {
                int l = language.Length;

                if (l != result.Length)
                {
                    // A longer language keeps result as its prefix but marks that more follows. l
                    // is capped at the old length so the loop below never reads past the end of
                    // either string.
                    if (l > result.Length)
                    {
                        l = result.Length;
                        result = result + "*";
                    }
                    else
                    {
                        result = result.Substring(0, l) + "*";
                    }
                }

                // Characters are compared case-sensitively, unlike the list itself. Example: en-us
                // then en-gb differ at index 3, giving en-*; adding en after that gives en*, since
                // en is shorter.
                for (int i = 0; i < l; i++)
                {
                    if (result[i] != language[i])
                    {
                        result = result.Substring(0, i) + "*";
                        break;
                    }
                }
            }

            return result;
        }
    }
}
