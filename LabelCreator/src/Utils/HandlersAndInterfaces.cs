/*
 * Shared delegate types for bool changes and label search results, and an interface for objects
 * that save their own data.
 */
using LabelCreator.D365;

namespace LabelCreator.Utils
{
    #region Bool changed
    public delegate void BoolValueChangedHandler(object sender, bool value);
    #endregion

    #region Label search
    public delegate void AddLabelToSearchResultsHandler(object sender, string labelName, string labelLine, string labelDescription, string labelFileName);
    public delegate void ClearSearchResultsHandler(object sender);
    #endregion

    #region Interfaces
    public interface IConfigurationStorageable
    {
        void SaveData();
    }
    #endregion
}
