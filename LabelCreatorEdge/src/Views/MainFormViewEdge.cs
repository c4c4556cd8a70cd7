/*
 * Connects an Electron front end to the label view models. The Electron side is reached through
 * stored callbacks of type Func<object, Task<object>> and through EdgeMessages. The constructor
 * subscribes to events on MainFormViewModel and LabelLanguageViewModel. Load then registers the
 * text, combo box and history list controls once, adds the named commands, stores the callbacks
 * and loads the view model. Calls from the UI (SetText, SelectLabel, ExecuteCommand and others) go
 * into the view models, and view-model events come back out as callback invocations or Electron
 * messages. Load must run before anything that reads textControls or labelFiles, and Dispose
 * removes every subscription the constructor added.
 */
using LabelCreator.Data;
using LabelCreator.D365;
using LabelCreator.LabelCreatorServices;
using LabelCreator.LabelIdGenerator;
using LabelCreator.Settings;
using LabelCreator.Utils;
using LabelCreator.ViewModels;
using LabelCreatorEdge.Controls;
using LabelCreatorEdge.EdgeCommands;
using LabelCreatorEdge.Models;
using LabelCreatorEdge.Utils;
using LabelCreatorEdge.ViewModels;
using LabelCreatorLib.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using IServiceProvider = System.IServiceProvider;

#pragma warning disable IDE1006 //Suppress naming rule violation: Prefixes cannot contain underscore characters
#pragma warning disable IDE0019 //Suppress convert pattern match warnings.
#pragma warning disable IDE0059
#pragma warning disable CS1591 //Suppress missing documentation warnings

namespace LabelCreatorEdge.Views
{
    public class MainFormViewEdge : IDisposable
    {
        /// <summary>
        /// Static, so it applies to every instance: when true, SetText applies text on a
        /// BackgroundWorker thread; when false, it applies it on the calling thread.
        /// </summary>
        internal static bool runSetTextInbackground = true;

        /// <summary>
        /// Created in the first Load with an OrdinalIgnoreCase comparer, and keys are also
        /// uppercased on insert. A lookup such as GetText("labelname") therefore finds the control
        /// stored under "LABELNAME". The field is null until Load runs.
        /// </summary>
        private Dictionary<string, IElectronTextControl> textControls;
        private ListControlElectron historyListControl;
        /// <summary>
        /// Guards the one-time control registration in Load. Without it, a second Load would call
        /// textControls.Add again for the combo boxes, and Add throws on a duplicate key.
        /// </summary>
        private bool wasLoaded;
        private Func<object, Task<object>> labelFileLoadedCallback;
        private Func<object, Task<object>> labelFileUnLoadedCallback;
        private Func<object, Task<object>> reloadLabelFileCallback;
        /// <summary>
        /// Replaced as a whole array each time the view model raises LabelsListUpdated. It is read
        /// lazily by the "labelFile-history-list-box" list source, so the drop-down always shows
        /// the latest array.
        /// </summary>
        internal string[] LabelFileList;
        internal List<LabelIdGeneratorItem> LabelIdGeneratorList;
        private Func<object, Task<object>> setSelectedListBoxLabelCallback;
        private Func<object, Task<object>> addLabelToolbarButtonCallback;
        private Func<object, Task<object>> showUpdateFormCallback;
        private Func<object, Task<object>> showExclamationIconTextCallback;
        private Func<object, Task<object>> showExclamationIconLabelCallback;
        private Func<object, Task<object>> showMessageCallback;
        private Func<object, Task<object>> updateSaveButtonCallback;
        private Func<object, Task<object>> textControlsCallback;

        private ICommands commands;
        internal MainFormViewModel MainFormViewModel { get; private set; }

        internal bool EnableLabelsSave
        {
            get => MainFormViewModel.EnableLabelsSave;
            set => MainFormViewModel.EnableLabelsSave = value;
        }
        internal bool HasLabelFiles => MainFormViewModel.HasLabelFiles;
        private List<LabelFile> labelFiles;
        private Dictionary<string, ExternalLabelEditorView> externalLabelEditorViews;
        private Dictionary<string, string> clientParameters = new Dictionary<string, string>();

        internal LabelLanguageProfile CurrentProfile => labelLanguageViewModel.Profiles.CurrentProfile;
        private LabelLanguageViewModel labelLanguageViewModel;
        private bool DescriptionLabelSelected { get; set; }

        /// <summary>
        /// Paired values for the exclamation icons: current* is what was last sent to the UI, and
        /// new* is the latest value reported by the view model. They differ only while
        /// lockCurrentLabelTextExistUpdate is above zero.
        /// </summary>
        bool currentLabelIdExistValue;
        bool currentLabelTextExistValue;
        bool newLabelIdExistValue;
        bool newLabelTextExistValue;
        /// <summary>
        /// Nesting counter. While it is above zero, exist-state changes are recorded but not sent
        /// to the UI.
        /// </summary>
        int lockCurrentLabelTextExistUpdate;
        /// <summary>
        /// Guards lockUpdate, because SetText may run handlers on a background thread.
        /// </summary>
        object controlsTextUpdateLock = new object();
        /// <summary>
        /// Holds the anonymous { id, text, textControl } objects built by SetText until
        /// SetControlTextWorker takes them off.
        /// </summary>
        readonly ConcurrentQueue<object> setTextQueue = new ConcurrentQueue<object>();
        readonly object setTextLock = new object();
        /// <summary>
        /// Nesting counter raised while a stored text is loaded or the list box is synced. While it
        /// is above zero, IsUpdateLocked makes SelectLabel(string, ...) ignore incoming selections.
        /// </summary>
        int lockUpdate;

