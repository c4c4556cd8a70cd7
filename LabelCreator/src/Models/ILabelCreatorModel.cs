/*
 * Contract for the editable fields of a label being created: description, label file id, label id,
 * label line, name and prefix. Each field has a change event that reports the old and new text.
 * Description, label file id and prefix also keep a history, each with its own change event, and
 * the label file id has a loaded event that passes only the new text.
 */
using LabelCreator.Utils;
using System.Collections.Generic;

namespace LabelCreator.Models
{
    public interface ILabelCreatorModel
    {
        string Description { get; set; }

        IEnumerable<string> DescriptionHistory { get; }

        string LabelFileId { get; set; }

        IEnumerable<string> LabelFileIdHistory { get; }

        string LabelId { get; set; }

        string LabelLine { get; set; }

        string LabelName { get; set; }

        string LabelPrefix { get; set; }

        IEnumerable<string> LabelPrefixHistory { get; }

        event TextChangedHandler DescriptionChanged;

        event HistoryChangedHandler DescriptionHistoryChanged;

        event TextChangedHandler LabelFileIdChanged;

        event HistoryChangedHandler LabelFileIdHistoryChanged;

        event TextLoadedHandler LabelFileIdLoaded;

        event TextChangedHandler LabelIdChanged;

        event TextChangedHandler LabelLineChanged;

        event TextChangedHandler LabelNameChanged;

        event TextChangedHandler LabelPrefixChanged;

        event HistoryChangedHandler LabelPrefixHistoryChanged;
    }
}
