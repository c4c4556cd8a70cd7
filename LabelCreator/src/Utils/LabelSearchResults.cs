/*
 * Collects label search hits by label file and by an integer result level, then reports them in
 * ascending level order. fileLabels holds each file's labels per level, and index lists for each
 * level the file names that have hits there. AddLabel updates both maps unless the file is
 * excluded, and ExcludeLabelFile drops the file from both and blocks later additions. ReportLabels
 * walks the levels up to a maximum and passes each stored label to a callback as file id, label
 * line, description and file name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LabelCreator.D365;

namespace LabelCreator.Utils
{
    class LabelSearchFileLabels
    {
        private readonly LabelFile labelFile;
        /// <summary>
        /// Maps a result level to the labels found at that level, in the order they were added.
        /// </summary>
        private readonly Dictionary<int, IList<AxLabel>> labels;

        internal LabelSearchFileLabels(LabelFile labelFile)
        {
            this.labelFile = labelFile;
            this.labels = new Dictionary<int, IList<AxLabel>>();
        }

        /// <summary>
        /// Creates a level's list on first use. The same label added twice is stored twice.
        /// </summary>
        internal void AddLabel(int searchResult, AxLabel label)
        {
            IList<AxLabel> labelsList;
            if (!this.labels.TryGetValue(searchResult, out labelsList))
            {
                labelsList = new List<AxLabel>();
                this.labels.Add(searchResult, labelsList);
            }
            labelsList.Add(label);
        }

        /// <summary>
        /// A level with no stored labels reports nothing.
        /// </summary>
        internal void ReportLabels(int level, Action<string, string, string, string> foundLabelAction)
        {
            IList<AxLabel> labelsList;
            if (!this.labels.TryGetValue(level, out labelsList))
                return;
            foreach (var label in labelsList)
                foundLabelAction(labelFile.LabelFileId, label.GetLabelLine(), label.Description, labelFile.LabelFilename);
        }
    }

    class LabelSearchResults
    {
        private readonly IDictionary<string, LabelSearchFileLabels> fileLabels = new Dictionary<string, LabelSearchFileLabels>();
        /// <summary>
        /// Lookup from level to the file names with hits at that level; it decides which files
        /// ReportLabelFile visits.
        /// </summary>
        private readonly IDictionary<int, HashSet<string>> index = new Dictionary<int, HashSet<string>>();
        /// <summary>
        /// A file excluded once stays excluded for the life of this object, because no method
        /// removes entries from this set.
        /// </summary>
        private readonly HashSet<string> excludedFiles = new HashSet<string>();

        internal void AddLabel(LabelFile labelFile, int searchResult, AxLabel label)
        {
            if (this.excludedFiles.Contains(labelFile.LabelFilename))
                return;
            AddLabelFileToIndex(labelFile, searchResult);
            AddLabelTolabels(labelFile, searchResult, label);
        }

        private void AddLabelFileToIndex(LabelFile labelFile, int searchResult)
        {
            HashSet<string> fileNames;
            if (!this.index.TryGetValue(searchResult, out fileNames))
            {
                fileNames = new HashSet<string>();
                this.index.Add(searchResult, fileNames);
            }
            fileNames.Add(labelFile.LabelFilename);
        }

        private void AddLabelTolabels(LabelFile labelFile, int searchResult, AxLabel label)
        {
            LabelSearchFileLabels file;
            // Files are keyed by file name, so a later LabelFile with the same name adds to the
            // entry made for the first one and is reported with that first one's LabelFileId.
            if (!this.fileLabels.TryGetValue(labelFile.LabelFilename, out file))
            {
                file = new LabelSearchFileLabels(labelFile);
                this.fileLabels.Add(labelFile.LabelFilename, file);
            }
            file.AddLabel(searchResult, label);
        }

        internal void ReportLabels(int maxLevel, Action<string, string, string, string> foundLabelAction)
        {
            // Levels whose file sets were emptied by exclusions are dropped, and the sort puts the
            // lowest level first. For example, levels {2, 0, 5} with maxLevel 2 report level 0 and
            // then level 2.
            var results = this.index.Where(n => n.Value.Any()).Select(n => n.Key).ToList();
            results.Sort();
            foreach (var level in results.Where(n => n <= maxLevel))
                ReportLabelFile(level, foundLabelAction);
        }

        private void ReportLabelFile(int level, Action<string, string, string, string> foundLabelAction)
        {
            // A HashSet has no set order, so files within one level come out in no fixed order.
            // Names without stored labels are skipped.
            foreach (var fileName in this.index[level])
            {
                LabelSearchFileLabels file;
                if (this.fileLabels.TryGetValue(fileName, out file))
                    file.ReportLabels(level, foundLabelAction);
            }
        }

        /// <summary>
        /// Removes the file name from every index set but leaves emptied sets in place;
        /// ReportLabels filters those out with Any.
        /// </summary>
        internal void ExcludeLabelFile(LabelFile labelFile)
        {
            if (this.excludedFiles.Contains(labelFile.LabelFilename))
                return;
            this.excludedFiles.Add(labelFile.LabelFilename);
            if (this.fileLabels.ContainsKey(labelFile.LabelFilename))
                this.fileLabels.Remove(labelFile.LabelFilename);
            foreach (var list in this.index.Values)
                if (list.Contains(labelFile.LabelFilename))
                    list.Remove(labelFile.LabelFilename);
        }
    }
}