        /// <summary>
        /// Resolves both view models from the service provider and subscribes to their events. The
        /// handlers use fields that only Load sets, so events raised before Load find null
        /// callbacks and are skipped by the ?. calls. Commands are built here, but the commands
        /// owned by this view are added in Load.
        /// </summary>
        public MainFormViewEdge(IServiceProvider serviceProvider)
        {
            labelLanguageViewModel = serviceProvider.GetRequiredService<LabelLanguageViewModel>();
            labelLanguageViewModel.ButtonLanguageLabelModified += LabelLanguageViewModel_ButtonLanguageLabelModified;
            labelLanguageViewModel.LabelTextEditorAdded += LabelLanguageViewModel_LabelTextEditorAdded;
            labelLanguageViewModel.LabelTextEditorRemoved += LabelLanguageViewModel_LabelTextEditorRemoved;
            labelLanguageViewModel.ButtonLanguageAdded += LabelLanguageViewModel_ButtonLanguageAdded;
            labelLanguageViewModel.ButtonLanguageRemoved += LabelLanguageViewModel_ButtonLanguageRemoved;

            MainFormViewModel = serviceProvider.GetRequiredService<MainFormViewModel>();
            MainFormViewModel.LabelFileLoaded += MainFormViewModel_OnLabelFileLoaded;
            MainFormViewModel.LabelFileUnLoaded += MainFormViewModel_OnLabelFileUnLoaded;
            MainFormViewModel.LabelFileLoadError += MainFormViewModel_LabelFileLoadError;
            MainFormViewModel.LabelFilesUpdated += MainFormViewModel_LabelFilesUpdated;
            MainFormViewModel.LabelSaved += MainFormViewModel_LabelSaved;
            MainFormViewModel.LabelLineChanged += MainFormViewModel_LabelLineChanged;
            MainFormViewModel.OnShowCheckUpdateForm += ShowCheckUpdateForm;
            MainFormViewModel.LabelsListUpdated += MainFormViewModel_LabelsListUpdated;
            MainFormViewModel.CurrentLabelTextExistChanged += MainFormViewModel_CurrentLabelTextExistChanged;
            MainFormViewModel.CurrentLabelIdExistChanged += MainFormViewModel_CurrentLabelIdExistChanged;
            MainFormViewModel.OnGetLabelCreatorData += MainFormViewModel_OnGetLabelCreatorData;
            MainFormViewModel.OnSetLabelCreatorData += MainFormViewModel_OnSetLabelCreatorData;
            MainFormViewModel.LabelToSearchResultsAdded += MainFormViewModel_LabelToSearchResultsAdded;
            MainFormViewModel.OnClearSearchResults += MainFormViewModel_OnClearSearchResults;

            // Each instance owns its own command set. ExternalLabelEditorView also receives it, so
            // editor buttons can run the same commands.
            commands = new Commands();
            commands.InitializeServisesCommands(serviceProvider);
        }

        private void MainFormViewModel_LabelFileLoadError(object sender, string message)
        {
            Error(message);
        }

        private void MainFormViewModel_OnClearSearchResults(object sender)
        {
            ClearSearchResults();
        }

        private void MainFormViewModel_LabelToSearchResultsAdded(object sender, string labelName, string labelLine, string labelDescription, string labelFileName)
        {
            AddLabelToSearchResults(labelName, labelLine, labelDescription, labelFileName);
        }

        private void MainFormViewModel_CurrentLabelIdExistChanged(object sender, bool value)
        {
            ShowCurrentLabelIdExist(value);
        }

        private void MainFormViewModel_CurrentLabelTextExistChanged(object sender, bool value)
        {
            ShowCurrentLabelTextExist(value);
        }

        private void MainFormViewModel_LabelLineChanged(object sender, string oldText, string newText)
        {
            SyncLabelListBoxWithLabel();
        }

        /// <summary>
        /// Each call must be matched by one call to UnlockCurrentLabelTextExistUpdate. SelectLabel
        /// pairs them in try/finally.
        /// </summary>
        private void LockCurrentLabelTextExistUpdate()
        {
            lockCurrentLabelTextExistUpdate++;
        }
        /// <summary>
        /// When the last nested unlock brings the counter to zero, any pending id and text exist
        /// values are sent. For example, if during SelectLabel the view model reports id-exists
        /// true and then false, the pending value ends as false. It equals the current value, so no
        /// icon update is sent at all.
        /// </summary>
        private void UnlockCurrentLabelTextExistUpdate()
        {
            lockCurrentLabelTextExistUpdate--;

            if (lockCurrentLabelTextExistUpdate == 0)
            {
                UpdateCurrentLabelIdExist();
                UpdateCurrentLabelTextExist();
            }
        }

        /// <summary>
        /// Invokes the callback only when the value really changes, so repeated reports of the same
        /// state cause no UI traffic.
        /// </summary>
        private void UpdateCurrentLabelIdExist()
        {
            if (newLabelIdExistValue != currentLabelIdExistValue)
            {
                currentLabelIdExistValue = newLabelIdExistValue;
                showExclamationIconLabelCallback?.Invoke(currentLabelIdExistValue);
            }
        }

        private void UpdateCurrentLabelTextExist()
        {
            if (newLabelTextExistValue != currentLabelTextExistValue)
            {
                currentLabelTextExistValue = newLabelTextExistValue;
                showExclamationIconTextCallback?.Invoke(currentLabelTextExistValue);
            }
        }

        /// <summary>
        /// Stores the newest value first, so a later unlock still sees the final state even when it
        /// is sent now.
        /// </summary>
        private void ShowCurrentLabelIdExist(bool newValue)
        {
            newLabelIdExistValue = newValue;
            if (lockCurrentLabelTextExistUpdate == 0)
            {
                UpdateCurrentLabelIdExist();
            }
        }
        private void ShowCurrentLabelTextExist(bool newValue)
        {
            newLabelTextExistValue = newValue;
            if (lockCurrentLabelTextExistUpdate == 0)
            {
                UpdateCurrentLabelTextExist();
            }
        }

        private void MainFormViewModel_LabelsListUpdated(object sender, IList<string> labelList)
        {
            LabelFileList = labelList.ToArray();
        }

        /// <summary>
        /// Returns the live value collection of textControls, not a copy, so later additions or
        /// removals show through. It must not be called before Load, while the dictionary is still
        /// null.
        /// </summary>
        internal object GetState()
        {
            return textControls.Values;
        }

        /// <summary>
        /// Reuses an existing control with the same id, so every parameter linked to one id shares
        /// one TextControlElectron. The text parameter is looked up by uppercased id and passed to
        /// AddTextModifier as it is found.
        /// </summary>
        internal TextControlElectron AddTextControl(string parameterId, string controlId, Func<object, Task<object>> textControlsCallback)
        {
            var electronControl = (TextControlElectron)textControls.GetValueOrDefault(controlId.ToUpperInvariant());
            var textParameter = MainFormViewModel.GetTextParameters().GetValueOrDefault(parameterId.ToUpperInvariant());

            if (electronControl == null)
            {
                electronControl = new TextControlElectron(controlId, textControlsCallback);
                textControls[controlId.ToUpperInvariant()] = electronControl;
            }

            MainFormViewModel.AddTextModifier(textParameter, electronControl);

            return electronControl;
        }

