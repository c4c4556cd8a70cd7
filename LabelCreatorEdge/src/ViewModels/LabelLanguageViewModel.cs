/*
 * Connects the label-file model, the set of label text editors and the language profiles. When
 * label files are updated, their first file's id picks the current profile, and the files'
 * languages become that profile's languages. Text editors are kept in a map from each editor id to
 * the id it was added after. Adding, restoring or removing an editor raises the matching event,
 * and removing one also releases the languages chosen on its button. Editor entries and profile
 * data are saved to and loaded from LabelCreatorData under a dotted section path. Profile events
 * are re-raised with this view model as sender until ClearEvents detaches them.
 */
using LabelCreator.D365;
using LabelCreator.Models;
using LabelCreatorEdge.Models;
using LabelCreatorEdge.Utils;
using LabelCreator.Data;
using System.Collections.Generic;
using System.Linq;
using System;

namespace LabelCreatorEdge.ViewModels
{
    public class LabelLanguageViewModel : IDisposable
    {
        public LabelLanguageProfiles Profiles { get; private set; }

        /// <summary>
        /// Maps each editor id to the previous editor id it was added after; keys are compared
        /// ordinally ignoring case.
        /// </summary>
        private Dictionary<string, string> labelTextEditors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private bool disposed;

        internal event LanguageLabelModifiedHandler ButtonLanguageLabelModified;
        internal event LabelTextEditorAddedHandler LabelTextEditorAdded;
        internal event LabelTextEditorRemovedHandler LabelTextEditorRemoved;
        internal event ButtonLanguageAddedHandler ButtonLanguageAdded;
        internal event ButtonLanguageRemovedHandler ButtonLanguageRemoved;

        /// <summary>
        /// Second segment of the data path, joined after LabelLanguageProfiles.LabelLanguages with
        /// a dot.
        /// </summary>
        internal const string LabelTextEditors = nameof(LabelTextEditors);

        #region public functions

        public LabelLanguageViewModel()
        {
            Profiles = new LabelLanguageProfiles();
            Profiles.ButtonLanguageLabelModified += Profiles_ButtonLanguageLabelModified;
            Profiles.ButtonLanguageAdded += Profiles_ButtonLanguageAdded;
            Profiles.ButtonLanguageRemoved += Profiles_ButtonLanguageRemoved;
        }

        #endregion public functions

        #region private functions

        #region eventhandlers

        private void Profiles_ButtonLanguageRemoved(object sender, string buttonId, string language)
        {
            ButtonLanguageRemoved?.Invoke(this, buttonId, language);
        }

        private void Profiles_ButtonLanguageAdded(object sender, string buttonId, string language)
        {
            ButtonLanguageAdded?.Invoke(this, buttonId, language);
        }

        private void Profiles_ButtonLanguageLabelModified(object sender, string buttonId, string label)
        {
            ButtonLanguageLabelModified?.Invoke(this, buttonId, label);
        }

        #endregion eventhandlers

        #endregion private functions

        #region public functions

        /// <summary>
        /// Does nothing unless the sender is a LabelFilesModel whose first label file has a
        /// non-empty LabelFileId.
        /// </summary>
        internal void OnLabelFilesUpdated(object sender)
        {
            LabelFilesModel labelFiles = sender as LabelFilesModel;
            if (labelFiles == null)
            {
                return;
            }

            string profileName = labelFiles.LabelFiles?.FirstOrDefault()?.LabelFileId;
            if (string.IsNullOrEmpty(profileName))
            {
                return;
            }
            // The current profile is chosen first, given each editor's button id, so the languages
            // set next apply to that profile.
            Profiles.SetCurrentProfile(profileName, labelTextEditors.Select(n => EdgeControlsIds.TextLanguageButtonId(n.Key)));
            Profiles.SetProfileLanguages(labelFiles.LabelFiles.Select(n => n.Language));
        }

        #region langguage buttons

        internal void AddLanguageButton(string buttonId)
        {
            Profiles.AddLanguageButton(buttonId);
        }

        internal void RemoveLanguageButton(string buttonId)
        {
            Profiles.RemoveLanguageButton(buttonId);
        }

        internal void AddLanguageButtonLanguage(string buttonId, string language)
        {
            Profiles.AddLanguageButtonLanguage(buttonId, language);
        }

        internal void RemoveLanguageButtonLanguage(string language)
        {
            Profiles.RemoveLanguageButtonLanguage(language);
        }

