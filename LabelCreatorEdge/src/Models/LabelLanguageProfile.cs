/*
 * Keeps one named label profile's language buttons and their language lists, handing each edit to
 * an owned LanguageBigButtons object and re-raising its added, removed and label-modified events
 * with this profile as sender. Label changes on the reserved empty button are filtered out before
 * they reach subscribers. CopyProfile builds an independent profile from another one's button
 * lists, and removing a language either moves it to the empty button or back to the default
 * button. Disposing or calling ClearEvents detaches the handlers and drops the buttons object, so
 * no other member should be called afterwards.
 */
using LabelCreatorEdge.Utils;

using System;
using System.Collections.Generic;
using System.Linq;

namespace LabelCreatorEdge.Models
{
    class LabelLanguageProfile : IDisposable
    {
        internal string ProfileName { get; set; }

        internal LanguageBigButtons LanguageBigButtons { get; private set; }

        /// <summary>
        /// Reserved button id that holds languages taken off the default button; its label changes
        /// are never forwarded.
        /// </summary>
        private const string EmptyButtonId = "text-lang-empty";

        /// <summary>
        /// Set by Dispose(bool) so that later Dispose calls return at once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Subscribes to the buttons object straight away; ClearEvents must detach these three
        /// handlers before the object is dropped.
        /// </summary>
        internal LabelLanguageProfile()
        {
            this.LanguageBigButtons = new LanguageBigButtons();
            this.LanguageBigButtons.ButtonLanguageLabelModified += this.LanguageBigButtons_ButtonLanguageLabelModified;
            this.LanguageBigButtons.ButtonLanguageAdded += this.LanguageBigButtons_ButtonLanguageAdded;
            this.LanguageBigButtons.ButtonLanguageRemoved += this.LanguageBigButtons_ButtonLanguageRemoved;
        }

        internal event LanguageLabelModifiedHandler ButtonLanguageLabelModified;
        internal event ButtonLanguageAddedHandler ButtonLanguageAdded;
        internal event ButtonLanguageRemovedHandler ButtonLanguageRemoved;

        #region public functions

        #region event handlers

        private void LanguageBigButtons_ButtonLanguageRemoved(object sender, string buttonId, string language)
        {
            ButtonLanguageRemoved?.Invoke(this, buttonId, language);
        }

        private void LanguageBigButtons_ButtonLanguageAdded(object sender, string buttonId, string language)
        {
            ButtonLanguageAdded?.Invoke(this, buttonId, language);
        }

        private void LanguageBigButtons_ButtonLanguageLabelModified(object sender, string buttonId, string label)
        {
            // Only label changes for real buttons reach subscribers; the empty button's changes
            // stop here.
            if (!EmptyButtonId.Equals(buttonId))
            {
                ButtonLanguageLabelModified?.Invoke(this, buttonId, label);
            }
        }

        #endregion event handlers

        /// <summary>
        /// Returns null when there is no source or the new name is null or empty; otherwise the
        /// copy has its own buttons object and subscriptions, and the source's event subscribers
        /// are not carried over.
        /// </summary>
        internal static LabelLanguageProfile CopyProfile(LabelLanguageProfile fromProfile, string newProfileName)
        {
            if (fromProfile == null || string.IsNullOrEmpty(newProfileName))
            {
                return null;
            }

            LabelLanguageProfile newProfile = new LabelLanguageProfile()
            {
                ProfileName = newProfileName
            };

            // Copies the language list of every button id in the source, keeping the button ids
            // unchanged.
            foreach (string buttonId in fromProfile.LanguageBigButtons.GetButtonIds())
            {
                newProfile.LanguageBigButtons.AddButtonLanguages(buttonId, fromProfile.LanguageBigButtons.GetButtonLanguages(buttonId));
            }

            return newProfile;
        }

        internal IEnumerable<string> GetLanguages()
        {
            return this.LanguageBigButtons.GetLanguages();
        }

        internal void RemoveButtonLanguages(IEnumerable<string> languagesToRemove)
        {
            this.LanguageBigButtons.RemoveButtonLanguages(languagesToRemove);
        }

        /// <summary>
        /// Languages added here always go to the button id given by
        /// EdgeControlsIds.DefaultLanguageButtonId.
        /// </summary>
        internal void AddDefaultButtonLanguages(IEnumerable<string> languagesToAdd)
        {
            this.LanguageBigButtons.AddButtonLanguages(EdgeControlsIds.DefaultLanguageButtonId(), languagesToAdd);
        }

        #region editor management

        internal void AddLanguageButtonLanguage(string buttonId, string language)
        {
            this.LanguageBigButtons.AddButtonLanguage(buttonId, language);
        }