        /// <summary>
        /// Unlinks first, while the control is still in textControls, because UnlinkTexts looks it
        /// up there. Then the control is dropped from the dictionary.
        /// </summary>
        internal void RemoveTextControl(string parameterId, string controlId)
        {
            UnlinkTexts(parameterId, controlId);

            if (textControls.ContainsKey(controlId.ToUpperInvariant()))
            {
                textControls.Remove(controlId.ToUpperInvariant());
            }
        }

        /// <summary>
        /// Returns quietly on a null id or an unknown control. After unlinking, if no modifiers
        /// remain on the control, its text is cleared with history recording locked. The
        /// try/finally guarantees the history lock is released even if setting Text throws.
        /// </summary>
        internal void UnlinkTexts(string parameterId, string controlId)
        {
            if (parameterId == null || controlId == null)
                return;

            var electronControl = (TextControlElectron)textControls.GetValueOrDefault(controlId.ToUpperInvariant());
            if (electronControl == null)
                return;

            var textParameter = MainFormViewModel.GetTextParameters().GetValueOrDefault(parameterId.ToUpperInvariant());

            MainFormViewModel.UnLinkTexts(textParameter, electronControl);

            if (MainFormViewModel.GetTextModifiersCount(electronControl) == 0)
            {
                MainFormViewModel.LockAddChangeToHistory();
                try
                {
                    electronControl.Text = string.Empty;
                }
                finally
                {
                    MainFormViewModel.UnLockAddChangeToHistory();
                }
            }
        }

        /// <summary>
        /// If the control does not exist yet, AddTextControl creates it and registers it through
        /// AddTextModifier. Otherwise the existing control is linked with
        /// LinkParameterToControlTexts. The new control is built with the textControlsCallback
        /// field stored by Load. In both cases the button languages are then pushed back into
        /// MainFormViewModel, so the current label's languages match the buttons.
        /// </summary>
        internal void LinkTexts(string parameterId, string controlId)
        {
            var textParameter = MainFormViewModel.GetTextParameters().GetValueOrDefault(parameterId.ToUpperInvariant());
            var electronControl = (TextControlElectron)textControls.GetValueOrDefault(controlId.ToUpperInvariant());
            if (electronControl == null)
            {
                electronControl = AddTextControl(parameterId, controlId, textControlsCallback);
            }
            else
            {
                MainFormViewModel.LinkParameterToControlTexts(textParameter, electronControl);
            }

            MainFormViewModel.ButtonLanguages = labelLanguageViewModel.GetButtonsFirstLanguages();
            MainFormViewModel.SyncCurrentLabelLanguages(labelLanguageViewModel.GetButtonsFirstLanguages());
        }

        /// <summary>
        /// The list control is handed to the view model as its history list. Load keeps the
        /// returned instance in historyListControl so history indexes can be resolved against its
        /// Items.
        /// </summary>
        internal ListControlElectron AddListControl(string id, Func<object, Task<object>> updateItemsCallback,
            Func<object, Task<object>> addItemCallback, Func<object, Task<object>> deleteItemCallback, Func<object, Task<object>> updateItemCallback)
        {
            var listControl = new ListControlElectron(id, updateItemsCallback, addItemCallback, deleteItemCallback, updateItemCallback);

            MainFormViewModel.AddHistoryListControl(listControl);

            return listControl;
        }

        /// <summary>
        /// Derives the list id from the control id. For example, "prefix" gives the drop-down id
        /// "prefix-history-list-box".
        /// </summary>
        private void AddComboBoxControl(string parameterId, string controlId, Func<object, Task<object>> textControlsCallback)
        {
            AddComboBoxControl(parameterId, controlId, $"{controlId}-history-list-box", textControlsCallback);
        }

        /// <summary>
        /// The control is registered with textControls.Add rather than the indexer, so it throws if
        /// the id is already present. For that reason it is only called inside Load's one-time
        /// block. The list source closure reads Items each time it is asked, so the drop-down
        /// reflects current history; when Items is null the source returns null.
        /// </summary>
        private void AddComboBoxControl(string parameterId, string controlId, string listId, Func<object, Task<object>> textControlsCallback)
        {
            var electronControl = new HistoryComboBoxControlElectron(controlId, textControlsCallback);
            MainFormViewModel.AddComboBoxModifier(MainFormViewModel.GetTextParameters().GetValueOrDefault(parameterId.ToUpperInvariant()), electronControl);
            textControls.Add(controlId.ToUpperInvariant(), electronControl);

            ListItemsSources.AddSource(listId, () => electronControl.Items?.Cast<string>().ToArray());
        }

        private void AddLabelFileComboBoxControl(string parameterId, string controlId, Func<object, Task<object>> textControlsCallback)
        {
            AddLabelFileComboBoxControl(parameterId, controlId, $"{controlId}-history-list-box", textControlsCallback);
        }

