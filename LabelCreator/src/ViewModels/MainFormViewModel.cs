namespace LabelCreator.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using Controls;
    using D365;
    using LabelCreatorServices;
    using Models;
    using Utils;
    using Data;

    /// <summary>
    /// Implements view model (base class stores files, tables of control parameters).
    /// </summary>
    public class MainFormViewModel : IHistoryModel, ITextParameters, IDisposable, IConfigurationStorageable
    {
        /// <summary>
        /// Settings live under the user's local application data folder. Folder and name are static
        /// and writable, so they can be redirected before a view model is created.
        /// </summary>
        internal static string DefaultConfigFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AxLabelCreator");
        internal static string ConfigFolder = DefaultConfigFolder;
        internal static string DefaultConfigName = "LabelCreatorData.xml";
        internal static string ConfigName = DefaultConfigName;

        /// <summary>
        /// Key under which label search settings are both saved and read back. Changing it leaves
        /// existing stored settings unread.
        /// </summary>
        private const string LabelSearchParametersDataPath = "LabelSearch";

        /// <summary>
        /// Lock object for CheckUpdatesAtStartup property.
        /// </summary>
        private static object CheckUpdatesAtStartupLock = new object();

        /// <summary>
        /// Is used to store value of CheckUpdatesAtStartup property.
        /// </summary>
        private bool checkUpdatesAtStartup;

        /// <summary>
        /// Label creator model.
        /// </summary>
        private LabelCreatorModel labelCreatorModel;

        /// <summary>
        /// Camel text transformation model.
        /// </summary>
        private CamelTextTransformationModel camelTextTransformationModel;

        /// <summary>
        /// Label files model.
        /// </summary>
        private LabelFilesModel labelFilesModel;

        /// <summary>
        /// Configuration model.
        /// </summary>
        private ConfigurationModel configurationModel;

        /// <summary>
        /// History model.
        /// </summary>
        private HistoryModel historyModel;

        /// <summary>
        /// Main text parameter.
        /// </summary>
        private IText textParameter;

        /// <summary>
        /// Text parameters of the main form.
        /// </summary>
        private IDictionary<string, TextParameter> textParameters;

        /// <summary>
        /// Text modifiers.
        /// </summary>
        private TextModifierList textModifiers;

        /// <summary>
        /// Lock counter of adding changes to history.
        /// </summary>
        private int lockAddChangeToHistory;

        /// <summary>
        /// Label search service.
        /// </summary>
        private readonly ILabelSearchService labelSearchManager;

        /// <summary>
        /// Determines whether object is disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Determines whether need to auto check programm update.
        /// </summary>
        public bool CheckUpdatesAtStartup
        {
            get
            {
                // The lock is static, so every instance shares it. It guards the flag that the
                // background update loop started in Load reads from another thread.
                lock (CheckUpdatesAtStartupLock)
                {
                    return this.checkUpdatesAtStartup;
                }
            }

            set
            {
                lock (CheckUpdatesAtStartupLock)
                {
                    this.checkUpdatesAtStartup = value;
                }
            }
        }

        /// <summary>
        /// Get or set names of tables of replacing chars.
        /// </summary>
        public string[] ReplaceCharsTableFileNames { get; set; } = new string[0];

        /// <summary>
        /// Get or set names of tables of ignored words.
        /// </summary>
        public string[] IgnoredWordsTableFileNames { get; set; }

        /// <summary>
        /// Get or set button languages.
        /// </summary>
        public IEnumerable<string> ButtonLanguages { get; set; }

        public event LabelFileLoadedHandler LabelFileLoaded;
        public event LabelFileLoadErrorHandler LabelFileLoadError;
        public event LabelFileUnLoadedHandler LabelFileUnLoaded;
        public event LabelFilesUpdatedHandler LabelFilesUpdated;
        public event LabelSavedHandler LabelSaved;
        public event TextChangedHandler TextChanged;
        public event TextChangedHandler PrefixChanged;
        public event TextChangedHandler PostfixChanged;
        public event TextChangedHandler ResultChanged;
        public event TextChangedHandler PrefixResultChanged;
        public event TextChangedHandler ResultPostfixChanged;
        public event TextChangedHandler PrefixResultPostfixChanged;
        public event TextChangedHandler LabelFileIdChanged;
        public event TextChangedHandler LabelPrefixChanged;
        public event TextChangedHandler DescriptionChanged;
        public event TextChangedHandler LabelLineChanged;
        public event TextChangedHandler LabelNameChanged;
        public event TextChangedHandler LabelIdChanged;
        public event ConfigurationSavedHandler ConfigurationSaved;
        public event ConfigurationLoadedHandler ConfigurationLoaded;
        public event HistoryChangedHandler PrefixHistoryChanged;
        public event HistoryChangedHandler PostfixHistoryChanged;
        public event HistoryChangedHandler LabelPrefixHistoryChanged;
        public event HistoryChangedHandler LabelFileIdHistoryChanged;
        public event HistoryChangedHandler DescriptionHistoryChanged;
        public event HistoryChangedHandler HistoryChanged;
        public event HistoryItemDeletedHandler HistoryItemDeleted;
        public event HistoryItemAddedHandler HistoryItemAdded;
        public event HistoryItemUpdatedHandler HistoryItemUpdated;
        public event LabelsListUpdatedHandler LabelsListUpdated;
        public event BoolValueChangedHandler CurrentLabelTextExistChanged;
        public event BoolValueChangedHandler CurrentLabelIdExistChanged;
        public event ShowCheckUpdateFormHandler OnShowCheckUpdateForm;
        public event GetLabelCreatorDataHandler OnGetLabelCreatorData;
        public event SetLabelCreatorDataHandler OnSetLabelCreatorData;
        public event AddLabelToSearchResultsHandler LabelToSearchResultsAdded;
        public event ClearSearchResultsHandler OnClearSearchResults;

        /// <summary>
        /// Configuraion file name.
        /// </summary>
        public string ConfigFileName { get; set; }

        /// <summary>
        /// Gets or sets pattern for text modifying.
        /// </summary>
        public string Pattern 
        { 
            get => camelTextTransformationModel.Pattern; 
            set => camelTextTransformationModel.Pattern = value;
        }

        /// <summary>
        /// Gets or sets words count in processing of text in camle text transformation.
        /// </summary>
        public int WordsCount 
        { 
            get => camelTextTransformationModel.WordsCount; 
            set => camelTextTransformationModel.WordsCount = value;
        }

        /// <summary>
        /// Gets or sets pattern for converting label text to label id.
        /// </summary>
        public string LabelIdPattern
        { 
            get => labelCreatorModel.LabelIdPattern; 
            set => labelCreatorModel.LabelIdPattern = value;
        }

        /// <summary>
        /// Gets enable labels save state.
        /// </summary>
        public bool EnableLabelsSave 
        { 
            get => labelCreatorModel.EnableLabelsSave;
            set => labelCreatorModel.EnableLabelsSave = value;
        }

        /// <summary>
        /// Gets metadata exist state.
        /// </summary>
        public bool MetadataExist { get; private set; } = false;

        /// <summary>
        /// Gets selected label id generator name.
        /// </summary>
        public string LabelIdGeneratorName 
        { 
            get => labelCreatorModel.LabelIdGeneratorName;
            set => labelCreatorModel.LabelIdGeneratorName = value;
        }

        /// <summary>
        /// Gets pr sets text.
        /// </summary>
        public string Text
        {
            // Returns null until a parameter with Id "Text" is registered through AddTextModifier.
            get => textParameter?.Text;
            set => SetTextParameterText(textParameter, value);
        }

        /// <summary>
        /// Gets or sets camel text transformation prefix.
        /// </summary>
        public string Prefix 
        { 
            get => camelTextTransformationModel.Prefix; 
            set => camelTextTransformationModel.Prefix = value; 
        }

        /// <summary>
        /// Gets or sets camel text transformation postfix.
        /// </summary>
        public string Postfix
        {
            get => camelTextTransformationModel.Postfix; 
            set => camelTextTransformationModel.Postfix = value; 
        }

        /// <summary>
        /// Gets or sets label prefix.
        /// </summary>
        public string LabelPrefix 
        { 
            get => labelCreatorModel.LabelPrefix; 
            set => labelCreatorModel.LabelPrefix = value; 
        }

        /// <summary>
        /// Gets or sets description text.
        /// </summary>
        public string Description 
        { 
            get => labelCreatorModel.Description; 
            set => labelCreatorModel.Description = value;
        }

        /// <summary>
        /// Gets or sets label file id.
        /// </summary>
        public string LabelFileId 
        { 
            get => labelCreatorModel.LabelFileId; 
            set => labelCreatorModel.LabelFileId = value; 
        }

        /// <summary>
        /// Gets or sets label id.
        /// </summary>
        public string LabelId 
        { 
            get => labelCreatorModel.LabelId;
            set => labelCreatorModel.LabelId = value; 
        }

        /// <summary>
        /// Gets or sets label line.
        /// </summary>
        public string LabelLine
        { 
            get => labelCreatorModel.LabelLine; 
            set => labelCreatorModel.LabelLine = value; 
        }

        /// <summary>
        /// Gets or sets label name.
        /// </summary>
        public string LabelName 
        { 
            get => labelCreatorModel.LabelName; 
            set => labelCreatorModel.LabelName = value; 
        }

        /// <summary>
        /// Gets or sets camel text transformation text result.
        /// </summary>
        public string Result 
        { 
            get => camelTextTransformationModel.Result; 
            set => camelTextTransformationModel.Result = value; 
        }

        /// <summary>
        /// Gets or sets camel text transformation prefix + text result.
        /// </summary>
        public string PrefixResult 
        { 
            get => camelTextTransformationModel.PrefixResult; 
            set => camelTextTransformationModel.PrefixResult = value;
        }

        /// <summary>
        /// Gets or sets camel text transformation result + postfix text result.
        /// </summary>
        public string ResultPostfix 
        { 
            get => camelTextTransformationModel.ResultPostfix; 
            set => camelTextTransformationModel.ResultPostfix = value;
        }

        /// <summary>
        /// Gets or sets camel text transformation prefix + result + postfix.
        /// </summary>
        public string PrefixResultPostfix 
        { 
            get => camelTextTransformationModel.PrefixResultPostfix; 
            set => camelTextTransformationModel.PrefixResultPostfix = value;
        }

        /// <summary>
        /// Gets metadata.
        /// </summary>
        public IAxMetadata Metadata => labelFilesModel.Metadata;

        /// <summary>
        /// Gets or sets metadata path.
        /// </summary>
        public string PathToMetadata
        {
            get => labelFilesModel.PathToMetadata;
            set => labelFilesModel.PathToMetadata = value;
        }

        /// <summary>
        /// Gets history.
        /// </summary>
        public IEnumerable<LabelCreatorText> History => historyModel.History;

        /// <summary>
        /// Gets history count.
        /// </summary>
        internal int HistoryCount => historyModel.HistoryCount;

        /// <summary>
        /// Gets the attribute showing whether label files was exist.
        /// </summary>
        public bool HasLabelFiles => labelFilesModel.HasLabelFiles;

        /// <summary>
        /// Gets maximal label index.
        /// </summary>
        public int MaxLabelIndex => labelFilesModel.MaxLabelIndex;

        /// <summary>
        /// Gets count of text parameters in the main form.
        /// </summary>
        internal int TextParametersCount => textParameters?.Count ?? 0;

        /// <summary>
        /// Initializes base class instances.
        /// </summary>
        /// <param name="serviceProvider">Service provider instance.</param>
        public MainFormViewModel(IServiceProvider serviceProvider)
        {
            // The folder must exist before the configuration file can be written into it.
            if (!Directory.Exists(MainFormViewModel.ConfigFolder))
            {
                Directory.CreateDirectory(MainFormViewModel.ConfigFolder);
            }

            // ConfigFolder and ConfigName are read once here, so changing them afterwards does not
            // move this instance's file.
            this.ConfigFileName = Path.Combine(MainFormViewModel.ConfigFolder, MainFormViewModel.ConfigName);            
            this.textModifiers = new TextModifierList();

            this.camelTextTransformationModel = serviceProvider.GetRequiredService<CamelTextTransformationModel>();
            this.labelCreatorModel = serviceProvider.GetRequiredService<LabelCreatorModel>();
            this.labelFilesModel = serviceProvider.GetRequiredService<LabelFilesModel>();
            // The configuration model comes from a shared lazy instance, not from the service
            // provider. Its handlers must therefore be removed in ClearEvents to release this view
            // model.
            this.configurationModel = ConfigurationModel.Configuration.Value;
            this.historyModel = new HistoryModel();

            this.labelFilesModel.LabelFileLoaded += this.LabelFilesModel_LabelFileLoaded;
            this.labelFilesModel.LabelFileUnLoaded += this.LabelFilesModel_LabelFileUnLoaded;
            this.labelFilesModel.LabelFileLoadError += this.LabelFilesModel_LabelFileLoadError;
            this.labelFilesModel.LabelFilesUpdated += this.LabelFilesModel_LabelFilesUpdated;
            this.labelFilesModel.LabelSaved += this.LabelFilesModel_LabelSaved;
            // The search service is optional, and every use checks for null.
            this.labelSearchManager = serviceProvider.GetService<ILabelSearchService>();

            if(this.labelSearchManager != null)
            {
                this.labelSearchManager.LabelToSearchResultsAdded += LabelSearchManager_LabelToSearchResultsAdded;
                this.labelSearchManager.OnClearSearchResults += LabelSearchManager_OnClearSearchResults;
            }

            this.labelCreatorModel.LabelFileIdChanged += this.LabelCreatorModel_LabelFileIdChanged;
            this.labelCreatorModel.LabelPrefixChanged += this.LabelCreatorModel_LabelPrefixChanged;
            this.labelCreatorModel.DescriptionChanged += this.LabelCreatorModel_DescriptionChanged;
            this.labelCreatorModel.LabelLineChanged += this.LabelCreatorModel_LabelLineChanged;
            this.labelCreatorModel.LabelNameChanged += this.LabelCreatorModel_LabelNameChanged;
            this.labelCreatorModel.LabelIdChanged += this.LabelCreatorModel_LabelIdChanged;
            this.labelCreatorModel.LabelPrefixHistoryChanged += this.LabelCreatorModel_LabelPrefixHistoryChanged;
            this.labelCreatorModel.LabelFileIdHistoryChanged += this.LabelCreatorModel_LabelFileIdHistoryChanged;
            this.labelCreatorModel.DescriptionHistoryChanged += this.LabelCreatorModel_DescriptionHistoryChanged;

            this.camelTextTransformationModel.TextChanged += this.CamelTextTransformationModel_TextChanged;
            this.camelTextTransformationModel.PrefixChanged += this.CamelTextTransformationModel_PrefixChanged;
            this.camelTextTransformationModel.PostfixChanged += this.CamelTextTransformationModel_PostfixChanged;
            this.camelTextTransformationModel.ResultChanged += this.CamelTextTransformationModel_ResultChanged;
            this.camelTextTransformationModel.PrefixResultChanged += this.CamelTextTransformationModel_PrefixResultChanged;
            this.camelTextTransformationModel.ResultPostfixChanged += this.CamelTextTransformationModel_ResultPostfixChanged;
            this.camelTextTransformationModel.PrefixResultPostfixChanged += this.CamelTextTransformationModel_PrefixResultPostfixChanged;
            this.camelTextTransformationModel.PrefixHistoryChanged += this.CamelTextTransformationModel_PrefixHistoryChanged;
            this.camelTextTransformationModel.PostfixHistoryChanged += this.CamelTextTransformationModel_PostfixHistoryChanged;

            this.configurationModel.ConfigurationSaved += this.ConfigurationModel_ConfigurationSaved;
            this.configurationModel.ConfigurationLoaded += this.OnConfigurationLoaded;

            this.historyModel.HistoryChanged += this.HistoryModel_HistoryChanged;
            this.historyModel.HistoryItemDeleted += this.HistoryModel_HistoryItemDeleted;
            this.historyModel.HistoryItemAdded += this.HistoryModel_HistoryItemAdded;
            this.historyModel.HistoryItemUpdated += this.HistoryModel_HistoryItemUpdated;

            // The merged parameters are built now, so they exist before any control is linked.
            this.UpdateTextParameters();
            this.labelFilesModel.MetadataPackagesLoaded += this.LabelFilesModel_MetadataPackagesLoaded;
            this.labelFilesModel.CurrentLabelTextExistChanged += this.LabelFilesModel_CurrentLabelTextExistChanged;
            this.labelFilesModel.CurrentLabelIdExistChanged += this.LabelFilesModel_CurrentLabelIdExistChanged;
            // CheckUpdate's event is static, so it keeps this instance reachable until ClearEvents
            // removes the handler.
            CheckUpdate.OnShowCheckUpdateForm += CheckUpdate_OnShowCheckUpdateForm;
        }

        /// <summary>
        /// Finalizes the instance.
        /// </summary>
        ~MainFormViewModel()
        {
            this.Dispose(false);
        }

        private void CheckUpdate_OnShowCheckUpdateForm(object sender, ServerVersion serverVersion)
        {
            this.OnShowCheckUpdateForm?.Invoke(sender, serverVersion);
        }

        private void LabelFilesModel_CurrentLabelIdExistChanged(object sender, bool value)
        {
            this.CurrentLabelIdExistChanged?.Invoke(sender, value);
        }

        private void LabelFilesModel_CurrentLabelTextExistChanged(object sender, bool value)
        {
            this.CurrentLabelTextExistChanged?.Invoke(sender, value);
        }

        private void HistoryModel_HistoryItemUpdated(object sender, LabelCreatorText item)
        {
            this.HistoryItemUpdated?.Invoke(sender, item);
        }

        private void HistoryModel_HistoryItemAdded(object sender, LabelCreatorText item)
        {
            this.HistoryItemAdded?.Invoke(sender, item);
        }

        private void HistoryModel_HistoryItemDeleted(object sender, LabelCreatorText item)
        {
            this.HistoryItemDeleted?.Invoke(sender, item);
        }

        private void HistoryModel_HistoryChanged(object sender)
        {
            this.HistoryChanged?.Invoke(sender);
        }

        private void ConfigurationModel_ConfigurationSaved(object sender)
        {
            this.ConfigurationSaved?.Invoke(sender);
        }

        private void CamelTextTransformationModel_PostfixHistoryChanged(object sender)
        {
            this.PostfixHistoryChanged?.Invoke(sender);
        }

        private void CamelTextTransformationModel_PrefixHistoryChanged(object sender)
        {
            this.PrefixHistoryChanged?.Invoke(sender);
        }

        private void CamelTextTransformationModel_PrefixResultPostfixChanged(object sender, string oldText, string newText)
        {
            this.PrefixResultPostfixChanged?.Invoke(sender, oldText, newText);
        }

        private void CamelTextTransformationModel_ResultPostfixChanged(object sender, string oldText, string newText)
        {
            this.ResultPostfixChanged?.Invoke(sender, oldText, newText);
        }

        private void CamelTextTransformationModel_PrefixResultChanged(object sender, string oldText, string newText)
        {
            this.PrefixResultChanged?.Invoke(sender, oldText, newText);
        }

        private void CamelTextTransformationModel_ResultChanged(object sender, string oldText, string newText)
        {
            this.ResultChanged?.Invoke(sender, oldText, newText);
        }

        private void CamelTextTransformationModel_PostfixChanged(object sender, string oldText, string newText)
        {
            this.PostfixChanged?.Invoke(sender, oldText, newText);
        }

        private void CamelTextTransformationModel_PrefixChanged(object sender, string oldText, string newText)
        {
            this.PrefixChanged?.Invoke(sender, oldText, newText);
        }

        private void CamelTextTransformationModel_TextChanged(object sender, string oldText, string newText)
        {
            this.TextChanged?.Invoke(sender, oldText, newText);
        }

        private void LabelCreatorModel_DescriptionHistoryChanged(object sender)
        {
            this.DescriptionHistoryChanged?.Invoke(sender);
        }

        private void LabelCreatorModel_LabelFileIdHistoryChanged(object sender)
        {
            this.LabelFileIdHistoryChanged?.Invoke(sender);
        }

        private void LabelCreatorModel_LabelPrefixHistoryChanged(object sender)
        {
            this.LabelPrefixHistoryChanged?.Invoke(sender);
        }

        private void LabelCreatorModel_LabelIdChanged(object sender, string oldText, string newText)
        {
            this.LabelIdChanged?.Invoke(sender, oldText, newText);
        }

        private void LabelCreatorModel_LabelNameChanged(object sender, string oldText, string newText)
        {
            this.LabelNameChanged?.Invoke(sender, oldText, newText);
        }

        private void LabelCreatorModel_LabelLineChanged(object sender, string oldText, string newText)
        {
            this.LabelLineChanged?.Invoke(sender, oldText, newText);
        }

        private void LabelCreatorModel_DescriptionChanged(object sender, string oldText, string newText)
        {
            this.DescriptionChanged?.Invoke(sender, oldText, newText);
        }

        private void LabelCreatorModel_LabelPrefixChanged(object sender, string oldText, string newText)
        {
            // Saving labels is enabled only when metadata is valid and the new label prefix equals
            // the current label file id ignoring case. This runs before subscribers are told of
            // the change, so they read the updated flag.
            this.EnableLabelsSave = this.MetadataExist && string.Equals(newText, this.labelCreatorModel.LabelFileId, StringComparison.InvariantCultureIgnoreCase);
            this.LabelPrefixChanged?.Invoke(sender, oldText, newText);
        }

        private void LabelCreatorModel_LabelFileIdChanged(object sender, string oldText, string newText)
        {
            this.LabelFileIdChanged?.Invoke(sender, oldText, newText);
        }

        private void LabelFilesModel_LabelSaved(object sender, AxLabel label)
        {
            this.LabelSaved?.Invoke(sender, label);
        }

        private void LabelFilesModel_LabelFilesUpdated(object sender)
        {
            this.LabelFilesUpdated?.Invoke(sender);
        }

        private void LabelFilesModel_LabelFileLoadError(object sender, string message)
        {
            this.LabelFileLoadError?.Invoke(sender, message);
        }

        private void LabelFilesModel_LabelFileUnLoaded(object sender, LabelFile labelFile)
        {
            this.LabelFileUnLoaded?.Invoke(sender, labelFile);
        }

        private void LabelFilesModel_LabelFileLoaded(object sender, LabelFile labelFile)
        {
            this.LabelFileLoaded?.Invoke(sender, labelFile);
        }

        private void LabelSearchManager_LabelToSearchResultsAdded(object sender, string labelName, string labelLine, 
            string labelDescription, string labelFileName)
        {
            this.LabelToSearchResultsAdded?.Invoke(sender, labelName, labelLine, labelDescription, labelFileName);
        }

        private void LabelSearchManager_OnClearSearchResults(object sender)
        {
            this.OnClearSearchResults?.Invoke(sender);
        }

        /// <summary>
        /// Updates text parameters.
        /// </summary>
        private void UpdateTextParameters()
        {
            // Keys from both models are upper-cased into one dictionary. ToDictionary throws
            // ArgumentException if the two models share a key, including keys that differ only in
            // case. The outer dictionary compares ignoring case, so lookups work with any casing.
            this.textParameters = new Dictionary<string, TextParameter>(camelTextTransformationModel.GetTextParameters().Concat(labelCreatorModel.GetTextParameters()).ToDictionary(x => x.Key.ToUpperInvariant(), x => x.Value), StringComparer.OrdinalIgnoreCase);
            // Clearing the updated flags stops GetTextParameters from rebuilding until a model
            // reports a change again.
            this.camelTextTransformationModel.ResetParametersUpdated();
            this.labelCreatorModel.ResetParametersUpdated();
        }

        /// <summary>
        /// Called when the metadata exist state is changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        private void LabelFilesModel_MetadataPackagesLoaded(object sender)
        {
            // The sender must be a LabelFilesModel, and any other sender throws
            // InvalidCastException.
            LabelFilesModel labelFilesModel = (LabelFilesModel)sender;
            
            if (this.LabelsListUpdated != null)
            {
                // The list holds each label file id once across all packages and models, sorted.
                // It is built only when something listens to LabelsListUpdated.
                List<string> labelFiles = labelFilesModel.Metadata.Packages.SelectMany(n => n.Models).SelectMany(n => n.LabelFiles).GroupBy(n => n.LabelFileId, n => n.LabelFileId).Select(n => n.Key).ToList();
                labelFiles.Sort();
                this.LabelsListUpdated.Invoke(this, labelFiles);
            }

            // MetadataExist is updated after LabelsListUpdated is raised, so those handlers still
            // see the previous value.
            this.MetadataExist = labelFilesModel.IsMetadataValid;

            if (!this.MetadataExist)
            {
                this.EnableLabelsSave = false;
            }
        }

        /// <summary>
        /// On event of configuration loading recived.
        /// </summary>
        /// <param name="sender">The object which is raise event.</param>
        /// <param name="labelCreatorData">Loaded data.</param>
        private void OnConfigurationLoaded(object sender, LabelCreatorData labelCreatorData)
        {
            this.camelTextTransformationModel.SetPrefixHistory(labelCreatorData.Prefixes);
            this.camelTextTransformationModel.SetPostfixHistory(labelCreatorData.Postfixes);
            this.labelCreatorModel.SetLabelPrefixHistory(labelCreatorData.LabelPrefixes);
            this.labelCreatorModel.SetDescriptionHistory(labelCreatorData.Descriptions);

            // The limit is set before the history is handed over, so the history model already
            // holds the loaded MaxHistoryCount when it receives the items.
            this.historyModel.MaxHistoryCount = labelCreatorData.Parameters.MaxHistoryCount;
            this.historyModel.SetHistory(labelCreatorData.History);

            this.SetLabelCreatorParameters(labelCreatorData.Parameters);
            this.SetLabelSearchParametersData(labelCreatorData);
            
            // OnSetLabelCreatorData runs before ConfigurationLoaded, so form-level data is
            // restored before general listeners are told the load finished.
            this.OnSetLabelCreatorData?.Invoke(sender, labelCreatorData);
            this.ConfigurationLoaded?.Invoke(sender, labelCreatorData);
        }

        /// <summary>
        /// Sets label search parameters data.
        /// </summary>
        /// <param name="data">Search parameters data.</param>
        private void SetLabelSearchParametersData(LabelCreatorData data)
        {
            this.labelSearchManager?.InitializeLabelSearchParametersFromDictionary(
                data.FindOrAddDataSerializableItems(LabelSearchParametersDataPath));
        }

        /// <summary>
        /// Gets current label creator text.
        /// </summary>
        /// <returns>Current label creator text.</returns>
        public LabelCreatorText GetLabelCreatorText()
        {
            LabelCreatorText result = new LabelCreatorText();
            this.camelTextTransformationModel.SetLabelCreatorTextValue(result);
            this.labelCreatorModel.SetLabelCreatorTextValue(result);
            return result;
        }

        /// <summary>
        /// Loads label creator text.
        /// </summary>
        /// <param name="labelCreatorText">New text. </param>
        public void LoadLabelCreatorText(LabelCreatorText labelCreatorText)
        {
            // Loading a stored item must not record itself as a new history entry. The finally
            // keeps the lock counter balanced if either model throws.
            this.LockAddChangeToHistory();
            try
            {
                this.labelCreatorModel.LoadLabelCreatorText(labelCreatorText);
                this.camelTextTransformationModel.LoadLabelCreatorText(labelCreatorText);
            }
            finally
            {
                this.UnLockAddChangeToHistory();
            }
        }

        /// <summary>
        /// Locks saving to history.
        /// </summary>
        public void LockAddChangeToHistory()
        {
            // Locks nest, so two locks need two unlocks before recording resumes.
            this.lockAddChangeToHistory++;
        }

        /// <summary>
        /// Unlocks saving to history.
        /// </summary>
        public void UnLockAddChangeToHistory()
        {
            this.lockAddChangeToHistory--;

            // Each UnLockAddChangeToHistory must pair with one LockAddChangeToHistory, and an
            // extra unlock throws.
            if (this.lockAddChangeToHistory < 0)
            {
                throw new Exception("this.lockAddChangeToHistory < 0");
            }
        }

        /// <summary>
        /// Loads configuration and history.
        /// </summary>
        public void Load()
        {
            // Load returns false when no configuration could be read, and defaults are applied
            // then.
            if (!this.configurationModel.Load(this.ConfigFileName))
            {
                this.InitializeDefaultParameters();
            }

            // With no stored metadata path, the label files model tries to find one.
            if (string.IsNullOrEmpty(this.PathToMetadata))
            {
                this.labelFilesModel.CheckAndUpdatePathToMetadata();
            }

            this.MetadataExist = this.labelFilesModel.IsMetadataValid;
            // Saving labels stays off without valid metadata, whatever the loaded setting said.
            if (!this.MetadataExist)
            {
                this.EnableLabelsSave = false;
            }

            if (this.CheckUpdatesAtStartup)
            {
                // The update loop runs in the background and no handle to it is kept. The first
                // check comes 5 seconds after Load, then one check per day. The flag is read again
                // before each round, so clearing it stops the loop only after the current one-day
                // wait ends. Setting it again later does not restart the loop until the next Load.
                Task.Factory.StartNew(async () =>
                {
                    while (this.CheckUpdatesAtStartup)
                    {
                        await Task.Delay(5000);
                        CheckUpdate.Check();
                        // One day is 86,400,000 ms, well under the Int32.MaxValue milliseconds
                        // (about 24.8 days) that Task.Delay accepts.
                        await Task.Delay(TimeSpan.FromDays(1));
                    }
                });
            }
        }

        /// <summary>
        /// Saves all configuration.
        /// </summary>
        public void Close()
        {
            // Close only saves. Releasing events and models is left to Dispose.
            this.SaveData();
        }
        
        /// <summary>
        /// Saves axlabel if exists.
        /// </summary>
        public void SaveLabel()
        {
            this.labelFilesModel?.SaveLabel();
        }

        /// <summary>
        /// Determines if label with labelText exist.
        /// </summary>
        /// <param name="labelText">Text of label to check.</param>
        /// <returns>True - if label has exist, else - false.</returns>
        public bool IsLabelTextExist(string labelText)
        {
            // After disposal the label files model is null and this returns false.
            return this.labelFilesModel?.IsLabelTextExist(labelText) ?? false;
        }

        /// <summary>
        /// Determines if label with labelId exist.
        /// </summary>
        /// <param name="labelId">Label Id to check.</param>
        /// <returns>True - if label has exist, else - false.</returns>
        public bool IsLabelIdExist(string labelId)
        {
            // After disposal this returns false as well.
            return this.labelFilesModel?.IsLabelIdExist(labelId) ?? false;
        }

        /// <summary>
        /// Sets prefux history.
        /// </summary>
        /// <param name="history">New history.</param>
        public void SetPrefixHistory(IEnumerable<string> history)
        {
            this.camelTextTransformationModel?.SetPrefixHistory(history);
        }

        /// <summary>
        /// Sets postfix history.
        /// </summary>
        /// <param name="history">New history.</param>
        public void SetPostfixHistory(IEnumerable<string> history)
        {
            this.camelTextTransformationModel?.SetPostfixHistory(history);
        }

        /// <summary>
        /// Sets label prefix history.
        /// </summary>
        /// <param name="history">New history.</param>
        public void SetLabelPrefixHistory(IEnumerable<string> history)
        {
            this.labelCreatorModel?.SetLabelPrefixHistory(history);
        }

        /// <summary>
        /// Sets label file id history.
        /// </summary>
        /// <param name="history">New history.</param>
        public void SetLabelFileIdHistory(IEnumerable<string> history)
        {
            this.labelCreatorModel?.SetLabelFileIdHistory(history);
        }

        /// <summary>
        /// Sets description history.
        /// </summary>
        /// <param name="history">New history.</param>
        public void SetDescriptionHistory(IEnumerable<string> history)
        {
            this.labelCreatorModel?.SetDescriptionHistory(history);
        }

        /// <summary>
        /// Gets prefix history.
        /// </summary>
        public IEnumerable<string> PrefixHistory => this.camelTextTransformationModel.PrefixHistory;

        /// <summary>
        /// Gets prefix history copy.
        /// </summary>
        public IList<string> PrefixHistoryList => this.camelTextTransformationModel.PrefixHistoryList;

        /// <summary>
        /// Gets postfix history.
        /// </summary>
        public IEnumerable<string> PostfixHistory => this.camelTextTransformationModel.PostfixHistory;

        /// <summary>
        /// Gets label prefix history.
        /// </summary>
        public IEnumerable<string> LabelPrefixHistory => this.labelCreatorModel.LabelPrefixHistory;
        
        /// <summary>
        /// Gets label file id history.
        /// </summary>
        public IEnumerable<string> LabelFileIdHistory => this.labelCreatorModel.LabelFileIdHistory;

        /// <summary>
        /// Gets description history.
        /// </summary>
        public IEnumerable<string> DescriptionHistory => this.labelCreatorModel.DescriptionHistory;

        /// <summary>
        /// Gets label.
        /// </summary>
        /// <returns>Label.</returns>
        public AxLabel GetLabel()
        {
            return this.labelCreatorModel.GetLabel();
        }

        /// <summary>
        /// Sets history.
        /// </summary>
        /// <param name="history">New history.</param>
        public void SetHistory(IEnumerable<LabelCreatorText> history)
        {
            this.historyModel.SetHistory(history);
        }

        /// <summary>
        /// Gets or sets text modified level.
        /// </summary>
        internal int TextModifiedLevel { get; private set; } = 0;

        /// <summary>
        /// Needs to block saving to history event.
        /// </summary>
        public void TextModifing()
        {
            this.TextModifiedLevel++;
        }

        /// <summary>
        /// Needs to unblock saving to history event.
        /// </summary>
        public void TextModified()
        {
            this.TextModifiedLevel--;

            // A TextModified without a matching TextModifing throws here.
            if (this.TextModifiedLevel < 0)
            {
                throw new Exception("textModifiedLevel less than zero.");
            }

            // History is added only when the outermost modification ends. For example, SetAxLabel
            // lifts the level to 1, the Text setter lifts it to 2 and back to 1, and the final
            // TextModified returns it to 0 and adds one item.
            if (this.TextModifiedLevel == 0)
            {
                this.AddCurrentHistoryItem();
            }
        }

        /// <summary>
        /// Adds current toext to history.
        /// </summary>
        public void AddCurrentHistoryItem()
        {
            // While any history lock is held (counter above zero), the current state is not
            // recorded.
            if (this.lockAddChangeToHistory != 0)
            {
                return;
            }

            this.historyModel.AddHistoryItem(this.GetLabelCreatorText());
        }

        /// <summary>
        /// Adds item to history.
        /// </summary>
        /// <param name="newText">New history item.</param>
        public void AddHistoryItem(LabelCreatorText newText)
        {
            // Every single add or delete writes the whole configuration file.
            this.historyModel.AddHistoryItem(newText);
            this.SaveData();
        }

        /// <summary>
        /// Deletes item from history.
        /// </summary>
        /// <param name="item">The history item.</param>
        public void DeleteHistoryItem(LabelCreatorText item)
        {
            this.historyModel.DeleteHistoryItem(item);
            this.SaveData();
        }

        /// <summary>
        /// Deletes items from history.
        /// </summary>
        /// <param name="items">List of items to delete.</param>
        public void DeleteHistoryItems(List<LabelCreatorText> items)
        {
            // The batch delete writes the file once after the loop rather than once per item.
            foreach (LabelCreatorText item in items)
            {
                this.historyModel.DeleteHistoryItem(item);
            }

            this.SaveData();
        }

        /// <summary>
        /// Gets text parameters.
        /// </summary>
        /// <returns>Text parameters.</returns>
        public IDictionary<string, TextParameter> GetTextParameters()
        {
            // The merged dictionary is rebuilt lazily: when it is missing, or when either model's
            // parameters changed since the last build.
            if (this.textParameters == null
                || this.camelTextTransformationModel.ParametersUpdated
                || this.labelCreatorModel.ParametersUpdated)
            {
                this.UpdateTextParameters();
            }

            return this.textParameters;
        }

        /// <summary>
        /// Saves data.
        /// </summary>
        public void SaveData()
        {
            this.configurationModel.Save(this.ConfigFileName, this.GetLabelCreatorData());
        }

        /// <summary>
        /// Creates new List from source.
        /// </summary>
        /// <param name="source">Source string enumerable.</param>
        /// <returns>New List of string.</returns>
        private List<string> CreateCopyStringList(IEnumerable<string> source)
        {
            if (source == null)
            {
                // A missing history is saved as an empty list rather than null.
                return new List<string>();
            }

            return new List<string>(source);
        }

        /// <summary>
        /// Gets application data.
        /// </summary>
        /// <returns>Label application data.</returns>
        public LabelCreatorData GetLabelCreatorData()
        {
            // Histories are copied into new lists, so the saved data does not follow later edits.
            // Missing histories become empty lists.
            LabelCreatorData result = new LabelCreatorData()
            {
                Prefixes = this.CreateCopyStringList(this.PrefixHistory),
                Postfixes = this.CreateCopyStringList(this.PostfixHistory),
                LabelPrefixes = this.CreateCopyStringList(this.LabelPrefixHistory),
                History = this.History != null ? new List<LabelCreatorText>(this.History) : new List<LabelCreatorText>(),
                Descriptions = this.CreateCopyStringList(this.DescriptionHistory),
                Text = this.GetLabelCreatorText(),
                Parameters = this.GetLabelCreatorParameters(),
            };

            // Search settings go under the same "LabelSearch" key that
            // SetLabelSearchParametersData reads from.
            this.GetLabelSearchParametersData(result);
            // Handlers run last, so they see the filled data and may add to it.
            this.OnGetLabelCreatorData?.Invoke(this, result);

            return result;
        }

        /// <summary>
        /// Gets search parameters data.
        /// </summary>
        private void GetLabelSearchParametersData(LabelCreatorData data)
        {
            this.labelSearchManager?.PopulateLabelSearchParametersDictionary(
                data.FindOrAddDataSerializableItems(LabelSearchParametersDataPath));
        }

        /// <summary>
        /// Gets label creator parameters.
        /// </summary>
        /// <returns>Label creator parameters.</returns>
        public LabelCreatorParameters GetLabelCreatorParameters()
        {
            return new LabelCreatorParameters()
            {
                TextPattern = this.Pattern,
                WordsCount = this.WordsCount,
                PathToMetadata = this.PathToMetadata,
                EnableSaveLabels = this.EnableLabelsSave,
                LabelIdPattern = this.LabelIdPattern,
                LabelIdGeneratorName = this.LabelIdGeneratorName,
                MaxHistoryCount = this.historyModel.MaxHistoryCount,
                ReplaceCharsTableFileNames = this.ReplaceCharsTableFileNames,
                IgnoredWordsTableFileNames = this.IgnoredWordsTableFileNames,
                CheckUpdatesAtStartup = this.CheckUpdatesAtStartup
            };
        }

        /// <summary>
        /// Sets label creator parameters.
        /// </summary>
        /// <param name="parameters">New parameters.</param>
        public void SetLabelCreatorParameters(LabelCreatorParameters parameters)
        {
            if (parameters == null)
            {
                return;
            }
            
            // An empty or missing pattern in the stored parameters keeps the current one.
            if (!string.IsNullOrEmpty(parameters.TextPattern))
            {
                this.Pattern = parameters.TextPattern;
            }
            
            if (!string.IsNullOrEmpty(parameters.LabelIdPattern))
            {
                this.LabelIdPattern = parameters.LabelIdPattern;
            }
            
            // With no label id pattern from either source, the text pattern is used. It is read
            // after the update above, so it is already the loaded one.
            if (string.IsNullOrEmpty(this.LabelIdPattern))
            {
                this.LabelIdPattern = this.Pattern;
            }

            // Negative word counts are stored as 0.
            this.WordsCount = parameters.WordsCount >= 0 ? parameters.WordsCount : 0;
            
            // Paths compare ignoring case. Only a changed path re-checks metadata and clears
            // LabelFileId, because the previous id refers to the old metadata. An unchanged path
            // leaves MetadataExist as it was.
            if (!string.Equals(this.PathToMetadata, parameters.PathToMetadata, StringComparison.InvariantCultureIgnoreCase))
            {
                this.PathToMetadata = parameters.PathToMetadata;
                this.MetadataExist = this.labelFilesModel.CheckAndUpdatePathToMetadata();
                this.LabelFileId = string.Empty;
            }

            this.EnableLabelsSave = parameters.EnableSaveLabels;            
            this.LabelIdGeneratorName = parameters.LabelIdGeneratorName;            
            this.CheckUpdatesAtStartup = parameters.CheckUpdatesAtStartup;
            
            // This comes after the stored EnableSaveLabels is applied, so a stored true cannot
            // enable saving without valid metadata.
            if (!this.MetadataExist)
            {
                this.EnableLabelsSave = false;
            }
            
            // Tables are cleared before loading, so repeated parameter loads do not stack entries.
            this.camelTextTransformationModel.ClearReplcaseCharsTable();
            this.camelTextTransformationModel.ClearIgnoredWordsTable();
            
            foreach (string fileName in parameters.ReplaceCharsTableFileNames ?? new string[0])
            {
                this.camelTextTransformationModel.LoadReplcaseCharsTableFromFile(fileName);
            }

            foreach (string fileName in parameters.IgnoredWordsTableFileNames ?? new string[0])
            {
                this.camelTextTransformationModel.LoadIgnoredWordsTableFromFile(fileName);
            }

            // The names are kept only when every table loaded; a missing file throws above.
            this.ReplaceCharsTableFileNames = this.SetTableFileNames(this.ReplaceCharsTableFileNames, parameters.ReplaceCharsTableFileNames);
            this.IgnoredWordsTableFileNames = this.SetTableFileNames(this.IgnoredWordsTableFileNames, parameters.IgnoredWordsTableFileNames);
        }

        /// <summary>
        /// Initializes default parameters.
        /// </summary>
        internal void InitializeDefaultParameters()
        {
            // These defaults apply only when no configuration was loaded. Ignored words come from
            // IgnoredWords.txt, and daily update checks are on.
            this.IgnoredWordsTableFileNames = this.SetTableFileNames(this.IgnoredWordsTableFileNames, new string[] { "IgnoredWords.txt" });
            this.camelTextTransformationModel.LoadIgnoredWordsTableFromFile("IgnoredWords.txt");
            this.CheckUpdatesAtStartup = true;
        }

        /// <summary>
        /// Sets table names values.
        /// </summary>
        /// <param name="table">Old table values.</param>
        /// <param name="fileNames">New table values.</param>
        /// <returns>Result table values.</returns>
        private string[] SetTableFileNames(string[] table, string[] fileNames)
        {
            string[] result;

            int newCount = fileNames?.Count() ?? 0;
            int oldCount = table?.Count() ?? 0;
            // A new array is made when the old one is empty or of another length; otherwise the old
            // array is reused. The slots are then filled in order. A null fileNames counts as zero
            // names.
            if (oldCount != newCount || oldCount == 0)
            {
                result = new string[newCount];
            }
            else
            {
                result = table;
            }

            for (int i = 0; i < newCount; ++i)
            {
                result[i] = fileNames[i];
            }

            return result;
        }
        
        /// <summary>
        /// Adds text modifier.
        /// </summary>
        /// <param name="textParameter">Text parameter to modify.</param>
        /// <param name="textControl">Control text to modify.</param>
        public void AddTextModifier(TextParameter textParameter, TextControl textControl)
        {
            if (textParameter == null || textControl == null)
            {
                return;
            }

            this.textModifiers.LinkTexts(textParameter, textControl);
            // Control edits raise the modification level, so each edit becomes one history item.
            textControl.TextModifing += (sender, e) => { this.TextModifing(); };
            textControl.TextModified += (sender, e) => { this.TextModified(); };

            // The parameter with Id "Text" (compared case-sensitively) becomes the main text
            // parameter that the Text property writes through.
            if (textParameter.Id == "Text")
            {
                this.textParameter = textParameter;
            }
        }

        /// <summary>
        /// Adds combobox modifier.
        /// </summary>
        /// <param name="textParameter">Text parameter to modify.</param>
        /// <param name="comboBoxControl">Control combobox text to modify.</param>
        public void AddComboBoxModifier(TextParameter textParameter, ComboBoxControl comboBoxControl)
        {
            this.AddTextModifier(new TextComboModifier(comboBoxControl, textParameter), textParameter, comboBoxControl);
        }

        /// <summary>
        /// Adds label file combobox.
        /// </summary>
        /// <param name="textParameter">Text parameter.</param>
        /// <param name="comboBoxControl">Text combobox control.</param>
        public void AddLabelFileComboBoxModifier(TextParameter textParameter, ComboBoxControl comboBoxControl)
        {
            // Subscribing here also makes MetadataPackagesLoaded build the label file list, which
            // it skips when nobody listens.
            this.LabelsListUpdated += (sender, list) => { comboBoxControl.UpdateItems(list); };
            this.AddTextModifier(new TextComboModifier(comboBoxControl, textParameter), textParameter, comboBoxControl);
        }

        /// <summary>
        /// Adds text modifier.
        /// </summary>
        /// <param name="textModifier">Object which implements text modifying.</param>
        /// <param name="textParameter">TextParameter instance.</param>
        /// <param name="textControl">TextConstol instance.</param>
        private void AddTextModifier(TextModifier textModifier, IText textParameter, IText textControl)
        {
            textModifier.AddText(textParameter);
            textModifier.AddText(textControl);
            textControl.TextModifing += (sender, e) => { this.TextModifing(); };
            textControl.TextModified += (sender, e) => { this.TextModified(); };
        }
        
        /// <summary>
        /// Unlinks textParameter and textControl.
        /// </summary>
        /// <param name="textParameter">TextParameter instance.</param>
        /// <param name="textControl">TextConstol instance.</param>
        public void UnLinkTexts(TextParameter textParameter, TextControl textControl)
        {
            // The main text parameter's link is fixed, so unlinking it is ignored.
            if (textParameter == this.textParameter)
            {
                return;
            }

            this.textModifiers.UnLinkTexts(textParameter, textControl);
        }

        /// <summary>
        /// Links textParameter and textControl.
        /// </summary>
        /// <param name="textParameter">TextParameter instance.</param>
        /// <param name="textControl">TextConstol instance.</param>
        public void LinkTexts(TextParameter textParameter, TextControl textControl)
        {
            // Relinking the main text parameter is ignored as well.
            if (textParameter == this.textParameter)
            {
                return;
            }

            this.textModifiers.LinkTexts(textParameter, textControl);
        }

        /// <summary>
        /// Links textParameter and textControl.
        /// </summary>
        /// <param name="textParameter">TextParameter instance.</param>
        /// <param name="textControl">TextConstol instance.</param>
        public void LinkParameterToControlTexts(TextParameter textParameter, TextControl textControl)
        {
            if (textParameter == this.textParameter)
            {
                return;
            }

            // Arguments go control first here, the reverse of LinkTexts.
            this.textModifiers.LinkTexts(textControl, textParameter);
        }

        /// <summary>
        /// Gets text modifiers count.
        /// </summary>
        /// <param name="text">Object implements IText interface.</param>
        /// <returns>Count of text modifiers fo text object.</returns>
        public int GetTextModifiersCount(IText text)
        {
            return this.textModifiers.GetTextModifiersCount(text);
        }

        /// <summary>
        /// Adds data target to the history list.
        /// </summary>
        /// <param name="dataTarget">Data target instance.</param>
        public void AddHistoryListControl(IComboDataTarget dataTarget)
        {
            if (dataTarget == null)
            {
                return;
            }

            // Each history change is forwarded to the data target on whatever thread raises it.
            this.HistoryChanged += (sender) => { dataTarget.UpdateItems(this.History); };
            this.HistoryItemAdded += (sender, item) => { dataTarget.AddItem(item); };
            this.HistoryItemDeleted += (sender, item) => { dataTarget.DeleteItem(item); };
            this.HistoryItemUpdated += (sender, item) => { dataTarget.UpdateItem(item); };
        }

        /// <summary>
        /// Sets axLabel for label text create and ax label file.
        /// </summary>
        /// <param name="labelText">Text of label. Null-use current text value.</param>
        /// <param name="labelId">Id of label. Null-use current label id value.</param>
        /// <param name="labelDescription">Setting description value of label. Null - use current description value.</param>
        /// <param name="isAtPrefix">Determines if isAtPrefix save for searching changes for label id, else - it will be updated.</param>
        /// <param name="addToHistory">Adds to history the change.</param>
        /// <param name="labelPrefix">The change to label prefix or null - does not changes.</param>
        /// <param name="searchLabel">Sets label search enabled in this operation.</param>
        public void SetAxLabel(string labelText, string labelId, string labelDescription, bool isAtPrefix, bool addToHistory, 
            string labelPrefix, bool searchLabel)
        {
            if (!addToHistory)
            {
                this.LockAddChangeToHistory();
            }

            // The search flag is saved here and restored in the outer finally, so searchLabel
            // applies only to this call.
            var searchLabelStored = false;
            if (labelSearchManager != null)
            {
                searchLabelStored = labelSearchManager.LabelSearchEnabled;
                labelSearchManager.LabelSearchEnabled = searchLabel;
            }

            try
            {
                // Raising the modification level makes the nested setters below (Text, LabelId,
                // LabelLine, Description) count as one change. Only the outermost TextModified
                // adds a history item.
                this.TextModifing();
                try
                {
                    // A null prefix becomes empty. Setting it raises LabelPrefixChanged, which
                    // recomputes EnableLabelsSave.
                    this.LabelPrefix = labelPrefix ?? string.Empty;

                    // When the passed prefix matches the current label file id ignoring case, the
                    // texts come from the loaded label files for each language and labelText is
                    // not used. Otherwise the passed text and id are applied directly.
                    if (string.Equals(this.LabelFileId, labelPrefix, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Languages default to those of all loaded label files when
                        // ButtonLanguages is null.
                        this.SyncCurrentLabelLanguages(
                            labelId,
                            this.ButtonLanguages ?? this.labelFilesModel.LabelFiles.Select(n => n.Language));
                    }
                    else
                    {
                        this.Text = labelText ?? string.Empty;
                        this.LabelId = labelId ?? string.Empty;
                    }

                    // The label line is "id=text". For example, LabelId "CustName" and Text
                    // "Customer name" give "CustName=Customer name".
                    this.LabelLine = this.LabelId + "=" + this.Text;
                    this.Description = labelDescription ?? string.Empty;
                }
                finally
                {
                    // This finally runs before the outer finally releases the history lock. When
                    // addToHistory is false, the level reaches zero while the lock is still held,
                    // so no history item is added. When it is true, the whole change becomes a
                    // single history item.
                    this.TextModified();
                }
            }
            finally
            {
                if (!addToHistory)
                {
                    this.UnLockAddChangeToHistory();
                }

                if (this.labelSearchManager != null)
                {
                    this.labelSearchManager.LabelSearchEnabled = searchLabelStored;
                }
            }
        }

        /// <summary>
        /// Setting texts of labels for all languages from metadata, if it exist.
        /// </summary>
        /// <param name="languages">Using languages. If null - language from metadata will be used.</param>
        /// <remarks>This method needs metadata.</remarks>
        public void SyncCurrentLabelLanguages(IEnumerable<string> languages)
        {
            this.SyncCurrentLabelLanguages(this.LabelId, languages);
        }

        /// <summary>
        /// Setting texts of labels for all languages from metadata, if it exist.
        /// </summary>
        /// <param name="labelId">Member labelId.</param>
        /// <param name="languages">Using languages. If null - language from metadata will be used.</param>
        /// <remarks>This method needs metadata.</remarks>
        public void SyncCurrentLabelLanguages(string labelId, IEnumerable<string> languages)
        {
            // An empty labelId or null languages leaves everything unchanged.
            if (string.IsNullOrEmpty(labelId) || languages == null)
            {
                return;
            }

            // This lock keeps a direct call from adding history, because its own TextModified
            // brings the level to zero while the lock is held. When called from SetAxLabel, the
            // outer TextModified decides instead.
            this.LockAddChangeToHistory();
            try
            {
                this.TextModifing();
                try
                {
                    foreach (string language in languages)
                    {
                        // The first label file whose language matches ignoring case is used.
                        // Languages with no loaded file, or with no label of this id, are skipped.
                        LabelFile labelFile = this.labelFilesModel.LabelFiles.FirstOrDefault(n => string.Equals(n.Language, language, StringComparison.InvariantCultureIgnoreCase));
                        AxLabel label = labelFile?.FindLabel(labelId);
                        if (label != null)
                        {
                            this.labelCreatorModel.SetLanguageText(labelFile.Language, label.Text);
                        }
                    }

                    // LabelId is set only after all language texts have been applied.
                    this.LabelId = labelId;
                }
                finally
                {
                    this.TextModified();
                }
            }
            finally
            {
                this.UnLockAddChangeToHistory();
            }
        }

        /// <summary>
        /// Sets text to text parameter.
        /// </summary>
        /// <param name="textParameter">The text instance.</param>
        /// <param name="value">New text value.</param>
        private void SetTextParameterText(IText textParameter, string value)
        {
            // Before a parameter with Id "Text" is added, setting Text does nothing.
            if (textParameter == null)
            {
                return;
            }

            this.TextModifing();
            try
            {
                textParameter.ModifyText(value);
            }
            finally
            {
                this.TextModified();
            }
        }

        /// <summary>
        /// Gets build version.
        /// </summary>
        /// <returns>Version of the program.</returns>
        public static string GetVersionString()
        {
            Assembly assem = Assembly.GetExecutingAssembly();
            Version version = assem.GetName().Version;
            // Build is read as days after 1 January 2000 and Revision as two-second steps after
            // midnight, as in the automatic assembly version scheme. For example, Build 10 with
            // Revision 1800 gives ten days after the base plus 3600 seconds, which is one hour
            // into that day.
            DateTime date = new DateTime(2000, 1, 1).AddDays(version.Build).AddSeconds(version.Revision * 2);
            string fileVersion = FileVersionInfo.GetVersionInfo(assem.Location).FileVersion;

            return $"Build: {fileVersion} ({date})";
        }

        /// <summary>
        /// Gets languages of loaded label files.
        /// </summary>
        /// <returns>Label languages.</returns>
        public IEnumerable<string> GetLabelLanguages()
        {
            return this.labelFilesModel.GetLabelLanguages();
        }

        /// <summary>
        /// Releases the resources of the instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implements dispoing of object.
        /// </summary>
        /// <param name="disposing">Determines if managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing.
            if (this.disposed)
            {
                return;
            }
            
            // From the finalizer only the flag is set. Events and text modifiers are released only
            // through Dispose().
            if (disposing)
            {
                this.ClearEvents();
                this.ClearTextParameters();
            }

            this.disposed = true;
        }
        
        /// <summary>
        /// Clears text parameters elements.
        /// </summary>
        private void ClearTextParameters()
        {
            if (this.textModifiers != null)
            {
                this.textModifiers.Dispose();
                this.textModifiers = null;
            }

            if (this.textParameters != null)
            {
                this.textParameters = null;
            }
        }

        internal void ClearEvents()
        {
            if (this.labelFilesModel != null)
            {
                this.labelFilesModel.LabelFileLoaded -= this.LabelFilesModel_LabelFileLoaded;
                this.labelFilesModel.LabelFileUnLoaded -= this.LabelFilesModel_LabelFileUnLoaded;
                this.labelFilesModel.LabelFileLoadError -= this.LabelFilesModel_LabelFileLoadError;
                this.labelFilesModel.LabelFilesUpdated -= this.LabelFilesModel_LabelFilesUpdated;
                this.labelFilesModel.LabelSaved -= this.LabelFilesModel_LabelSaved;
                this.labelFilesModel.MetadataPackagesLoaded -= this.LabelFilesModel_MetadataPackagesLoaded;
                this.labelFilesModel.CurrentLabelTextExistChanged -= this.LabelFilesModel_CurrentLabelTextExistChanged;
                this.labelFilesModel.CurrentLabelIdExistChanged -= this.LabelFilesModel_CurrentLabelIdExistChanged;
                // This view model disposes the label files model; the other models are only
                // detached.
                this.labelFilesModel.Dispose();
                this.labelFilesModel = null;
            }

            if (this.labelSearchManager != null)
            {
                this.labelSearchManager.LabelToSearchResultsAdded -= LabelSearchManager_LabelToSearchResultsAdded;
                this.labelSearchManager.OnClearSearchResults -= LabelSearchManager_OnClearSearchResults;
            }

            if (this.labelCreatorModel != null)
            {
                this.labelCreatorModel.LabelFileIdChanged -= this.LabelCreatorModel_LabelFileIdChanged;
                this.labelCreatorModel.LabelPrefixChanged -= this.LabelCreatorModel_LabelPrefixChanged;
                this.labelCreatorModel.DescriptionChanged -= this.LabelCreatorModel_DescriptionChanged;
                this.labelCreatorModel.LabelLineChanged -= this.LabelCreatorModel_LabelLineChanged;
                this.labelCreatorModel.LabelNameChanged -= this.LabelCreatorModel_LabelNameChanged;
                this.labelCreatorModel.LabelIdChanged -= this.LabelCreatorModel_LabelIdChanged;
                this.labelCreatorModel.LabelPrefixHistoryChanged -= this.LabelCreatorModel_LabelPrefixHistoryChanged;
                this.labelCreatorModel.LabelFileIdHistoryChanged -= this.LabelCreatorModel_LabelFileIdHistoryChanged;
                this.labelCreatorModel.DescriptionHistoryChanged -= this.LabelCreatorModel_DescriptionHistoryChanged;
                this.labelCreatorModel = null;
            }

            if (this.camelTextTransformationModel != null)
            {
                this.camelTextTransformationModel.TextChanged -= this.CamelTextTransformationModel_TextChanged;
                this.camelTextTransformationModel.PrefixChanged -= this.CamelTextTransformationModel_PrefixChanged;
                this.camelTextTransformationModel.PostfixChanged -= this.CamelTextTransformationModel_PostfixChanged;
                this.camelTextTransformationModel.ResultChanged -= this.CamelTextTransformationModel_ResultChanged;
                this.camelTextTransformationModel.PrefixResultChanged -= this.CamelTextTransformationModel_PrefixResultChanged;
                this.camelTextTransformationModel.ResultPostfixChanged -= this.CamelTextTransformationModel_ResultPostfixChanged;
                this.camelTextTransformationModel.PrefixResultPostfixChanged -= this.CamelTextTransformationModel_PrefixResultPostfixChanged;
                this.camelTextTransformationModel.PrefixHistoryChanged -= this.CamelTextTransformationModel_PrefixHistoryChanged;
                this.camelTextTransformationModel.PostfixHistoryChanged -= this.CamelTextTransformationModel_PostfixHistoryChanged;
                this.camelTextTransformationModel = null;
            }

            if (this.configurationModel != null)
            {
                this.configurationModel.ConfigurationSaved -= this.ConfigurationModel_ConfigurationSaved;
                this.configurationModel.ConfigurationLoaded -= this.OnConfigurationLoaded;
                this.configurationModel = null;
            }

            if (this.historyModel != null)
            {
                this.historyModel.HistoryChanged -= this.HistoryModel_HistoryChanged;
                this.historyModel.HistoryItemDeleted -= this.HistoryModel_HistoryItemDeleted;
                this.historyModel.HistoryItemAdded -= this.HistoryModel_HistoryItemAdded;
                this.historyModel.HistoryItemUpdated -= this.HistoryModel_HistoryItemUpdated;                
                this.historyModel = null;
                
                CheckUpdate.OnShowCheckUpdateForm -= CheckUpdate_OnShowCheckUpdateForm;
            }
        }
    }
}
