/*
 * Runs a label search over the current transformation text whenever that text is loaded or the
 * label files change, and reports each match and each clearing of results to subscribers through
 * events. Its three dependencies are resolved from the service provider in the constructor, which
 * also hooks the text and label-file events. FindCurrentTextLabel is the single entry point: it
 * does nothing while LabelSearchEnabled is false, and skips unchanged text unless forced. Disposal
 * releases the searcher only if a search ever created it.
 */
using LabelCreator.D365;
using LabelCreator.Models;
using LabelCreator.Utils;
using System;
using System.Collections.Generic;

namespace LabelCreator.LabelCreatorServices
{
    public class LabelSearchService : ILabelSearchService, IDisposable
    {
        private Lazy<LabelSearch> labelSearch;
        private string lastSearchText;
        private readonly CamelTextTransformationModel _camelTextTransformationModel;
        private readonly IAxMetadata _metadata;
        private readonly LabelFilesModel _labelFilesModel;

        private bool disposed;
        public event AddLabelToSearchResultsHandler LabelToSearchResultsAdded;
        public event ClearSearchResultsHandler OnClearSearchResults;
        public LabelSearchParameters LabelSearchParameters { get; set; } = new LabelSearchParameters { Language = "en-us" };
        public bool LabelSearchEnabled { get; set; } = false;

        public LabelSearchService(IServiceProvider serviceProvider)
        {
            _camelTextTransformationModel = serviceProvider.GetRequiredService<CamelTextTransformationModel>();
            _metadata = serviceProvider.GetRequiredService<IAxMetadata>();
            _labelFilesModel = serviceProvider.GetRequiredService<LabelFilesModel>();

            // Lazy so the searcher is built on the first search that actually runs, not at
            // construction.
            labelSearch = new Lazy<LabelSearch>(() => new LabelSearch(_metadata));
            TextParameter textParameter;
            // If no "Text" parameter exists, text loads never trigger a search; only label-file
            // updates and direct calls do.
            if (_camelTextTransformationModel.GetTextParameters().TryGetValue("Text", out textParameter))
            {
                // Not forced, so loading the same text again does not repeat the search.
                textParameter.TextLoaded += (sender, newtext) => FindCurrentTextLabel(false);
            }

            _labelFilesModel.LabelFilesUpdated += (sender) =>
            {
                // Forced because the text may be unchanged while the set of label files searched
                // has changed.
                FindCurrentTextLabel(forceSearch: true);
            };
        }

        public void FindCurrentTextLabel(bool forceSearch)
        {
            // Example: lastSearchText "Name" and Text "Name" with forceSearch false skip the
            // search; Text "Names" runs it. lastSearchText starts null, so the first non-null text
            // always searches, and when disabled nothing runs even if forced.
            if (LabelSearchEnabled && ( forceSearch || !String.Equals(lastSearchText, _camelTextTransformationModel.Text)) )
            {
                lastSearchText = _camelTextTransformationModel.Text;
                // Clearing first means subscribers hold only the matches of this run, which arrive
                // one by one through the callback.
                ClearSearchResults();
                labelSearch.Value.Search(lastSearchText, LabelSearchParameters, _labelFilesModel.LabelFiles, OnLabelToSearchResultsAdded);
            }
        }

        public void InitializeLabelSearchParametersFromDictionary(IDictionary<string, string> values)
        {
            LabelSearchParameters.InitializeFromDictionary(values);
        }

        public void PopulateLabelSearchParametersDictionary(IDictionary<string, string> values)
        {
            LabelSearchParameters.PopulateDictionary(values);
        }

        /// <summary>
        /// Adapts the searcher's per-match callback to the public event, adding this service as
        /// sender.
        /// </summary>
        private void OnLabelToSearchResultsAdded(String labelName, String labelLine, String labelDescription, String labelFileName)
        {
           LabelToSearchResultsAdded?.Invoke(this, labelName, labelLine, labelDescription, labelFileName);
        }

        private void ClearSearchResults()
        {
            OnClearSearchResults?.Invoke(this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if(disposed)
            {
                return;
            }

            if(disposing)
            {
                // Checking IsValueCreated avoids building a searcher just to dispose it.
                if (labelSearch.IsValueCreated)
                {
                    labelSearch.Value.Dispose();
                    labelSearch = null;
                }
            }

            disposed = true;
        }

        /// <summary>
        /// Passes false so the managed searcher is left alone when running from the finalizer.
        /// </summary>
        ~LabelSearchService()
        {
            Dispose(false);
        }
    }
}