        /// <summary>
        /// Same as AddComboBoxControl, except the control is registered as the label-file combo box
        /// modifier in the view model.
        /// </summary>
        private void AddLabelFileComboBoxControl(string parameterId, string controlId, string listId, Func<object, Task<object>> textControlsCallback)
        {
            var electronControl = new HistoryComboBoxControlElectron(controlId, textControlsCallback);
            MainFormViewModel.AddLabelFileComboBoxModifier(MainFormViewModel.GetTextParameters().GetValueOrDefault(parameterId.ToUpperInvariant()), electronControl);
            textControls.Add(controlId.ToUpperInvariant(), electronControl);

            ListItemsSources.AddSource(listId, () => electronControl.Items?.Cast<string>().ToArray());
        }
        /// <summary>
        /// Only the control and list-source registration is guarded by wasLoaded. The commands,
        /// label file lists, callbacks, message callback and generator list are set again on every
        /// call. labelFiles and externalLabelEditorViews are created before MainFormViewModel.Load,
        /// so LabelFileLoaded events raised during that load already find them and the new
        /// callbacks.
        /// </summary>
        internal void Load(Func<object, Task<object>> textControlsCallback, Func<object, Task<object>> updateItemsCallback,
            Func<object, Task<object>> addItemCallback, Func<object, Task<object>> deleteItemCallback, Func<object, Task<object>> updateItemCallback,
            Func<object, Task<object>> labelFileLoadedCallback, Func<object, Task<object>> labelFileUnLoadedCallback, Func<object, Task<object>> reloadLabelFileCallback,
            Func<object, Task<object>> setSelectedListBoxLabelCallback, Func<object, Task<object>> addLabelToolbarButtonCallback,
            Func<object, Task<object>> showUpdateFormCallback, Func<object, Task<object>> showExclamationIconTextCallback,
            Func<object, Task<object>> showExclamationIconLabelCallback, Func<object, Task<object>> showMessageCallback,
            Func<object, Task<object>> updateSaveButtonCallback, Func<object, Task<object>> messageCallBack)
        {
            if (!wasLoaded)
            {
                wasLoaded = true;
                textControls = new Dictionary<string, IElectronTextControl>(StringComparer.OrdinalIgnoreCase);

                AddTextControl("Text", "text", textControlsCallback);
                AddComboBoxControl("Prefix", "prefix", textControlsCallback);
                AddComboBoxControl("Postfix", "postfix", textControlsCallback);
                AddComboBoxControl("LabelPrefix", "labelPrefix", textControlsCallback);
                AddLabelFileComboBoxControl("LabelFileId", "labelFile", textControlsCallback);
                AddComboBoxControl("Description", "description", textControlsCallback);
                AddTextControl("Result", "result", textControlsCallback);
                AddTextControl("LabelResult", "labelLine", textControlsCallback);
                AddTextControl("LabelName", "labelName", textControlsCallback);
                AddTextControl("PrefixResult", "prefixResult", textControlsCallback);
                AddTextControl("ResultPostfix", "resultPostfix", textControlsCallback);
                AddTextControl("PrefixResultPostfix", "prefixResultPostfix", textControlsCallback);

                historyListControl = AddListControl("right-pane-history", updateItemsCallback, addItemCallback, deleteItemCallback, updateItemCallback);

                // These sources are closures evaluated when a drop-down is requested, so they
                // return whatever LabelFileList or LabelIdGeneratorList holds at that moment, not
                // at registration.
                ListItemsSources.AddSource("labelSearchLanguage-list-box", () => MainFormViewModel.GetLabelLanguages().ToArray());
                ListItemsSources.AddSource("labelFile-history-list-box", () => LabelFileList);
                ListItemsSources.AddSource("settings-LabelIdGenerator-list-box", () => LabelIdGeneratorList.Select(n => n.Text).ToArray());
                ListItemsSources.AddSource("text", () => GetLanguageButtonLanguageList("text"));
            }

            commands.Add("AddLabelTextEditor", AddLabelTextEditor);
            commands.Add("RemoveLabelTextEditor", RemoveLabelTextEditor);
            commands.Add("AddTextControlLanguage", AddTextControlLanguage);
            commands.Add("RemoveTextControlLanguage", RemoveTextControlLanguage);
            commands.Add("ShowMessageBox", ShowMessageBox);
            commands.Add("SetClientParameter", SetClientParameter);
            commands.Add("GetClientParameter", GetClientParameter);
            commands.Add("GetMetadata", GetMetadata);
            commands.Add("GetPathToMetadata", GetPathToMetadata);
            commands.Add("GetCurrentLabelFileInfo", GetCurrentLabelFileInfo);

            // Recreated on each Load, so tabs and external editor buttons tracked by an earlier
            // Load are forgotten here.
            labelFiles = new List<LabelFile>();
            externalLabelEditorViews = new Dictionary<string, ExternalLabelEditorView>(StringComparer.OrdinalIgnoreCase);
            this.labelFileLoadedCallback = labelFileLoadedCallback;
            this.labelFileUnLoadedCallback = labelFileUnLoadedCallback;
            this.reloadLabelFileCallback = reloadLabelFileCallback;
            this.setSelectedListBoxLabelCallback = setSelectedListBoxLabelCallback;
            this.addLabelToolbarButtonCallback = addLabelToolbarButtonCallback;
            this.showUpdateFormCallback = showUpdateFormCallback;
            this.showExclamationIconTextCallback = showExclamationIconTextCallback;
            this.showExclamationIconLabelCallback = showExclamationIconLabelCallback;
            this.showMessageCallback = showMessageCallback;
            this.updateSaveButtonCallback = updateSaveButtonCallback;
            this.textControlsCallback = textControlsCallback;
            EdgeMessages.SetMessageCallBack(messageCallBack);

            // Set before MainFormViewModel.Load, so the generator drop-down source has a list as
            // soon as the view model starts loading.
            LabelIdGeneratorList = LabelIdGeneratorFactory.GetLabelIdGenerators().Select(n => new LabelIdGeneratorItem(n)).ToList();

            MainFormViewModel.Load();

            // Pushes the initial save-button state once the view model has loaded.
            UpdateControls();
        }

        private void MainFormViewModel_OnLabelFileUnLoaded(object sender, LabelFile labelFile)
        {
            RemoveLabelFileTab(labelFile);
        }

        private void MainFormViewModel_OnLabelFileLoaded(object sender, LabelFile labelFile)
        {
            AddHistoryTabForLabelFile(labelFile);
        }

        /// <summary>
        /// Holds lockUpdate up while the stored text is applied, so list-box selections echoed by
        /// the UI during the load are ignored. The finally block keeps the counter balanced on
        /// failure.
        /// </summary>
        private void SetLabelCreatorText(LabelCreatorText text)
        {
            LockControlsTextUpdate();
            try
            {
                MainFormViewModel.LoadLabelCreatorText(text);
            }
            finally
            {
                UnLockControlsTextUpdate();
            }
        }

        private void LockControlsTextUpdate()
        {
            lock (controlsTextUpdateLock)
            {
                lockUpdate++;
            }
        }

        /// <summary>
        /// Throws if called more times than LockControlsTextUpdate, which makes an unbalanced pair
        /// visible instead of letting the counter go negative.
        /// </summary>
        private void UnLockControlsTextUpdate()
        {
            lock (controlsTextUpdateLock)
            {
                if (lockUpdate <= 0)
                    throw new Exception("Update lock is less or equal to zero.");
                lockUpdate--;
            }
        }

        /// <summary>
        /// The message kinds are sent to the UI as numbers: Error 1, Warning 2, Info 3, Question 4.
        /// </summary>
        internal void Error(string message)
        {
            showMessageCallback?.Invoke(new { type = 1, message });
        }

        private void Warning(string message)
        {
            showMessageCallback?.Invoke(new { type = 2, message });
        }

        private void Info(string message)
        {
            showMessageCallback?.Invoke(new { type = 3, message });
        }

        private void Question(string message)
        {
            showMessageCallback?.Invoke(new { type = 4, message });
        }

