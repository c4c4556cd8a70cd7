using LabelCreator.Controls;
using System.Collections.Generic;
using System.Linq;

namespace LabelCreator.Utils
{
    /// <summary>
    /// Keeps its texts in step: a change of one member is passed to the others.
    /// </summary>
    public class TextModifier
    {
        private readonly List<IText> texts = new List<IText>();

        /// <summary>
        /// A member that joins takes the first member's text when it differs.
        /// </summary>
        public void AddText(IText text)
        {
            if (this.texts.Count > 0 && !string.Equals(this.texts[0].Text, text.Text))
            {
                text.ModifyText(this.texts[0].Text);
            }

            this.texts.Add(text);
            text.TextModified += this.OnTextModified;
        }

        internal bool Contains(IText text)
        {
            return this.texts.Contains(text);
        }

        /// <summary>
        /// Unsubscribes and drops every member.
        /// </summary>
        internal void Clear()
        {
            foreach (var text in this.texts)
            {
                text.TextModified -= this.OnTextModified;
            }

            this.texts.Clear();
        }

        private void OnTextModified(object sender, string newText)
        {
            foreach (var text in this.texts.ToList())
            {
                if (text != sender)
                {
                    text.ModifyText(newText);
                }
            }
        }
    }

    /// <summary>
    /// Text modifier that also feeds the parameter's history to the combo box.
    /// </summary>
    public class TextComboModifier : TextModifier
    {
        public TextComboModifier(ComboBoxControl comboBoxControl, TextParameter textParameter)
        {
            comboBoxControl.UpdateItems(textParameter.History);
            textParameter.ComboDataChanged += (sender) => comboBoxControl.UpdateItems(textParameter.History);
        }
    }
}
