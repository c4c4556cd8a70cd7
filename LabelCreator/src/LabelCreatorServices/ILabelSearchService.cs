using LabelCreator.Utils;
using System.Collections.Generic;

namespace LabelCreator.LabelCreatorServices
{
    /// <summary>
    /// Label Search Service Interface
    /// </summary>
    public interface ILabelSearchService
    {
        /// <summary>
        /// Called when the new label search results are found.
        /// </summary>
        event AddLabelToSearchResultsHandler LabelToSearchResultsAdded;

        /// <summary>
        /// Clear existing table on changed context
        /// </summary>
        event ClearSearchResultsHandler OnClearSearchResults;

        /// <summary>
        /// Gets or sets the value that determines how the search is executed.
        /// If value is false, the search will not be executed even if the search parameters are modified.
        /// After changing the value of LabelSearchEnabled from false to true, mandatory call of method FindCurrentTextLabel(true).
        /// Example: After the LabelName field editing is finished, in order to to reduce the array of search results, the
        /// LabelSearchEnabled property is set to false. When LabelSearchEnabled property is set to false, label search will not
        /// execute, because some search parameters are fixed and can not be changed to reduce the unnecessary operations.
        /// When the label prefix is changed, the search result table is blank and search results will not be added. After changing
        /// of the label prefix, it is necessary to set the LabelSearchEnabled property to true and call method FindCurrentTextLabel.
        /// FindCurrentTextLabel(false) - call to search with setting LabelSearchEnabled property.
        /// FindCurrentTextLabel(true)  - call to search without setting LabelSearchEnabled property.
        /// </summary>
        bool LabelSearchEnabled { get; set; }

        /// <summary>
        /// Get container search parameters texts
        /// </summary>
        LabelSearchParameters LabelSearchParameters { get; }

        /// <summary>
        /// Executes a search on the text in TextEditor. If text is not a label text, search panel is cleared.
        /// </summary>
        /// <param name="forceSearch">
        /// Indicates whether a call search (true) or the setting search enabled
        /// based on LabelSearchEnabled property value (false)
        /// </param>
        void FindCurrentTextLabel(bool forceSearch);

        /// <summary>
        /// Save Label Search Parameters in Dictionary
        /// </summary>
        void PopulateLabelSearchParametersDictionary(IDictionary<string, string> values);

        /// <summary>
        /// Load Label Search Paramaters from Dictionary
        /// </summary>
        void InitializeLabelSearchParametersFromDictionary(IDictionary<string, string> values);
    }
}