        /// <summary>
        /// Files are matched by LabelName, ignoring case under the current culture. A file that is
        /// already open is only reloaded into its list box, so a second load does not add a second
        /// tab or toolbar button. An external editor button is created only when Load supplied a
        /// toolbar callback.
        /// </summary>
        private void AddHistoryTabForLabelFile(LabelFile labelFile)
        {
            if (labelFile == null)
                return;

            if (labelFiles.Exists(n => string.Equals(n.LabelName, labelFile.LabelName, StringComparison.CurrentCultureIgnoreCase)))
            {
                LoadLabelsFromFileToListBox(labelFile);
                return;
            }

            labelFiles.Add(labelFile);

            labelFileLoadedCallback?.Invoke(GetLabelFileForElectron(labelFile));

            if (addLabelToolbarButtonCallback != null)
            {
                var externalLabelEditorView = new ExternalLabelEditorView(commands, labelFile);
                externalLabelEditorView.AddExternalLabelEditButton(addLabelToolbarButtonCallback);
                externalLabelEditorViews.Add(labelFile.LabelName, externalLabelEditorView);
            }
        }

        private void LoadLabelsFromFileToListBox(LabelFile labelFile)
        {
            reloadLabelFileCallback?.Invoke(GetLabelFileForElectron(labelFile));
        }

        /// <summary>
        /// Builds the anonymous shape sent to Electron when a file is added or reloaded. A file
        /// without a model gets an empty ModelName and layer id -1, which GetLayerName turns into
        /// an empty string.
        /// </summary>
        private object GetLabelFileForElectron(LabelFile labelFile)
        {
            return new
            {
                labelFile.IsLastLabelSerial,
                labelFile.LabelFileId,
                labelFile.LabelFilename,
                labelFile.LabelName,
                Labels = labelFile.Labels.Values,
                PathToMetadata = MainFormViewModel.PathToMetadata,
                ModelName = labelFile.AxModel?.ModelInfo.Name ?? string.Empty,
                Layer = GetLayerName(labelFile.AxModel?.ModelInfo.Layer ?? -1)
            };
        }

        /// <summary>
        /// Same fields as GetLabelFileForElectron but with a label count instead of the labels, and
        /// null-safe throughout. A null file yields IsLastLabelSerial false, an empty id,
        /// LabelsCount 0 and empty model and layer names.
        /// </summary>
        private object GetLabelFileInfoForElectron(LabelFile labelFile)
        {
            return new
            {
                IsLastLabelSerial = labelFile?.IsLastLabelSerial ?? false,
                LabelFileId = labelFile?.LabelFileId ?? string.Empty,
                LabelsCount = labelFile?.Labels.Count ?? 0,
                PathToMetadata = MainFormViewModel.PathToMetadata,
                ModelName = labelFile?.AxModel?.ModelInfo.Name ?? string.Empty,
                Layer = GetLayerName(labelFile?.AxModel?.ModelInfo.Layer ?? -1)
            };
        }

        /// <summary>
        /// Maps a layer id to one of 16 fixed names by index: 0 gives "SYS" and 15 gives "USP". Any
        /// id below 0 or above 15, including the -1 used for a missing model, gives an empty
        /// string.
        /// </summary>
        private string GetLayerName(int layerId)
        {
            var layerNames = new[] { "SYS", "SYP", "GLS", "GLP", "HFX", "SL1", "SL2", "SL3", "BUS", "BUP", "VAR", "VAP", "CUS", "CUP", "USR", "USP" };

            if (layerId < 0 || layerId >= layerNames.Length)
                return string.Empty;

            return layerNames[layerId];
        }

        /// <summary>
        /// Ignored while a stored text load or list-box sync holds lockUpdate, and for a null or
        /// empty label string. Otherwise the string is parsed into an AxLabel carrying the given
        /// description.
        /// </summary>
        internal void SelectLabel(string labelStr, string labelDescription, bool selectDescription, string labelPrefix, bool searchLabel)
        {
            if (IsUpdateLocked() || string.IsNullOrEmpty(labelStr))
                return;

            SelectLabel(new AxLabel(labelStr) { Description = labelDescription }, selectDescription, labelPrefix, searchLabel);
        }
        /// <summary>
        /// DescriptionLabelSelected is true only for the length of SetAxLabel. A LabelLineChanged
        /// raised inside it calls SyncLabelListBoxWithLabel, which then selects the description
        /// rather than the label. The exist-icon lock makes the intermediate exist states collapse
        /// into one final update, and the finally block restores both the flag and the lock.
        /// </summary>
        internal void SelectLabel(AxLabel label, bool selectDescription, string labelPrefix, bool searchLabel)
        {
            DescriptionLabelSelected = selectDescription;
            LockCurrentLabelTextExistUpdate();
            try
            {
                MainFormViewModel.SetAxLabel(label.Text, label.LabelId, label.Description, label.IsAtPrefix, false, labelPrefix, searchLabel);
                UpdateControls();
            }
            finally
            {
                DescriptionLabelSelected = false;
                UnlockCurrentLabelTextExistUpdate();
            }
        }
        internal void SyncLabelListBoxWithLabel()
        {
            SyncLabelListBoxWithLabel(DescriptionLabelSelected);
        }
        /// <summary>
        /// Does nothing when no label files are open or Load gave no selection callback. Otherwise
        /// it sends the view model's current label with toDescription, under lockUpdate, so a
        /// selection echoed back by the UI is not handled as a new SelectLabel.
        /// </summary>
        internal void SyncLabelListBoxWithLabel(bool toDescription)
        {
            if (labelFiles == null || labelFiles.Count == 0 || setSelectedListBoxLabelCallback == null)
                return;

            LockControlsTextUpdate();

            try
            {
                var label = MainFormViewModel.GetLabel();
                if (label != null)
                {
                    setSelectedListBoxLabelCallback.Invoke(new { label, toDescription });
                }
            }
            finally
            {
                UnLockControlsTextUpdate();
            }
        }

        private bool IsUpdateLocked()
        {
            lock (controlsTextUpdateLock)
            {
                return lockUpdate > 0;
            }
        }

        /// <summary>
        /// Called after most state changes. Only the save button currently sends anything to the
        /// UI.
        /// </summary>
        internal void UpdateControls()
        {
            UpdateSaveButton();
            UpdateDeleteHistoryButton();
        }

        /// <summary>
        /// Save is enabled only when the view model allows saving and at least one label file is
        /// loaded.
        /// </summary>
        private void UpdateSaveButton()
        {
            updateSaveButtonCallback?.Invoke(EnableLabelsSave && HasLabelFiles);
        }

        private void UpdateDeleteHistoryButton()
        {

        }

        internal void Close()
        {
            MainFormViewModel.Close();
        }

