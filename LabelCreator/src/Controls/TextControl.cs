/*
 * Holds a text value and raises events around each real change: TextModifing before the stored
 * text changes, carrying the incoming text, and TextModified after, carrying the stored text.
 * Setting Text, calling ModifyText and calling SetText all take the same path, and a text equal to
 * the current one (ordinal compare) raises nothing.
 */
using LabelCreator.Utils;
using System;

namespace LabelCreator.Controls
{
    public class TextControl: IText
    {
        #region Implementation of IText
        private string text;

        public string Text
        {
            get => text;
            set => SetText(value);
        }

        public event TextModifiedHandler TextModifing;
        public event TextModifiedHandler TextModified;
        #endregion

        protected void SetText(string newText)
        {
            if (string.Equals(text, newText))
            {
                return;
            }

            OnTextModifing(newText);

            text = newText;

            // Runs after the field holds the new text and before TextModified, so an override can
            // read Text and listeners are told only once it has run.
            UpdateExternalText();

            OnTextModified();
        }

        /// <summary>
        /// Method for update external text (needs to be reimplemented when the text
        /// in the view and model does not match).
        /// </summary>
        protected virtual void UpdateExternalText()
        {

        }

        protected void OnTextModifing(string newText)
        {
            TextModifing?.Invoke(this, newText);
        }

        protected void OnTextModified()
        {
            TextModified?.Invoke(this, text);
        }

        public void ModifyText(string newText)
        {
            Text = newText;
        }
    }
}
