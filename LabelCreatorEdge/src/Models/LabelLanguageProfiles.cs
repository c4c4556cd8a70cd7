/*
 * Keeps named profiles of language buttons, with one of them current, and exposes the current
 * profile's buttons and languages to callers. SetCurrentProfile switches profiles: it calls
 * RemoveLanguageLinks on the old one, finds or creates the new one, restores its links, adds any
 * missing buttons and re-raises every label. A newly created profile is copied from the current
 * profile when one exists, so only the first profile starts empty. Events from every profile are
 * re-raised with this object as sender, so listeners subscribe once here. Saved data lives under
 * "LabelLanguages.LabelFiles.<profile>", with one comma-joined language list per button.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LabelCreator.Data;
using LabelCreator.Utils;

namespace LabelCreatorEdge.Models
{
    public class LabelLanguageProfiles : IDisposable
    {
        /// <summary>
        /// Keys compare ordinal-ignore-case, so "Default" and "default" name one profile;
        /// ClearEvents sets this to null.
        /// </summary>
        internal Dictionary<string, LabelLanguageProfile> Profiles { get; private set; } = new Dictionary<string, LabelLanguageProfile>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Null until SetCurrentProfile first runs, and null again after ClearEvents.
        /// </summary>
        internal LabelLanguageProfile CurrentProfile { get; private set; }

        /// <summary>
        /// Raised with this object as sender whenever any profile in Profiles raises its own event
        /// of the same kind.
        /// </summary>
        internal event LanguageLabelModifiedHandler ButtonLanguageLabelModified;
        internal event ButtonLanguageAddedHandler ButtonLanguageAdded;
        internal event ButtonLanguageRemovedHandler ButtonLanguageRemoved;

        /// <summary>
        /// The old profile's links are removed before the new profile's are restored. buttons must
        /// not be null. Matching ignores case: with buttons {"A","b"} and a profile already holding
        /// "B", only "A" is added.
        /// </summary>
        internal void SetCurrentProfile(string profileName, IEnumerable<string> buttons)
        {
            CurrentProfile?.RemoveLanguageLinks();

            CurrentProfile = FindOrAddProfile(profileName);

            CurrentProfile.RestoreLanguageLinks();

            // Ensure current profile language buttons contains buttons set for new profile.
            foreach (var button in buttons.Except(CurrentProfile.LanguageBigButtons.GetButtonIds(), StringComparer.OrdinalIgnoreCase))
            {
                CurrentProfile.AddLanguageButton(button);
            }

            // Reissues every button's label so listeners show the newly current profile.
            CurrentProfile.RefreshButtonLanguageLabels();
        }

        internal const string LabelLanguages = "LabelLanguages";
        internal const string LabelFiles = "LabelFiles";
        internal const string LabelFileKey = "LabelFile";

        /// <summary>
        /// Joins languages on save; its first character splits them on load.
        /// </summary>
        internal const string LanguageDelimiter = ",";

        private LabelLanguageProfile FindOrAddProfile(string profileName)
        {
            if (!Profiles.TryGetValue(profileName, out var profile))
            {
                // A profile first reached here becomes a copy of CurrentProfile under the new
                // name, or an empty one when nothing is current yet.
                profile = CurrentProfile == null ? new LabelLanguageProfile {ProfileName = profileName} : LabelLanguageProfile.CopyProfile(CurrentProfile, profileName);
                Profiles[profileName] = profile;

                // Subscribed only when the profile is created, so each profile is wired exactly
                // once.
                profile.ButtonLanguageLabelModified += Profile_ButtonLanguageLabelModified;
                profile.ButtonLanguageAdded += Profile_ButtonLanguageAdded;
                profile.ButtonLanguageRemoved += Profile_ButtonLanguageRemoved;
            }

            return profile;
        }

        /// <summary>
        /// Profile handlers only swap the sender for this object and pass buttonId and language or
        /// label through.
        /// </summary>
        private void Profile_ButtonLanguageRemoved(object sender, string buttonId, string language)
        {
            ButtonLanguageRemoved?.Invoke(this, buttonId, language);
        }

        private void Profile_ButtonLanguageAdded(object sender, string buttonId, string language)
        {
            ButtonLanguageAdded?.Invoke(this, buttonId, language);
        }

        private void Profile_ButtonLanguageLabelModified(object sender, string buttonId, string label)
        {
            ButtonLanguageLabelModified?.Invoke(this, buttonId, label);
        }

        /// <summary>
        /// Does nothing when languages is null or no profile is current.
        /// </summary>
        internal void SetProfileLanguages(IEnumerable<string> languages)
        {
            if ((languages == null) || (CurrentProfile == null)) return;

            SetProfileLanguages(CurrentProfile, languages);
        }

        internal void SetProfileLanguages(LabelLanguageProfile profile, IEnumerable<string> languages)
        {
            if ((languages == null) || (profile == null))  return;

            // existingLanguagesList is a snapshot taken before any removal, so both differences
            // compare against the old state. Example: existing {en, fr}, requested {FR, de}: en is
            // removed, de is added, fr stays since matching ignores case.
            var languagesList = languages.ToList();

            var existingLanguagesList = profile.GetLanguages().ToList();

            // Remove languages
            var removeLanguages = existingLanguagesList.Except(languagesList, StringComparer.OrdinalIgnoreCase);
            profile.RemoveButtonLanguages(removeLanguages);

            // Add languages
            var addLanguages = languagesList.Except(existingLanguagesList, StringComparer.OrdinalIgnoreCase);
            profile.AddDefaultButtonLanguages(addLanguages);
        }

        internal void AddLanguageButtonLanguage(string buttonId, string language)
        {
            // Needs a current profile; CurrentProfile is passed on without a check.
            AddLanguageButtonLanguage(CurrentProfile, buttonId, language);
        }

        internal void AddLanguageButtonLanguage(LabelLanguageProfile profile, string buttonId, string language)
        {
            profile.AddLanguageButtonLanguage(buttonId, language);
        }

        internal void AddLanguageButtonLanguages(LabelLanguageProfile profile, string buttonId, IEnumerable<string> languages)
        {
            if ((profile == null) || string.IsNullOrEmpty(buttonId) || (languages == null)) return;

            profile.AddLanguageButtonLanguages(buttonId, languages);
        }

        internal void RemoveLanguageButtonLanguage(string language)
        {
            CurrentProfile?.RemoveLanguageButtonLanguage(language);
        }

        internal void RemoveLanguageButton(string buttonId)
        {
            CurrentProfile?.RemoveLanguageButton(buttonId);
        }

        internal void AddLanguageButton(string buttonId)
        {
            CurrentProfile?.AddLanguageButton(buttonId);
        }

        /// <summary>
        /// These current-profile queries return null when no profile is current.
        /// </summary>
        internal object[] GetLanguageButtonLanguageList(string buttonId)
        {
            return CurrentProfile?.GetLanguageButtonLanguageList(buttonId);
        }

        internal IEnumerable<string> GetLanguageButtonSelectedLanguages(string buttonId)
        {
            return CurrentProfile?.GetLanguageButtonSelectedLanguages(buttonId);
        }

        internal IEnumerable<string> GetButtonsFirstLanguages()
        {
            return CurrentProfile?.GetButtonsFirstLanguages();
        }

        /// <summary>
        /// Writes one value per button of every profile. Example: profile "P1" with button "B1"
        /// holding en and fr sets key "B1" under "LabelLanguages.LabelFiles.P1" to "en,fr"; a
        /// button with no languages stores an empty string.
        /// </summary>
        internal void GetLabelCreatorData(LabelCreatorData data)
        {
            var path = LabelFilesPath();
            foreach (var profile in Profiles)
            {
                var buttonIds = profile.Value.LanguageBigButtons.GetButtonIds();
                foreach (var buttonId in buttonIds)
                {
                    var fullPath = $"{path}.{profile.Key}";
                    data.SetDataValue(fullPath, buttonId, string.Join(LanguageDelimiter, profile.Value.LanguageBigButtons.GetButtonLanguages(buttonId)));
                }
            }
        }

        /// <summary>
        /// Reverses GetLabelCreatorData: each saved child names a profile and its items map button
        /// ids to comma lists. Missing profiles go through FindOrAddProfile, so they are copied
        /// from CurrentProfile when one exists; CurrentProfile itself is not changed. Nothing
        /// happens when the path is absent.
        /// </summary>
        internal void SetLabelCreatorData(LabelCreatorData data)
        {
            var labelFilesPath = LabelFilesPath();
            var labelFiles = data.FindDataSerializable(labelFilesPath);
            if (labelFiles == null) return;

            foreach (var profile in labelFiles.Array)
            {
                var labelProfile = FindOrAddProfile(profile.Name);

                foreach (var item in profile.Values.Items)
                {
                    AddLanguageButtonLanguages(labelProfile, item.Key, item.Value.Split(LanguageDelimiter[0]));
                }
            }
        }

        /// <summary>
        /// Always "LabelLanguages.LabelFiles".
        /// </summary>
        private static string LabelFilesPath()
        {
            return $"{LabelLanguages}.{LabelFiles}";
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The finalizer passes false, so profiles are not touched from the finalizer thread;
        /// disposed makes repeat calls no-ops.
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
        /// Unhooks and disposes every profile, then nulls Profiles and CurrentProfile; members that
        /// use Profiles unchecked must not run afterwards.
        /// </summary>
        internal void ClearEvents()
        {
            if (Profiles == null) return;

            foreach (var profile in Profiles.Values)
            {
                profile.ButtonLanguageLabelModified -= Profile_ButtonLanguageLabelModified;
                profile.ButtonLanguageAdded -= Profile_ButtonLanguageAdded;
                profile.ButtonLanguageRemoved -= Profile_ButtonLanguageRemoved;

                profile.Dispose();
            }

            Profiles.Clear();
            Profiles = null;

            CurrentProfile = null;
        }
    
        ~LabelLanguageProfiles()
        {
            Dispose(false);
        }
        private bool disposed = false;
        #endregion
    }
}