        /// <summary>
        /// A null selection changes no text; the delete button is refreshed either way.
        /// </summary>
        internal void SelectHistoryItem(LabelCreatorText selectedItem)
        {
            if (selectedItem != null)
            {
                SetLabelCreatorText(selectedItem);
            }
            UpdateDeleteHistoryButton();
        }

        /// <summary>
        /// The current Text is cleared with history recording locked, so the clearing itself does
        /// not become a new history entry. Indexes are then mapped to items in historyListControl.
        /// Out-of-range indexes and items that are not LabelCreatorText are dropped: with 3 items,
        /// indexes {0, 5} delete only item 0.
        /// </summary>
        internal void DeleteSelectedHistory(IEnumerable<int> indexes)
        {
            if (indexes == null || !indexes.Any() || historyListControl == null)
                return;

            MainFormViewModel.LockAddChangeToHistory();
            try
            {
                MainFormViewModel.Text = string.Empty;
            }
            finally
            {
                MainFormViewModel.UnLockAddChangeToHistory();
            }

            MainFormViewModel.DeleteHistoryItems(indexes.Select(n => n < 0 || n >= historyListControl.Items.Count ? null : historyListControl.Items[n] as LabelCreatorText).Where(n => n != null).ToList());
        }

        internal LabelCreatorParameters GetParameters()
        {
            return MainFormViewModel.GetLabelCreatorParameters();
        }

        /// <summary>
        /// Applies the parameters and saves at once, so a change made in the settings survives a
        /// restart.
        /// </summary>
        internal void SetParameters(LabelCreatorParameters parameters)
        {
            MainFormViewModel.SetLabelCreatorParameters(parameters);
            MainFormViewModel.SaveData();
        }

        /// <summary>
        /// Unlike AddHistoryTabForLabelFile, this passes the LabelFile itself to the callback, not
        /// the Electron shape. Every tracked file with the same name, ignoring case, is removed,
        /// together with its external editor button if there is one.
        /// </summary>
        private void RemoveLabelFileTab(LabelFile labelFile)
        {
            labelFileUnLoadedCallback?.Invoke(labelFile);
            labelFiles.RemoveAll(n => string.Equals(n.LabelName, labelFile.LabelName, StringComparison.CurrentCultureIgnoreCase));

            if (externalLabelEditorViews.TryGetValue(labelFile.LabelName, out var externalLabelEditorView))
            {
                externalLabelEditorView.RemoveExternalLabelEditButton();
                externalLabelEditorViews.Remove(labelFile.LabelName);
            }
        }

        /// <summary>
        /// Saving is skipped unless saving is enabled and both Result and Text are non-empty. The
        /// button state is refreshed afterwards by the LabelSaved handler.
        /// </summary>
        internal void SaveLabel()
        {
            if (!EnableLabelsSave || string.IsNullOrEmpty(MainFormViewModel.Result) || string.IsNullOrEmpty(MainFormViewModel.Text))
            {
                return;
            }
    
            MainFormViewModel.SaveLabel();
        }

        private void MainFormViewModel_LabelSaved(object sender, AxLabel label)
        {
            UpdateControls();
        }

        /// <summary>
        /// Re-selects the current label in the refreshed list, lets the language view model react
        /// to the change, and then refreshes the save button.
        /// </summary>
        private void MainFormViewModel_LabelFilesUpdated(object sender)
        {
            SyncLabelListBoxWithLabel();
            labelLanguageViewModel.OnLabelFilesUpdated(sender);
            UpdateControls();
        }

        /// <summary>
        /// A null version means there is nothing to show. Missing available or current versions are
        /// sent as empty strings, so the UI always receives strings.
        /// </summary>
        private void ShowCheckUpdateForm(object sender, ServerVersion serverVersion)
        {
            if (serverVersion == null)
                return;

            showUpdateFormCallback?.Invoke(new
            {
                serverVersion,
                updateUrl = "http://labelcreator.example/AxLabelCreator/",
                serverVersion.HasUpdate,
                serverVersionString = serverVersion.AvailableVersion?.ToString() ?? string.Empty,
                currentVersionString = serverVersion.CurrentVersion?.ToString() ?? string.Empty
            });
        }

        internal void CheckForUpdates()
        {
            CheckUpdate.Check(true);
        }

        /// <summary>
        /// Unknown control ids are ignored before anything is queued. Because every call enqueues
        /// exactly one item and runs the handler once, the queue and the handler runs stay in step.
        /// </summary>
        internal void SetText(string id, string text)
        {
            var textControl = textControls.GetValueOrDefault(id.ToUpperInvariant());

            if (textControl == null)
                return;

            var worker = new BackgroundWorker();
            worker.DoWork += SetControlTextWorker;
            var wargs = new { id, text, textControl };
            // With the static flag set, the text is applied on a BackgroundWorker thread. That is
            // why the update lock below is guarded by a lock object. With the flag cleared, the
            // same handler runs on the calling thread. Texts wait in a queue, and each run applies
            // the oldest one, so they are applied one at a time in the order they came.
            setTextQueue.Enqueue(wargs);
            if (runSetTextInbackground)
            {
                worker.RunWorkerAsync();
            }
            else
            {
                SetControlTextWorker(worker, new DoWorkEventArgs(null));
            }
        }

        private void SetControlTextWorker(object sender, DoWorkEventArgs e)
        {
            // The queued text is an anonymous object read through dynamic. Its member names
            // must match id, text and textControl exactly, because the compiler does not check
            // them here.
            lock (setTextLock)
            {
                setTextQueue.TryDequeue(out object argument);
                dynamic args = argument;
                SetControlText(args.id, args.text, args.textControl);
            }
        }

        private void SetControlText(string id, string text, IElectronTextControl textControl)
        {
            try
            {
                MainFormViewModel.TextModifing();
                var textStr = text.Replace('\u00A0', ' ').Replace("\r", string.Empty)?.Replace("\n", string.Empty).Trim();
                textControl.SetTextFromControl(textStr);

                // The id comparison is ordinal and case-sensitive, so only "text" itself, not
                // "Text", copies the value into the text parameter of each first language of the
                // current profile's buttons. Languages without a text parameter are skipped.
                if (string.Equals(id, "text") && labelLanguageViewModel.Profiles.CurrentProfile != null)
                {
                    foreach (var paramTextControl in labelLanguageViewModel.Profiles.CurrentProfile.GetButtonsFirstLanguages()
                        .Select(n => MainFormViewModel.GetTextParameters().GetValueOrDefault(TextParameterIds.TextLanguageId(n).ToUpperInvariant()))
                        .Where(n => n != null))
                    {
                        paramTextControl.Text = textStr;
                    }
                }

                UpdateControls();
            }
            finally
            {
                // In finally, so the view model always gets its end-of-modification call, even if
                // applying the text throws.
                MainFormViewModel.TextModified();
            }
        }

