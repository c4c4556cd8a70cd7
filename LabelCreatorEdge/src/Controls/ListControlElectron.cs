/*
 * Keeps an in-memory copy of a list box's items for an external view identified by Id and reports
 * every change through one of four callbacks. UpdateItems replaces the whole list and passes the
 * control itself. AddItem, DeleteItem and UpdateItem each pass an anonymous object carrying id,
 * item, control and index. Each callback runs after Items has been changed, and its returned task
 * is not awaited.
 */
using LabelCreator.Controls;
using LabelCreator.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LabelCreatorEdge.Controls
{
    public class ListControlElectron : ListBoxControl
    {
        public string Id { get; private set; }

        public List<object> Items { get; private set; }

        public Func<object, Task<object>> UpdateItemsCallback { get; private set; }

        public Func<object, Task<object>> AddItemCallback { get; private set; }

        public Func<object, Task<object>> DeleteItemCallback { get; private set; }

        public Func<object, Task<object>> UpdateItemCallback { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListControlElectron" /> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="updateItemsCallback">The update items callback.</param>
        /// <param name="addItemCallback">The add item callback.</param>
        /// <param name="deleteItemCallback">The delete item callback.</param>
        /// <param name="updateItemCallback">The update item callback.</param>
        /// <exception cref="System.ArgumentNullException">
        /// id
        /// or
        /// updateItemsCallback
        /// or
        /// addItemCallback
        /// or
        /// deleteItemCallback
        /// or
        /// updateItemCallback
        /// </exception>
        public ListControlElectron(string id,
            Func<object, Task<object>> updateItemsCallback,
            Func<object, Task<object>> addItemCallback,
            Func<object, Task<object>> deleteItemCallback,
            Func<object, Task<object>> updateItemCallback)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));

            Items = new List<object>();

            UpdateItemsCallback = updateItemsCallback ?? throw new ArgumentNullException(nameof(updateItemsCallback));
            AddItemCallback = addItemCallback ?? throw new ArgumentNullException(nameof(addItemCallback));
            DeleteItemCallback = deleteItemCallback ?? throw new ArgumentNullException(nameof(deleteItemCallback));
            UpdateItemCallback = updateItemCallback ?? throw new ArgumentNullException(nameof(updateItemCallback));
        }

        /// <summary>
        /// Updates the items.
        /// </summary>
        /// <param name="items">The items.</param>
        public override void UpdateItems(IEnumerable<object> items)
        {
            // A null sequence is ignored: the list stays as it was and no callback fires. An empty
            // sequence clears the list and does fire the callback.
            if (items == null)
                return;

            Items.Clear();
            Items.AddRange(items.ToArray());

            UpdateItemsCallback(this);
        }

        public override void AddItem(object item)
        {
            Items.Insert(0, item);

            // After insertion at the front, IndexOf finds the item at position 0, so index is 0
            // for the item just added.
            AddItemCallback(new { id = Id, item, control = this, index = Items.IndexOf(item) });
        }

        public override void DeleteItem(object item)
        {
            // The index is read before removal because afterwards the item would no longer be
            // found. If the item is absent, i is -1, nothing is removed, and the callback still
            // fires with index -1.
            int i = Items.IndexOf(item);

            // Remove drops the first equal element, which is the same one IndexOf found.
            Items.Remove(item);

            DeleteItemCallback(new { id = Id, item, control = this, index = i });
        }

        public override void UpdateItem(object item)
        {
            // Only the front entry is replaced. On an empty list the item becomes the only entry,
            // so the index in the callback is 0 either way.
            if (Items.Count > 0)
                Items[0] = item;
            else
                Items.Add(item);

            UpdateItemCallback(new { id = Id, item, control = this, index = Items.IndexOf(item) });
        }
    }
}
