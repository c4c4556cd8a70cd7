/*
 * Contract for a history of LabelCreatorText items, with events for a whole replacement and for
 * single adds, deletes and updates, plus the delegate types those events use.
 */
using LabelCreator.Data;
using System.Collections.Generic;

namespace LabelCreator.Models
{
    public interface IHistoryModel
    {
        IEnumerable<LabelCreatorText> History { get; }

        /// <summary>
        /// Replaces the whole collection at once, unlike AddHistoryItem and DeleteHistoryItem,
        /// which change one item.
        /// </summary>
        void SetHistory(IEnumerable<LabelCreatorText> history);

        void AddHistoryItem(LabelCreatorText item);

        void DeleteHistoryItem(LabelCreatorText item);

        event HistoryChangedHandler HistoryChanged;

        event HistoryItemDeletedHandler HistoryItemDeleted;

        event HistoryItemAddedHandler HistoryItemAdded;

        event HistoryItemUpdatedHandler HistoryItemUpdated;
    }

    public delegate void HistoryChangedHandler(object sender);
    public delegate void HistoryItemAddedHandler(object sender, LabelCreatorText item);
    public delegate void HistoryItemDeletedHandler(object sender, LabelCreatorText item);
    public delegate void HistoryItemUpdatedHandler(object sender, LabelCreatorText item);
}
