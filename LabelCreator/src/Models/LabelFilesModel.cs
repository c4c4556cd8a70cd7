/*
 * Keeps the label files that share the current label file id, gathered from every model of every
 * metadata package, in step with the disk and with the label being edited. When the shared
 * LabelCreatorModel reports a new file id, the old files are unloaded with their watchers, and the
 * matching files are loaded, each with a FileSystemWatcher that reloads it when it is written.
 * SaveLabel writes the current label into every loaded file under a lock that watcher reloads also
 * take. Two flags record whether the current label id and text already exist in any file, and
 * raise change events only when their value changes.
 */
using LabelCreator.D365;
using LabelCreator.LabelCreatorServices;
using LabelCreator.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LabelCreator.Models
{
    public class LabelFilesModel : IDisposable
    {
        private readonly LabelCreatorModel labelCreatorModel;
        /// <summary>
        /// One watcher per loaded label file, matched back to its file by the watcher's file-name
        /// filter; ClearWatchers sets it to null.
        /// </summary>
        List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
        /// <summary>
        /// Null until the first set, so the first update always raises
        /// CurrentLabelTextExistChanged, even when the value is false.
        /// </summary>
        private bool? currentLabelTextExist;
        private bool? currentLabelIdExist;
        private bool _isMetadataValid;

        public LabelFilesModel(IServiceProvider serviceProvider)
        {
            Metadata = serviceProvider.GetRequiredService<IAxMetadata>();
            labelCreatorModel = serviceProvider.GetRequiredService<LabelCreatorModel>();
            labelCreatorModel.LabelFileIdLoaded += OnLabelFileIdLoaded;
            // The shared model reads the highest label number through this delegate, so it always
            // sees the files that are loaded at the time of the call.
            labelCreatorModel.MaxLabelIndex = () => MaxLabelIndex;
            // Both existence flags are recomputed whenever the label id or the transformed text is
            // loaded or changed, so they follow the editor without polling.
            AddTextLoadedEventHandler(labelCreatorModel.GetTextParameters(), "LabelId", (object sender, string newtext) => UpdateCurrentLabelIdExist());
            labelCreatorModel.LabelIdChanged += (sender, oldText, newText) => UpdateCurrentLabelIdExist();
            var camelTextTransformationTextParameters = labelCreatorModel.CamelTextTransformationModel.GetTextParameters();
            AddTextLoadedEventHandler(camelTextTransformationTextParameters, "Text", (object sender, string newtext) => UpdateCurrentLabelTextExist());

            // This only sets the stored flag; IsMetadataValid still reads false until
            // PathToMetadata is non-empty.
            IsMetadataValid = true;
        }

        private void AddTextLoadedEventHandler(IDictionary<string, TextParameter> textParameters, string parameterId, TextLoadedHandler textLoadedHandler)
        {
            if (textParameters == null || string.IsNullOrEmpty(parameterId) || textLoadedHandler == null)
                return;
            if (textParameters.TryGetValue(parameterId, out var textParameter))
            {
                textParameter.TextLoaded += textLoadedHandler;
            }
        }

        private void OnLabelFileIdLoaded(object sender, string text)
        {
            // The previous file id's watchers and entries are dropped first; LabelFilesUpdated is
            // raised even when the new id is empty. The watchers' lock keeps a reload out while
            // the list changes.
            lock (labelFilesLock)
            {
                CleanLabelFiles();
                if (!string.IsNullOrEmpty(text))
                {
                    LoadLabelFiles(text);
                    labelCreatorModel.LoadLabelFiles(LabelFiles);
                }
            }
            LabelFilesUpdated?.Invoke(this);
        }

        private void CleanLabelFiles()
        {
            if (!HasLabelFiles) return;
            var labelFile = LabelFiles?.LastOrDefault();
            // Removing the last entry each time shrinks the list, so the loop ends when
            // LastOrDefault returns null. Each entry raises LabelFileUnLoaded and has its watcher
            // stopped on the way out.
            while (labelFile != null)
            {
                OnLabelFileUnLoaded(labelFile);
                labelFile = LabelFiles?.LastOrDefault();
            }
        }

        private void OnLabelFileUnLoaded(LabelFile labelFile)
        {
            RemoveFileWatcher(labelFile.LabelFilename);
            LabelFiles?.Remove(labelFile);
            LabelFileUnLoaded?.Invoke(this, labelFile);
        }

        public IAxMetadata Metadata { get; private set; }

        public event LabelFileLoadedHandler LabelFileLoaded;
        public event LabelFileLoadErrorHandler LabelFileLoadError;
        public event LabelFileUnLoadedHandler LabelFileUnLoaded;
        public event LabelFilesUpdatedHandler LabelFilesUpdated;
        public event LabelSavedHandler LabelSaved;
        public event MetadataPackagesLoadedHandler MetadataPackagesLoaded;
        public event BoolValueChangedHandler CurrentLabelTextExistChanged;
        public event BoolValueChangedHandler CurrentLabelIdExistChanged;

        public List<LabelFile> LabelFiles { get; private set; }
        public bool HasLabelFiles => LabelFiles != null && LabelFiles.Count > 0;

        /// <summary>
        /// Gives the largest last label number over all loaded files for the current file id, or 0
        /// when none are loaded.
        /// </summary>
        public int MaxLabelIndex => HasLabelFiles ? LabelFiles.Max(n => n.GetLastLabelIdNum(labelCreatorModel.LabelFileId)) : 0;

        public bool CurrentLabelTextExist
        {
            // Reading this before the first SetCurrentLabelTextExist or
            // UpdateCurrentLabelTextExist call throws, because Value is read from an empty
            // nullable.
            get => currentLabelTextExist.Value;
            set => SetCurrentLabelTextExist(value);
        }

        public bool CurrentLabelIdExist
        {
            get => currentLabelIdExist.Value;
            set => SetCurrentLabelIdExist(value);
        }

        public IEnumerable<string> GetLabelLanguages()
        {
            return LabelFiles.Select(n => n.Language);
        }

        public string PathToMetadata { get; set; }
        /// <summary>
        /// Valid needs both the last package-load result and a non-empty path. With an empty path
        /// it reads false whatever LoadPackages returned.
        /// </summary>
        public bool IsMetadataValid { get => _isMetadataValid && !string.IsNullOrEmpty(PathToMetadata); private set => _isMetadataValid = value; }

        /// <summary>
        /// Does nothing and leaves LabelFiles as it was when metadata is not valid. Otherwise it
        /// builds a new list of every label file, in any model, whose id equals labelId ignoring
        /// case.
        /// </summary>
        public void LoadLabelFiles(string labelId)
        {
            if (!IsMetadataValid) return;
            // Reset first and then set by any loaded file that is serial, so the flag ends up true
            // if at least one file is serial.
            labelCreatorModel.IsLastLabelSerial = false;
            LabelFiles = new List<LabelFile>();
            foreach (var axModel in Metadata.Packages.SelectMany(package => package.Models))
            {
                foreach (var axlabelFile in axModel.LabelFiles
                    .Where(axlabelFile => axlabelFile.LabelFileId.Equals(labelId, StringComparison.InvariantCultureIgnoreCase)))
                {
                    var labelFile = axlabelFile.GetLabelFile(Metadata.PathToMetadata, axModel);
                    AddFileWatcher(labelFile.LabelFilename);
                    if (labelFile.IsLastLabelSerial) labelCreatorModel.IsLastLabelSerial = true;
                    // LabelFileLoaded is raised before the file is added, so handlers do not yet
                    // find it in LabelFiles.
                    OnLabelFileLoaded(labelFile);
                    LabelFiles.Add(labelFile);
                }
            }
        }

        private void Error(string message)
        {
            LabelFileLoadError?.Invoke(this, message);
        }

        private void OnLabelFileLoaded(LabelFile labelFile)
        {
            LabelFileLoaded?.Invoke(this, labelFile);
        }

        /// <summary>
        /// Watches the file's folder, filtered to its name. Only Changed is handled, so a rename or
        /// delete does not reload anything.
        /// </summary>
        private void AddFileWatcher(string labelFileName)
        {
            if (string.IsNullOrEmpty(labelFileName)) return;
            var fileName = Path.GetFileName(labelFileName);
            if (string.IsNullOrEmpty(fileName)) return;
            var watcher = new FileSystemWatcher();
            watchers.Add(watcher);
            watcher.Path = Path.GetDirectoryName(labelFileName);
            watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;
            watcher.Filter = fileName;
            watcher.Changed += OnLabelFileChanged;
            watcher.EnableRaisingEvents = true;
        }

        private void RemoveFileWatcher(string labelFileName)
        {
            if (string.IsNullOrEmpty(labelFileName)) return;
            var fileName = Path.GetFileName(labelFileName);
            if (string.IsNullOrEmpty(fileName)) return;
            // Only the file name is compared, not the folder, and the first matching watcher is
            // the one stopped and disposed.
            var watcherIndex = watchers.FindIndex(n => n.Filter.Equals(fileName, StringComparison.InvariantCultureIgnoreCase));
            if (watcherIndex < 0) return;
            var watcher = watchers[watcherIndex];
            if (watcher == null) return;
            watchers.RemoveAt(watcherIndex);
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
        }

        /// <summary>
        /// Static, so every instance shares one lock. Watcher reloads, file-id reloads and saves
        /// all serialise on it.
        /// </summary>
        private static object labelFilesLock = new object();
        /// <summary>
        /// Runs on the watcher's thread pool thread. Any exception is turned into a
        /// LabelFileLoadError event instead of escaping the handler.
        /// </summary>
        private void OnLabelFileChanged(object source, FileSystemEventArgs e)
        {
            try
            {
                lock (labelFilesLock)
                {
                    // The event's full path is matched against the loaded files ignoring case; a
                    // change to a file no longer loaded is ignored.
                    var labelFile = LabelFiles.FirstOrDefault(n => n.LabelFilename.Equals(e.FullPath, StringComparison.InvariantCultureIgnoreCase));
                    if (labelFile == null) return;
                    // A file that has just been deleted or renamed away is skipped rather than
                    // reloaded.
                    if (!File.Exists(labelFile.LabelFilename)) return;
                    labelFile.LoadLabels(labelFile.LabelFilename);
                    OnLabelFileLoaded(labelFile);
                }
            }
            catch (Exception ex)
            {
                Error(ex.Message);
            }
        }

        public void SaveLabel()
        {
            // Watcher reloads wait until every file is written, so none reads a half-written file
            // or replaces the labels while they are checked and saved.
            lock (labelFilesLock)
            {
                if (LabelFiles == null || LabelFiles.Count <= 0) return;
                var defaultLabel = labelCreatorModel.GetLabel();
                var labels = labelCreatorModel.GetAxLabels();
                if (defaultLabel == null || labels == null) return;

                // If any file rejects the label for its language, falling back to the default
                // label, nothing is written to any file.
                if (LabelFiles.Any(n => !n.ValidateLabel(labels.GetValueOrDefault(n.Language, defaultLabel) ?? defaultLabel))) return;

                var firstText = labels.FirstOrDefault().Value?.Text ?? string.Empty;
                // clearText is true when every label's text equals the first one ignoring case.
                // With EN-US "Name" and DE "name" it is true, and each file then gets the default
                // label's text; with no labels it is also true.
                var clearText = !labels.Any(n => !firstText.Equals(n.Value?.Text, StringComparison.CurrentCultureIgnoreCase));

                // The id held before the save decides update or add below, so an entry stored
                // under the old id is updated in place to carry the default label's id.
                var labelId = labelCreatorModel.LabelId;
                if (!string.Equals(labelId, defaultLabel.LabelId)) labelCreatorModel.LabelId = defaultLabel.LabelId;
                foreach (var labelFile in LabelFiles)
                {
                    // The default label is the fallback for every language without its own entry,
                    // so that one object is changed and written for each of those files.
                    var label = labels.GetValueOrDefault(labelFile.Language.ToUpperInvariant(), defaultLabel) ?? defaultLabel;
                    if (clearText) label.Text = defaultLabel.Text;
                    label.LabelId = defaultLabel.LabelId;

                    if (labelFile.IsLabelIdExist(labelId)) labelFile.UpdateLabel(labelId, label);
                    else labelFile.AddLabel(label);
                }

                // Recomputed from the saved id and the prefix instead of reloading the files.
                labelCreatorModel.IsLastLabelSerial = SerialLabelPrefixIdParser.IsLabelIdSerial(defaultLabel.LabelId, labelCreatorModel.LabelPrefix);
                UpdateCurrentLabelIdExist();
                UpdateCurrentLabelTextExist();
                OnLabelSaved(defaultLabel);
            }
        }

        private void OnLabelSaved(AxLabel label)
        {
            LabelSaved?.Invoke(this, label);
        }

        public bool IsLabelTextExist(string labelText)
        {
            if (string.IsNullOrEmpty(labelText) || LabelFiles == null || LabelFiles.Count <= 0) return false;
            return LabelFiles.Any(n => n.IsLabelTextExist(labelText));
        }

        public bool IsLabelIdExist(string labelId)
        {
            if (string.IsNullOrEmpty(labelId) || LabelFiles == null || LabelFiles.Count <= 0) return false;
            return LabelFiles.Any(n => n.IsLabelIdExist(labelId));
        }

        public bool CheckAndUpdatePathToMetadata()
        {
            // Already-loaded packages are kept when the path is unchanged, ignoring case.
            if (IsMetadataValid
                && string.Equals(Metadata.PathToMetadata, PathToMetadata, StringComparison.InvariantCultureIgnoreCase)) return true;
            // An empty path is filled by discovery before anything is loaded.
            if (string.IsNullOrEmpty(PathToMetadata)) PathToMetadata = AxMetadata.FindMetadataPath();
            if (!string.IsNullOrEmpty(PathToMetadata) && !Directory.Exists(PathToMetadata))
            {
                // A missing folder is only reported; the path is still applied, and the package
                // load decides validity.
                Error("Folder '" + PathToMetadata + "' does not exist. Please update path to meta-data in parameters.");
            }
            Metadata.PathToMetadata = PathToMetadata;
            IsMetadataValid = Metadata.LoadPackages();
            // Raised whether or not the load succeeded, so listeners can read IsMetadataValid.
            MetadataPackagesLoaded?.Invoke(this);
            return IsMetadataValid;
        }

        private void SetCurrentLabelTextExist(bool value)
        {
            // Only a real change, or the first value, raises CurrentLabelTextExistChanged.
            if (currentLabelTextExist.HasValue && currentLabelTextExist.Value == value)
                return;
            currentLabelTextExist = value;
            OnCurrentLabelTextExistChanged();
        }

        private void OnCurrentLabelTextExistChanged()
        {
            CurrentLabelTextExistChanged?.Invoke(this, CurrentLabelTextExist);
        }

        private void SetCurrentLabelIdExist(bool value)
        {
            // Same rule as the text flag: CurrentLabelIdExistChanged fires only on the first value
            // or on a change.
            if (currentLabelIdExist.HasValue && currentLabelIdExist.Value == value)
                return;
            currentLabelIdExist = value;
            OnCurrentLabelIdExistChanged();
        }

        private void OnCurrentLabelIdExistChanged()
        {
            CurrentLabelIdExistChanged?.Invoke(this, CurrentLabelIdExist);
        }

        public void UpdateCurrentLabelIdExist()
        {
            CurrentLabelIdExist = IsLabelIdExist(labelCreatorModel.LabelId);
        }

        public void UpdateCurrentLabelTextExist()
        {
            CurrentLabelTextExist = IsLabelTextExist(labelCreatorModel.CamelTextTransformationModel.Text);
        }

        //From https://docs.microsoft.com/en-us/dotnet/standard/garbage-collection/implementing-dispose
        //Dispose() calls Dispose(true)  
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.  
            // Therefore, you should call GC.SupressFinalize to  
            // take this object off the finalization queue  
            // and prevent finalization code for this object  
            // from executing a second time. 
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        // Dispose(bool disposing) executes in two distinct scenarios.  
        // If disposing equals true, the method has been called directly  
        // or indirectly by a user's code. Managed and unmanaged resources  
        // can be disposed.  
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference  
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                // Watchers are disposed only when called from code; the finalizer path touches no
                // other objects.
                ClearWatchers();
            }
            disposed = true;
        }

        internal void ClearWatchers()
        {
            if (watchers != null)
            {
                foreach (var watcher in watchers)
                {
                    watcher.Dispose();
                }
                // Setting the list to null makes a second ClearWatchers call do nothing.
                watchers = null;
            }
        }
        ~LabelFilesModel()
        {
            Dispose(false);
        }
    }
}
