using LabelCreator.Utils;
using System.Collections.Generic;

namespace LabelCreator.Controls
{
    /// <summary>
    /// Text control which receives updates of the combo box data source.
    /// </summary>
    public class ComboBoxControl : TextControl, IComboDataTarget
    {
        /// <summary>
        /// Update combo box data.
        /// </summary>
        /// <param name="items">
        /// New data for combo box
        /// </param>
        public virtual void UpdateItems(IEnumerable<object> items)
        { }

        /// <summary>
        /// Add item to data source combo
        /// </summary>
        /// <param name="item"></param>
        public virtual void AddItem(object item)
        { }

        /// <summary>
        /// Delete item from data source combo box
        /// </summary>
        /// <param name="item"></param>
        public virtual void DeleteItem(object item)
        { }

        /// <summary>
        /// Update item in data source combo box
        /// </summary>
        public virtual void UpdateItem(object item)
        { }
    }

    /// <summary>
    /// A list target with no-op update methods; unlike ComboBoxControl it holds no text.
    /// </summary>
    public class ListBoxControl : IComboDataTarget
    {
        /// <summary>
        /// Update combo box data.
        /// </summary>
        /// <param name="items">
        /// New data for combo box
        /// </param>
        public virtual void UpdateItems(IEnumerable<object> items)
        { }

        /// <summary>
        /// Add item to data source combo
        /// </summary>
        /// <param name="item"></param>
        public virtual void AddItem(object item)
        { }

        /// <summary>
        /// Delete item from data source combo box
        /// </summary>
        /// <param name="item"></param>
        public virtual void DeleteItem(object item)
        { }

        /// <summary>
        /// Update item in data source combo box
        /// </summary>
        public virtual void UpdateItem(object item)
        { }
    }
}
