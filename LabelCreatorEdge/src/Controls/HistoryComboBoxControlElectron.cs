/*
 * Keeps a combo box's text and a history list of items for an external view identified by Id. When
 * the base control reports its text through UpdateExternalText, that text is compared with
 * ControlText, the last value seen. Only a change is passed to Callback, with the control itself
 * as the argument. Text coming from the view goes through SetTextFromControl, which records it
 * before assigning Text so that it is not sent back. The item methods edit Items in place and fire
 * no callback.
 */
using LabelCreator.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LabelCreatorEdge.Controls
{
    public class HistoryComboBoxControlElectron : ComboBoxControl, IElectronTextControl
    {
        public string Id { get; private set; }

        public Func<object, Task<object>> Callback { get; private set; }

        public string ControlText { get; private set; }

        public List<object> Items { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryComboBoxControlElectron"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="callback">The callback.</param>
        /// <exception cref="System.ArgumentNullException">
        /// id
        /// or
        /// callback
        /// </exception>
        public HistoryComboBoxControlElectron(string id, Func<object, Task<object>> callback)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));

            Callback = callback ?? throw new ArgumentNullException(nameof(callback));

            Items = new List<object>();
        }

        protected override void UpdateExternalText()
        {
            // Ordinal, case-sensitive comparison: a change in case alone still counts as new text
            // and is sent.
            if (string.Equals(ControlText, Text))
                return;

            ControlText = Text;

            // The returned task is not awaited.
            Callback(this);
        }

        public void SetTextFromControl(string text)
        {
            // ControlText is set first so that a following UpdateExternalText finds it equal to
            // Text and returns early.
            ControlText = text;

            Text = text;
        }

        /// <summary>
        /// Updates the items.
        /// </summary>
        /// <param name="items">The items.</param>
        public override void UpdateItems(IEnumerable<object> items)
        {
            if (items == null)
                return;

            int count = Items.Count;
            int i = 0;

            // Each element is cast to string, so an element of another type throws
            // InvalidCastException, while a null element is allowed. Example: with Items [a, b, c]
            // and input [a, x], a is kept, b is replaced with x, and the trailing loop then
            // removes c.
            foreach (string item in items)
            {
                if (i >= count)
                {
                    Items.Add(item);

                    count++;
                }
                else if (!string.Equals(Items[i]?.ToString(), item, StringComparison.CurrentCulture))
                {
                    Items[i] = item;
                }

                i++;
            }

            // Drops the old entries left past the new count; count shrinks as entries are removed.
            for (; i < count;)
            {
                Items.RemoveAt(i);

                count--;
            }
        }

        public override void AddItem(object item)
        {
            // Newest entries go to the front of the history.
            Items.Insert(0, item);
        }

        public override void DeleteItem(object item)
        {
            Items.Remove(item);
        }

        public override void UpdateItem(object item)
        {
            if (Items.Count > 0)
                Items[0] = item;
            else
                Items.Add(item);
        }
    }
}
