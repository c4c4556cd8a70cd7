using LabelCreator.Controls;
using System.Collections.Generic;

namespace LabelCreator.Utils
{
    /// <summary>
    /// Interface for the data source combo. Support updates of data source collection.
    /// </summary>
    public interface IComboDataSource
    {
        event ComboDataChangedHandler ComboDataChanged;

        event ComboDataTextAddedHandler ComboDataTextAdded;

        event ComboDataTextDeletedHandler ComboDataTextDeleted;

        event ComboDataTextUpdatedHandler ComboDataTextUpdated;

        IEnumerable<string> Data { get; }
    }

    /// <summary>
    /// Interface for the data target combo box.
    /// </summary>
    public interface IComboDataTarget
    {
        void UpdateItems(IEnumerable<object> items);
        void AddItem(object item);
        void DeleteItem(object item);
        void UpdateItem(object item);
    }

    public delegate void ComboDataTextUpdatedHandler(object sender, string text);
    public delegate void ComboDataTextDeletedHandler(object sender, string text);
    public delegate void ComboDataTextAddedHandler(object sender, string text);
    public delegate void ComboDataChangedHandler(object sender);
}
