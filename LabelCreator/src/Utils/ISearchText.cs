/*
 * Contract for searching a text once parameters and a search string are set.
 */
namespace LabelCreator.Utils
{
    interface ISearchText
    {
        int Search(string text);

        void SetSearchParameters(LabelSearchParameters parameters, string searchString);
    }
}
