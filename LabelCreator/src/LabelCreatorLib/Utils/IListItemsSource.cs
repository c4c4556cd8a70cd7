/*
 * Lets a list control fetch its items and a name for that source.
 */
using System.Windows;

namespace LabelCreatorLib.Utils
{
    public interface IListItemsSource
    {
        object GetItems();

        string ListItemsSourceName { get; }
    }
}
