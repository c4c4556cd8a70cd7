/*
 * Runs a cancellable, optionally delayed search over label texts and IDs. Search cancels any
 * earlier run, stores its inputs in fields and starts DoSearch on a BackgroundWorker, or runs it
 * inline when the static delay is zero or less. DoSearch waits out the delay and picks a matcher
 * from the parameters. It then scans the supplied label files, followed by the same-language label
 * files of every model in the metadata, skipping file names already searched. SearchLabel reports
 * exact matches at once and collects approximate ones, which are reported after all files from the
 * lowest level found.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using LabelCreator.D365;

namespace LabelCreator.Utils
{
    public class LabelSearch : IDisposable
    {
        /// <summary>
        /// The delay is in milliseconds, because DoSearch passes it to WaitOne. The field is
        /// static, so it applies to every instance.
        /// </summary>
        public const int DefaultSearchTimeout = 300;
        public static int searchTimeout = DefaultSearchTimeout;

        BackgroundWorker backgroundWorker;
        string searchString;
        LabelSearchParameters parameters;
        List<LabelFile> labelFiles;
        Action<string, string, string, string> foundLabelAction;
        CancellationTokenSource cancellationTokenSource;
        CancellationToken cancellationToken;
        /// <summary>
        /// Holds the lowest non-negative match level seen in the current run. DoSearch resets it to
        /// int.MaxValue, which means nothing was found.
        /// </summary>
        int minLevelFound;
        readonly IAxMetadata _metadata;
        bool disposed;
        public LabelSearch(IAxMetadata metadata)
        {
            _metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
        }

        public void Search(
            string searchString, 
            LabelSearchParameters parameters, 
            List<LabelFile> labelFiles,
            Action<string, string, string, string> foundLabelAction)
        {
            
            // This runs before the input checks, so even a call with missing arguments cancels the
            // previous search.
            ClearSearch();

            if (string.IsNullOrEmpty(searchString) ||
                parameters == null ||
                labelFiles == null ||
                foundLabelAction == null)
            {
                return;
            }

            this.searchString = searchString;
            this.parameters = parameters;
            this.labelFiles = labelFiles;
            this.foundLabelAction = foundLabelAction;

            this.cancellationTokenSource = new CancellationTokenSource();
            this.cancellationToken = cancellationTokenSource.Token;
            this.backgroundWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            this.backgroundWorker.DoWork += this.DoSearch;

            // With a delay of zero or less, DoSearch runs on the calling thread and Search returns
            // only when it finishes.
            if (searchTimeout > 0)
                this.backgroundWorker.RunWorkerAsync();
            else
                this.DoSearch(this.backgroundWorker, null);
        }

        private void ClearSearch()
        {
            if (this.cancellationTokenSource != null)
            {
                // Cancelling signals the token's wait handle, so a run still waiting out the delay
                // in DoSearch wakes at once and returns.
                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();
                this.cancellationTokenSource = null;
            }

            if (this.backgroundWorker != null)
            {
                // CancelAsync only sets CancellationPending; the running DoSearch stops at its
                // next check.
                this.backgroundWorker.CancelAsync();
                this.backgroundWorker.Dispose();
                this.backgroundWorker = null;
            }
        }

        private void DoSearch(object sender, DoWorkEventArgs e)
        {
            if (searchTimeout > 0)
            {
                // This works as a debounce. The wait ends early when the token is cancelled,
                // otherwise after searchTimeout milliseconds, e.g. 300 by default.
                cancellationToken.WaitHandle.WaitOne(searchTimeout);
                if (cancellationToken.IsCancellationRequested) return;
            }
            // The inline path also passes the field's worker, so sender is a BackgroundWorker on
            // both paths.
            var worker = sender as BackgroundWorker;
            if (worker.CancellationPending) return;
            
            // An empty or null Language searches every supplied file.
            var labels = !string.IsNullOrEmpty(parameters?.Language) ? labelFiles.Where(n => string.Equals(n.Language, parameters.Language, StringComparison.InvariantCultureIgnoreCase)) : labelFiles;
            
            minLevelFound = int.MaxValue;            

            var searchText = CreateSearchText();
            searchText.SetSearchParameters(parameters, searchString);

            var approximatelyResults = new LabelSearchResults();
            var processedLabelFiles = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

            // Supplied files are searched first, so a file name that also comes from the metadata
            // is searched only from the supplied list.
            SearchLabelFiles(labels, searchText, approximatelyResults, processedLabelFiles, worker);

            if (cancellationToken.IsCancellationRequested ||
                worker.CancellationPending)
                return;

            foreach (var model in _metadata.Packages.SelectMany(package => package.Models))
            {
                if (cancellationToken.IsCancellationRequested ||
                    worker.CancellationPending)
                    return;

                // This query is lazy. The cancellation checks run per file as SearchLabelFiles
                // pulls it, and GetLabelFile is called only for files that pass the filter.
                var axLabelFiles = model.LabelFiles.Where(axlabelFile =>
                        !cancellationToken.IsCancellationRequested
                        && !worker.CancellationPending
                        && string.Equals(axlabelFile.Language, parameters.Language,
                            StringComparison.InvariantCultureIgnoreCase))
                    .Select(axLabelFile => axLabelFile.GetLabelFile(_metadata.PathToMetadata, model));

                SearchLabelFiles(axLabelFiles, searchText, approximatelyResults, processedLabelFiles, worker);
            }

            if (!cancellationToken.IsCancellationRequested &&
                !worker.CancellationPending &&
                minLevelFound < int.MaxValue)
            {
                // This passes one above the lowest level seen. For example, an exact match gives
                // minLevelFound 0 and passes 1, and a best level of 2 passes 3.
                approximatelyResults.ReportLabels(minLevelFound + 1, foundLabelAction);
            }

        }

        private ISearchText CreateSearchText()
        {
            // Regex takes precedence over whole-word matching when both are set.
            if(parameters.UseRegexp)
                return new SearchTextRegex();

            if(parameters.MatchWholeWord)
                return new SearchTextWords();

            return new SearchText();
        }

        /// <summary>
        /// The worker is the one running this search, so a newer Search, which replaces the
        /// fields, still stops it.
        /// </summary>
        private void SearchLabelFiles(IEnumerable<LabelFile> labelFilesToSearch, ISearchText searchText, LabelSearchResults approximatelyResults, 
            HashSet<string> processedLabelFiles, BackgroundWorker worker)
        {
            // The filter runs lazily for each item after the previous file was added. A name
            // repeated within the same list, compared ignoring case, is therefore searched only
            // once.
            foreach (var labelFile in labelFilesToSearch.Where(n=>!processedLabelFiles.Contains(n.LabelFilename)))
            {
                if (cancellationToken.IsCancellationRequested ||
                    worker.CancellationPending)
                    return;

                SearchLabelFile(labelFile, searchText, approximatelyResults, processedLabelFiles, worker);
                processedLabelFiles.Add(labelFile.LabelFilename);
            }
        }

        private void SearchLabelFile(LabelFile labelFile, ISearchText searchText, LabelSearchResults approximatelyResults,
            HashSet<string> processedLabelFiles, BackgroundWorker worker)
        {
            // Checking cancellation inside Where ends the label loop as soon as a cancel is seen,
            // without an explicit break.
            foreach (var label in labelFile.Labels.Values.Where(n =>
                !cancellationToken.IsCancellationRequested && !worker.CancellationPending))
            {
                // The ID is searched only when the text gave no match at all. An approximate text
                // match, with a result above 0, skips the ID search.
                if (SearchLabel(labelFile, searchText, approximatelyResults, label, label.Text) < 0 && !parameters.DoNotSearchLabelId)
                {
                    SearchLabel(labelFile, searchText, approximatelyResults, label, label.LabelId);
                }
            }
        }

        private int SearchLabel(LabelFile labelFile, ISearchText searchText, LabelSearchResults approximatelyResults, AxLabel label, string text)
        {
            // A negative result means no match, 0 means an exact match, and higher values are
            // approximate levels.
            var found = searchText.Search(text);
            if (found >= 0 && found < minLevelFound)
                minLevelFound = found;

            if(found == 0)
            {
                // Exact matches are reported immediately, with the file ID, the label line, the
                // description and the file name. The file is then passed to ExcludeLabelFile.
                foundLabelAction.Invoke(labelFile.LabelFileId, label.GetLabelLine(), label.Description,
                    labelFile.LabelFilename);
                approximatelyResults.ExcludeLabelFile(labelFile);
            }
            else if (found > 0)
            {
                // Approximate matches are held until the end of DoSearch, which reports them
                // through ReportLabels.
                approximatelyResults.AddLabel(labelFile, found, label);
            }

            return found;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, so only an explicit Dispose cancels a running search. The
        /// disposed flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                ClearSearch();
            }

            disposed = true;
        }

        ~LabelSearch()
        {
            Dispose(false);
        }
    }
}
