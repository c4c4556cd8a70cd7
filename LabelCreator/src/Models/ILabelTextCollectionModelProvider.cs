/*
 * Exposes the history model that records label changes.
 */
using LabelCreator.Models;

namespace LabelCreator.Models
{
    public interface ILabelTextCollectionModelProvider
    {
        IHistoryModel LabelChangeHistoryModel { get; }
    }
}