        /// <summary>
        /// Returns the text of a plain text control or a history combo box. Any other control type,
        /// or an unknown id, gives null. The id is not uppercased here because the dictionary's
        /// comparer already ignores case.
        /// </summary>
        internal string GetText(string controlId)
        {
            var textControl = textControls.GetValueOrDefault(controlId);

            if (textControl == null)
                return null;

            if (textControl is TextControlElectron control)
                return control.Text;

            if (textControl is HistoryComboBoxControlElectron comboControl)
                return comboControl.Text;

            return null;
        }

        internal object GetDropDownList(string dropDownId)
        {
            return ListItemsSources.GetList(dropDownId);
        }

        internal void SetHistoryItemSelected(int itemIndex)
        {
            if (itemIndex < 0 || historyListControl == null || itemIndex >= historyListControl.Items.Count)
                return;

            if (historyListControl.Items[itemIndex] is LabelCreatorText labelCreatorText)
            {
                SetLabelCreatorText(labelCreatorText);
            }
        }

        /// <summary>
        /// Runs a command by its string form and then refreshes the save button, because a command
        /// may change whether saving is possible.
        /// </summary>
        internal void ExecuteCommand(string command)
        {
            commands.Execute(command);
            UpdateControls();
        }

        internal static string GetVersionString()
        {
            return MainFormViewModel.GetVersionString();
        }

        /// <summary>
        /// Expects arguments in the order control id, language. Either one missing or empty means
        /// nothing is added. The language is added to the language button derived from the control
        /// id, and the change is saved.
        /// </summary>
        internal void AddTextControlLanguage(string command)
        {
            var args = Commands.GetArguments(command).ToList();
            var controlId = args.Count > 0 ? args[0] : null;
            var language = args.Count > 1 ? args[1] : null;

            if (string.IsNullOrEmpty(controlId) || string.IsNullOrEmpty(language))
                return;

            labelLanguageViewModel.AddLanguageButtonLanguage(EdgeControlsIds.TextLanguageButtonId(controlId), language);
            MainFormViewModel.SaveData();
        }

        /// <summary>
        /// Returns unless both the id and the language are given; the language is then removed and
        /// the data saved.
        /// </summary>
        internal void RemoveTextControlLanguage(string command)
        {
            var args = Commands.GetArguments(command).ToList();
            var id = args.Count > 0 ? args[0] : null;
            var language = args.Count > 1 ? args[1] : null;

            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(language))
                return;

            labelLanguageViewModel.RemoveLanguageButtonLanguage(language);
            MainFormViewModel.SaveData();
        }

        /// <summary>
        /// Arguments are message, then type. An empty message is dropped, and any type other than
        /// Error, Warning or Question, including a missing one, is shown as Info.
        /// </summary>
        internal void ShowMessageBox(string command)
        {
            var args = Commands.GetArguments(command).ToList();
            var message = args.Count > 0 ? args[0] : null;
            var msgType = args.Count > 1 ? args[1] : null;

            if (string.IsNullOrEmpty(message))
                return;

            switch (msgType)
            {
                case "Error":
                    Error(message);
                    break;
                case "Warning":
                    Warning(message);
                    break;
                case "Question":
                    Question(message);
                    break;
                default:
                    Info(message);
                    break;
            }
        }

        /// <summary>
        /// The first argument is the name and the second is the value. A missing value is stored as
        /// null. Each set is saved right away, and the values travel with the saved data through
        /// the "EdgeClient" section.
        /// </summary>
        internal void SetClientParameter(string command)
        {
            var args = Commands.GetArguments(command).ToList();
            var name = args.Count > 0 ? args[0] : null;
            var value = args.Count > 1 ? args[1] : null;

            if (string.IsNullOrEmpty(name))
                return;

            clientParameters[name] = value;
            MainFormViewModel.SaveData();
        }

        /// <summary>
        /// Answers through an Electron message rather than a return value. An unknown name is
        /// answered with an empty string.
        /// </summary>
        internal void GetClientParameter(string command)
        {
            var args = Commands.GetArguments(command).ToList();
            var name = args.Count > 0 ? args[0] : null;

            if (string.IsNullOrEmpty(name))
                return;

            var value = clientParameters.GetValueOrDefault(name, string.Empty);
            EdgeMessages.SendMessageToElectron(new { messageType = "GetClientParameter", name, value });
        }

        internal void GetMetadata(string command)
        {
            EdgeMessages.SendMessageToElectron(new { messageType = "GetMetadata", metadata = MainFormViewModel.Metadata });
        }

        internal void GetPathToMetadata(string command)
        {
            EdgeMessages.SendMessageToElectron(new { messageType = "GetPathToMetadata", pathToMetadata = MainFormViewModel.PathToMetadata });
        }

        /// <summary>
        /// Reports only the first tracked label file. When none is open, the default values from
        /// GetLabelFileInfoForElectron are sent.
        /// </summary>
        internal void GetCurrentLabelFileInfo(string command)
        {
            EdgeMessages.SendMessageToElectron(new { messageType = "GetCurrentLabelFileInfo", info = GetLabelFileInfoForElectron(labelFiles.FirstOrDefault()) });
        }

        internal object[] GetLanguageButtonLanguageList(string controlId)
        {
            return labelLanguageViewModel.GetLanguageButtonLanguageList(EdgeControlsIds.TextLanguageButtonId(controlId));
        }

        private void LabelLanguageViewModel_ButtonLanguageLabelModified(object sender, string buttonId, string label)
        {
            EdgeMessages.SendMessageToElectron(new { messageType = "SetLanguageButtonText", id = buttonId, value = label });
        }

        /// <summary>
        /// The view model raises LabelTextEditorAdded, whose handler registers the editor's list
        /// source and tells Electron. This method then saves the data.
        /// </summary>
        internal void AddLabelTextEditor(string command)
        {
            var args = Commands.GetArguments(command);
            labelLanguageViewModel.AddLabelTextEditor(args.FirstOrDefault());
            MainFormViewModel.SaveData();
        }