        internal void AddLanguageButtonLanguages(string buttonId, IEnumerable<string> languagesToAdd)
        {
            this.LanguageBigButtons.AddButtonLanguages(buttonId, languagesToAdd);
        }

        /// <summary>
        /// Takes no button id: if the default button already lists the language (matched
        /// case-insensitively), it is added to the empty button, otherwise to the default button.
        /// </summary>
        internal void RemoveLanguageButtonLanguage(string language)
        {
            string defaultButtonId = EdgeControlsIds.DefaultLanguageButtonId();

            string targetButtonId = this.LanguageBigButtons.GetButtonLanguages(defaultButtonId).Contains(language, StringComparer.InvariantCultureIgnoreCase) ?
                EmptyButtonId : defaultButtonId;
            
            this.LanguageBigButtons.AddButtonLanguage(targetButtonId, language);
        }

        internal void RemoveLanguageButton(string buttonId)
        {
            this.LanguageBigButtons.RemoveButton(buttonId);
        }

        internal void AddLanguageButton(string buttonId)
        {
            this.LanguageBigButtons.AddButton(buttonId);
        }

        /// <summary>
        /// Returns null for a null or empty id. Otherwise returns SelectableItem&lt;bool, string&gt;
        /// pairs with the selected languages first, each group in alphabetical order. Example: with
        /// languages de, en-us, fr and fr, de selected, the result is de, fr (selected), then en-us.
        /// </summary>
        internal object[] GetLanguageButtonLanguageList(string buttonId)
        {
            // Guard against a null or empty id before the buttons object is queried.
            if (string.IsNullOrEmpty(buttonId))
            {
                return null;
            }

            // Materialised once so that the per-language lookup below does not re-run the query.
            List<string> selectedLanguages = this.LanguageBigButtons.GetButtonLanguages(buttonId).ToList();
            // A language counts as selected when the button lists it under a case-insensitive
            // invariant comparison; the sort then uses the default string comparer on the text.
            IEnumerable<SelectableItem<bool, string>> languages = this.LanguageBigButtons.GetLanguages()
                .Select(n => new SelectableItem<bool, string>(selectedLanguages.FirstOrDefault(y => string.Equals(n, y, StringComparison.InvariantCultureIgnoreCase)) != null, n))
                .OrderBy(o => o.text).ToList();

            // The two passes over the sorted list keep each group's alphabetical order while
            // putting the selected group first.
            return languages.Where(n => n.selected).Concat(languages.Where(n => !n.selected)).ToArray();
        }

        /// <summary>
        /// Null for a null or empty id, otherwise the buttons object's list for that button.
        /// </summary>
        internal IEnumerable<string> GetLanguageButtonSelectedLanguages(string buttonId)
        {
            if (string.IsNullOrEmpty(buttonId))
            {
                return null;
            }

            return this.LanguageBigButtons.GetButtonLanguages(buttonId);
        }

        internal IEnumerable<string> GetButtonsFirstLanguages()
        {
            return this.LanguageBigButtons.GetButtonsFirstLanguages();
        }

        #region label refresh

        internal void RefreshButtonLanguageLabels()
        {
            this.LanguageBigButtons.RefreshButtonLanguageLabels();
        }

        #endregion label refresh

        #endregion editor management

        #region language link management

        /// <summary>
        /// Removal and RestoreLanguageLinks are both delegated as they are; callers pair them.
        /// </summary>
        internal void RemoveLanguageLinks()
        {
            this.LanguageBigButtons.RemoveLanguageLinks();

        }

        internal void RestoreLanguageLinks()
        {
            this.LanguageBigButtons.RestoreLanguageLinks();
        }

        #region event subscriptions

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose (disposing true) detaches events; the finalizer path just sets
        /// the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                ClearEvents();
            }

            disposed = true;
        }

        /// <summary>
        /// Returns at once once the buttons object has been released, so a repeated call or a call
        /// after Dispose does nothing.
        /// </summary>
        internal void ClearEvents()
        {
            if (this.LanguageBigButtons == null)
            {
                return;
            }

            this.LanguageBigButtons.ButtonLanguageLabelModified -= this.LanguageBigButtons_ButtonLanguageLabelModified;
            this.LanguageBigButtons.ButtonLanguageAdded -= this.LanguageBigButtons_ButtonLanguageAdded;
            this.LanguageBigButtons.ButtonLanguageRemoved -= this.LanguageBigButtons_ButtonLanguageRemoved;
            // Unsubscribed before disposal so that events raised while disposing are not
            // forwarded.
            this.LanguageBigButtons.Dispose();
            this.LanguageBigButtons = null;
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~LabelLanguageProfile()
        {
            Dispose(false);
        }

        #endregion event subscriptions

        #endregion language link management

        #endregion public functions
    }
}