        internal object[] GetLanguageButtonLanguageList(string buttonId)
        {
            return Profiles.GetLanguageButtonLanguageList(buttonId);
        }

        internal IEnumerable<string> GetLanguageButtonSelectedLanguages(string buttonId)
        {
            return Profiles.GetLanguageButtonSelectedLanguages(buttonId);
        }

        internal IEnumerable<string> GetButtonsFirstLanguages()
        {
            return Profiles.GetButtonsFirstLanguages();
        }

        #endregion langguage buttons

        #region LabelCreatorData

        /// <summary>
        /// Profile data is written first, then one value per editor under the joined section path,
        /// keyed by editor id with the previous editor id as value.
        /// </summary>
        internal void GetLabelCreatorData(LabelCreatorData data)
        {
            Profiles.GetLabelCreatorData(data);


            string path = string.Join(".", new[] { LabelLanguageProfiles.LabelLanguages, LabelLanguageViewModel.LabelTextEditors });
            foreach (var labelTextEditor in labelTextEditors)
            {
                data.SetDataValue(path, labelTextEditor.Key, labelTextEditor.Value);
            }
        }

        /// <summary>
        /// Editors are restored and announced before the profile data is loaded; a repeated key
        /// overwrites the earlier entry but still raises the added event again.
        /// </summary>
        internal void SetLabelCreatorData(LabelCreatorData data)
        {
            var labelTextEditorsSection = data.FindDataSerializable(string.Join(".", new[] { LabelLanguageProfiles.LabelLanguages, LabelLanguageViewModel.LabelTextEditors }));
            if (labelTextEditorsSection != null)
            {
                foreach (var item in labelTextEditorsSection.Values.Items)
                {
                    labelTextEditors[item.Key] = item.Value;
                    OnLabelTextEditorAdded(item.Value, item.Key);
                }
            }

            Profiles.SetLabelCreatorData(data);
        }

        #endregion LabelCreatorData

        #region label text editors

        /// <summary>
        /// Takes the smallest index from 1 upwards whose editor id is unused; for example, with the
        /// ids for 1 and 2 taken, the loop tries 1, then 2, and returns the id for 3.
        /// </summary>
        internal string AddLabelTextEditor(string prevEditId)
        {
            int ix = 0;
            string editId;
            do
            {
                ix++;
                editId = EdgeControlsIds.TextLanguageEditId(ix);
            } while (labelTextEditors.ContainsKey(editId));

            // Stored before the event is raised so that handlers already see the new editor in the
            // map.
            labelTextEditors[editId] = prevEditId;

            OnLabelTextEditorAdded(prevEditId, editId);

            return editId;
        }

        private void OnLabelTextEditorAdded(string prevEditId, string editId)
        {
            LabelTextEditorAdded?.Invoke(this, prevEditId, editId);
        }

        /// <summary>
        /// An unknown id is ignored and raises no event.
        /// </summary>
        internal void RemoveLabelTextEditor(string editId)
        {
            if (labelTextEditors.ContainsKey(editId))
            {
                labelTextEditors.Remove(editId);

                OnLabelTextEditorRemoved(editId);

                // The selected languages are copied into a list first because each removal changes
                // the button's language list while it is being walked.
                foreach (string language in GetLanguageButtonSelectedLanguages(EdgeControlsIds.TextLanguageButtonId(editId)).ToList())
                {
                    RemoveLanguageButtonLanguage(language);
                }
            }
        }

        private void OnLabelTextEditorRemoved(string editId)
        {
            LabelTextEditorRemoved?.Invoke(this, editId);
        }

        #endregion label text editors

        #region event subscriptions

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// As in the profile class, only an explicit Dispose detaches the profile events and
        /// disposes the profiles.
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
        /// After this runs Profiles is null, so a second call returns at once and the delegating
        /// members must not be used again.
        /// </summary>
        internal void ClearEvents()
        {
            if (Profiles == null)
            {
                return;
            }
            Profiles.ButtonLanguageLabelModified -= Profiles_ButtonLanguageLabelModified;
            Profiles.ButtonLanguageAdded -= Profiles_ButtonLanguageAdded;
            Profiles.ButtonLanguageRemoved -= Profiles_ButtonLanguageRemoved;
            Profiles.Dispose();
            Profiles = null;
        }

        /// <summary>
        /// Runs only when Dispose was never called, and then only sets the disposed flag.
        /// </summary>
        ~LabelLanguageViewModel()
        {
            Dispose(false);
        }

        #endregion event subscriptions

        #endregion public functions

    }
}