        /// <summary>
        /// The list source for the editor is removed before the view model removes the editor,
        /// which then raises LabelTextEditorRemoved to notify Electron.
        /// </summary>
        internal void RemoveLabelTextEditor(string command)
        {
            var args = Commands.GetArguments(command);
            var editId = args.FirstOrDefault();

            ListItemsSources.RemoveSource(editId);
            labelLanguageViewModel.RemoveLabelTextEditor(editId);

            MainFormViewModel.SaveData();
        }

        /// <summary>
        /// The editor's drop-down lists the languages of the language button derived from the
        /// editor id, computed each time the list is requested.
        /// </summary>
        private void LabelLanguageViewModel_LabelTextEditorAdded(object sender, string prevEditId, string editId)
        {
            ListItemsSources.AddSource(editId, () => GetLanguageButtonLanguageList(editId));
            EdgeMessages.SendMessageToElectron(new { messageType = "AddLabelTextEditor", prevEditId, editId });
        }

        private void LabelLanguageViewModel_LabelTextEditorRemoved(object sender, string editId)
        {
            EdgeMessages.SendMessageToElectron(new { messageType = "RemoveLabelTextEditor", editId });
        }

        private void AddLabelToSearchResults(string labelFileId, string labelLine, string labelDescription, string labelFileName)
        {
            EdgeMessages.SendMessageToElectron(new { messageType = "AddLabelToSearchResults", labelFileId, labelLine, labelDescription, labelFileName });
        }

        private void ClearSearchResults()
        {
            EdgeMessages.SendMessageToElectron(new { messageType = "ClearSearchResults" });
        }

        /// <summary>
        /// Adds the client parameters as a copy under the "EdgeClient" section, so later changes to
        /// clientParameters do not alter the data object being saved.
        /// </summary>
        private void MainFormViewModel_OnGetLabelCreatorData(object sender, LabelCreatorData data)
        {
            labelLanguageViewModel.GetLabelCreatorData(data);
            data.FindOrAddDataSerializable("EdgeClient").Values.Items = new Dictionary<string, string>(clientParameters);
        }

        /// <summary>
        /// Language settings are applied before the stored text, and the text is applied under
        /// lockUpdate through SetLabelCreatorText. The client parameters are replaced by a copy of
        /// the saved section, discarding any values set before.
        /// </summary>
        private void MainFormViewModel_OnSetLabelCreatorData(object sender, LabelCreatorData data)
        {
            labelLanguageViewModel.SetLabelCreatorData(data);
            SetLabelCreatorText(data.Text);
            clientParameters = new Dictionary<string, string>(data.FindOrAddDataSerializable("EdgeClient").Values.Items);
        }

        /// <summary>
        /// Unlinks the language's text parameter from the text control that belongs to the button,
        /// which clears that control if nothing else is linked to it.
        /// </summary>
        private void LabelLanguageViewModel_ButtonLanguageRemoved(object sender, string buttonId, string language)
        {
            UnlinkTexts(TextParameterIds.TextLanguageId(language), EdgeControlsIds.TextIdFromLanguageButtonId(buttonId));
        }

        /// <summary>
        /// Buttons whose id yields no text control id are ignored; otherwise the language's text
        /// parameter is linked to that control, creating the control when needed.
        /// </summary>
        private void LabelLanguageViewModel_ButtonLanguageAdded(object sender, string buttonId, string language)
        {
            var textControlId = EdgeControlsIds.TextIdFromLanguageButtonId(buttonId);

            if (string.IsNullOrEmpty(textControlId))
                return;

            LinkTexts(TextParameterIds.TextLanguageId(language), textControlId);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private bool disposed;
        /// <summary>
        /// Events are removed only when called from Dispose(). From the finalizer they are left
        /// alone, because the view models may already have been finalized. The disposed flag makes
        /// repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                ClearEvents();
            }

            disposed = true;
        }
        /// <summary>
        /// Unsubscribes every handler the constructor added, then disposes and nulls both view
        /// models. After this, members that use MainFormViewModel or labelLanguageViewModel would
        /// reach a null reference.
        /// </summary>
        internal void ClearEvents()
        {
            if (labelLanguageViewModel != null)
            {
                labelLanguageViewModel.ButtonLanguageLabelModified -= LabelLanguageViewModel_ButtonLanguageLabelModified;
                labelLanguageViewModel.LabelTextEditorAdded -= LabelLanguageViewModel_LabelTextEditorAdded;
                labelLanguageViewModel.LabelTextEditorRemoved -= LabelLanguageViewModel_LabelTextEditorRemoved;
                labelLanguageViewModel.ButtonLanguageAdded -= LabelLanguageViewModel_ButtonLanguageAdded;
                labelLanguageViewModel.ButtonLanguageRemoved -= LabelLanguageViewModel_ButtonLanguageRemoved;
                labelLanguageViewModel.Dispose();
                labelLanguageViewModel = null;
            }
            if (MainFormViewModel != null)
            {
                MainFormViewModel.LabelFileLoaded -= MainFormViewModel_OnLabelFileLoaded;
                MainFormViewModel.LabelFileUnLoaded -= MainFormViewModel_OnLabelFileUnLoaded;
                MainFormViewModel.LabelFileLoadError -= MainFormViewModel_LabelFileLoadError;
                MainFormViewModel.LabelFilesUpdated -= MainFormViewModel_LabelFilesUpdated;
                MainFormViewModel.LabelSaved -= MainFormViewModel_LabelSaved;
                MainFormViewModel.LabelLineChanged -= MainFormViewModel_LabelLineChanged;
                MainFormViewModel.OnShowCheckUpdateForm -= ShowCheckUpdateForm;
                MainFormViewModel.LabelsListUpdated -= MainFormViewModel_LabelsListUpdated;
                MainFormViewModel.CurrentLabelTextExistChanged -= MainFormViewModel_CurrentLabelTextExistChanged;
                MainFormViewModel.CurrentLabelIdExistChanged -= MainFormViewModel_CurrentLabelIdExistChanged;
                MainFormViewModel.OnGetLabelCreatorData -= MainFormViewModel_OnGetLabelCreatorData;
                MainFormViewModel.OnSetLabelCreatorData -= MainFormViewModel_OnSetLabelCreatorData;
                MainFormViewModel.LabelToSearchResultsAdded -= MainFormViewModel_LabelToSearchResultsAdded;
                MainFormViewModel.OnClearSearchResults -= MainFormViewModel_OnClearSearchResults;
                MainFormViewModel.Dispose();
                MainFormViewModel = null;
            }
        }
        ~MainFormViewEdge()
        {
            Dispose(false);
        }
    }
}
