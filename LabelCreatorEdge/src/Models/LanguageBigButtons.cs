/*
 * Holds an ordered list of language buttons plus a map from upper-cased language key to the button
 * that owns that language. Adding a language to a button first takes it from any other button in
 * the map, then records the new owner, so additions move a language rather than duplicate it. Each
 * button's label, add and remove events are relayed upward with this collection as sender and the
 * button id attached. Queries read languages straight from the buttons, while the map only decides
 * ownership. Disposal unhooks the buttons and drops the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LabelCreator.Utils;

namespace LabelCreatorEdge.Models
{
    internal class LanguageBigButtons : IDisposable
    {
        /// <summary>
        /// Insertion order is kept; GetButtonIds, GetLanguages and GetButtonsFirstLanguages follow
        /// it.
        /// </summary>
        private List<LanguageBigButton> buttons = new List<LanguageBigButton>();
        /// <summary>
        /// Keys come from LanguageKey and also compare ignoring case, so "en" and "EN" share one
        /// entry whose value is the owning button.
        /// </summary>
        private Dictionary<string, LanguageBigButton> languages = new Dictionary<string, LanguageBigButton>(StringComparer.OrdinalIgnoreCase);

        internal event LanguageLabelModifiedHandler ButtonLanguageLabelModified;
        internal event ButtonLanguageAddedHandler ButtonLanguageAdded;
        internal event ButtonLanguageRemovedHandler ButtonLanguageRemoved;

        /// <summary>
        /// Built fresh on each read from copied language lists, so changing the result leaves the
        /// buttons untouched.
        /// </summary>
        internal Dictionary<string, List<string>> ButtonsLanguages => buttons.ToDictionary(n => n.Id, n => n.Languages.ToList(), StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Null or empty ids are ignored; an id matching an existing button in any case reuses it.
        /// </summary>
        internal void AddButton(string buttonId)
        {
            if (string.IsNullOrEmpty(buttonId)) return;

            FindOrAddButtonInternal(buttonId);
        }

        /// <summary>
        /// Linear, case-insensitive scan; null when no button matches.
        /// </summary>
        private LanguageBigButton FindButtonInternal(string buttonId)
        {
            return buttons.FirstOrDefault(n => string.Equals(n.Id, buttonId, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// The three event hooks are added only when a button is created, so each button is wired
        /// once.
        /// </summary>
        private LanguageBigButton FindOrAddButtonInternal(string buttonId)
        {
            var button = FindButtonInternal(buttonId);
            if (button == null)
            {
                button = new LanguageBigButton { Id = buttonId };
                button.LanguageLabelModified += Button_LanguageLabelModified;
                button.ButtonLanguageAdded += Button_ButtonLanguageAdded;
                button.ButtonLanguageRemoved += Button_ButtonLanguageRemoved;

                buttons.Add(button);
            }

            return button;
        }

        private void Button_ButtonLanguageRemoved(object sender, string buttonId, string language)
        {
            ButtonLanguageRemoved?.Invoke(this, buttonId, language);
        }

        private void Button_ButtonLanguageAdded(object sender, string buttonId, string language)
        {
            ButtonLanguageAdded?.Invoke(this, buttonId, language);
        }

        /// <summary>
        /// sender is always a LanguageBigButton, since only buttons created in
        /// FindOrAddButtonInternal are hooked here.
        /// </summary>
        private void Button_LanguageLabelModified(object sender, string newText)
        {
            OnButtonLanguageLabelModified((LanguageBigButton)sender, newText);
        }

        /// <summary>
        /// Re-announces each button's current label, used when a profile becomes current.
        /// </summary>
        internal void RefreshButtonLanguageLabels()
        {
            foreach (var button in buttons)
            {
                OnButtonLanguageLabelModified(button, button.LanguageLabel);
            }
        }

        private void OnButtonLanguageLabelModified(LanguageBigButton button, string newText)
        {
            ButtonLanguageLabelModified?.Invoke(this, button.Id, newText);
        }

        /// <summary>
        /// Unknown ids are ignored.
        /// </summary>
        internal void RemoveButton(string buttonId)
        {
            var button = FindButtonInternal(buttonId);
            if (button != null)
            {
                buttons.Remove(button);
                button.LanguageLabelModified -= Button_LanguageLabelModified;
                // Its languages leave the map, so no later move reaches the removed button.
                foreach (var key in languages.Where(n => n.Value == button).Select(n => n.Key).ToList())
                {
                    languages.Remove(key);
                }
            }
        }

        internal void AddButtonLanguage(string buttonId, string language)
        {
            if (string.IsNullOrEmpty(buttonId) || string.IsNullOrEmpty(language)) return;

            AddButtonLanguage(FindOrAddButtonInternal(buttonId), language);
        }

        /// <summary>
        /// The button is created even when languages is empty.
        /// </summary>
        internal void AddButtonLanguages(string buttonId, IEnumerable<string> languages)
        {
            if (string.IsNullOrEmpty(buttonId) || (languages == null)) return;

            var button = FindOrAddButtonInternal(buttonId);
            foreach (var language in languages)
            {
                AddButtonLanguage(button, language);
            }
        }

        private string LanguageKey(string language)
        {
            return language?.ToUpperInvariant();
        }

        /// <summary>
        /// Example: "fr" owned by B1, then "FR" added to B2: key "FR" finds B1, B1 drops it, B2
        /// gains "FR" and the map points "FR" at B2.
        /// </summary>
        private void AddButtonLanguage(LanguageBigButton button, string language)
        {
            if (string.IsNullOrEmpty(language)) return;

            // only allow a single language
            var key = LanguageKey(language);
            // A language the button already owns stays where it is.
            if (languages.TryGetValue(key, out var lbButton) && lbButton != button)
            {
                // Remove the language from the existing button.
                lbButton?.RemoveLanguage(key);
            }

            if (button != null)
            {
                // Add the language to the button
                button.AddLanguage(language);
            }

            // Add button language to all languages
            languages[key] = button;
        }

        private void RemoveButtonLanguage(LanguageBigButton button, string language)
        {
            if (string.IsNullOrEmpty(language)) return;

            // only allow a single language
            var key = LanguageKey(language);
            if (languages.TryGetValue(key, out var lbButton))
            {
                // Remove the language from the existing button.
                lbButton?.RemoveLanguage(key);
            }

            if (button != null)
            {
                // Add the language to the button
                button.AddLanguage(language);
            }

            // Add button language to all languages
            languages[key] = button;
        }

        /// <summary>
        /// Takes the language from whichever button owns it and drops the map entry; an unowned
        /// language is a no-op.
        /// </summary>
        internal void RemoveButtonLanguage(string language)
        {
            if (string.IsNullOrEmpty(language)) return;

            // only allow a single language
            var key = LanguageKey(language);
            if (languages.TryGetValue(key, out var button))
            {
                // Remove the language from the existing button.
                button?.RemoveLanguage(language);
                languages.Remove(key);
            }
        }

        /// <summary>
        /// Null is tolerated; each language is removed in turn through RemoveButtonLanguage.
        /// </summary>
        internal void RemoveButtonLanguages(IEnumerable<string> languagesToRemove)
        {
            if (languagesToRemove == null) return;

            foreach (var language in languagesToRemove)
            {
                RemoveButtonLanguage(language);
            }
        }

        internal void RemoveLanguageLinks()
        {
            foreach (var button in buttons)
            {
                button.RemoveLanguageLinks();
            }
        }

        internal void RestoreLanguageLinks()
        {
            foreach (var button in buttons)
            {
                button.RestoreLanguageLinks();
            }
        }

        /// <summary>
        /// Lazy: the ids are read from the live list only when enumerated.
        /// </summary>
        internal IEnumerable<string> GetButtonIds()
        {
            return buttons.Select(n=>n.Id);
        }

        /// <summary>
        /// An unknown id yields an empty sequence, not null.
        /// </summary>
        internal IEnumerable<string> GetButtonLanguages(string buttonId)
        {
            var button = buttons.FirstOrDefault(n => string.Equals(n.Id, buttonId, StringComparison.InvariantCultureIgnoreCase));
            return button?.Languages ?? Enumerable.Empty<string>();
        }

        internal IEnumerable<string> GetLanguages()
        {
            return buttons.SelectMany(n => n.Languages);
        }

        /// <summary>
        /// Skips buttons with no languages. Example: B1 [de, fr], B2 [], B3 [en] gives de, en.
        /// </summary>
        internal IEnumerable<string> GetButtonsFirstLanguages()
        {
            return buttons.Where(n => (n.Languages != null) && (n.Languages.Count() > 0)).Select(n => n.Languages.FirstOrDefault());
        }

        /// <summary>
        /// Returns "-" for an unknown id or a null label.
        /// </summary>
        internal string GetButtonLanguageLabel(string buttonId)
        {
            var button = buttons.FirstOrDefault(n => string.Equals(n.Id, buttonId, StringComparison.InvariantCultureIgnoreCase));
            return button?.LanguageLabel ?? "-";
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                ClearButtons();
            }

            disposed = true;
        }

        /// <summary>
        /// Unhooks every button, then nulls the list; the language map is left as it is.
        /// </summary>
        internal void ClearButtons()
        {
            if (buttons == null) return;

            foreach (var button in buttons)
            {
                button.LanguageLabelModified -= Button_LanguageLabelModified;
                button.ButtonLanguageAdded -= Button_ButtonLanguageAdded;
                button.ButtonLanguageRemoved -= Button_ButtonLanguageRemoved;
            }
            buttons.Clear();
            buttons = null;
        }

        /// <summary>
        /// Finalizer path passes false, so no buttons are touched here.
        /// </summary>
        ~LanguageBigButtons()
        {
            Dispose(false);
        }
        private bool disposed = false;
        #endregion
    }
}
