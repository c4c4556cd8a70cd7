using System.Collections.Concurrent;
using System.Collections.Generic;

namespace LabelCreator.Utils
{
    /// <summary>
    /// Change events carry both the old and the new text.
    /// </summary>
    public delegate void TextChangedHandler(object sender, string oldText, string newText);
    public delegate void TextLoadedHandler(object sender, string newText);

    /// <summary>
    /// One named text value of a model. A change is passed to the model's handler; text that
    /// arrives from outside (a linked control, a history item) is loaded with LoadText.
    /// </summary>
    public class TextParameter : IText, ITextValueId
    {
        private readonly TextChangedHandler textChangedHandler;
        private string textValue = string.Empty;

        public event TextModifiedHandler TextModifing;
        public event TextModifiedHandler TextModified;
        public event TextLoadedHandler TextLoaded;
        public event ComboDataChangedHandler ComboDataChanged;

        public TextParameter(string id) : this(id, null)
        {
        }

        public TextParameter(string id, TextChangedHandler textChangedHandler)
        {
            this.Id = id;
            this.textChangedHandler = textChangedHandler;
        }

        public string Id { get; }

        public string TextValue
        {
            get => this.textValue;
            set => this.SetTextValue(value);
        }

        public string Text
        {
            get => this.TextValue;
            set => this.TextValue = value;
        }

        /// <summary>
        /// When true, loaded non-empty texts are kept in History.
        /// </summary>
        public bool KeepHistory { get; set; }

        /// <summary>
        /// Newest text first.
        /// </summary>
        public IList<string> History { get; private set; } = new List<string>();

        public void SetHistory(IEnumerable<string> history)
        {
            this.History = new List<string>(history);
            this.ComboDataChanged?.Invoke(this);
        }

        public void LoadText(string text)
        {
            this.TextValue = text;

            if (this.KeepHistory && !string.IsNullOrEmpty(text))
            {
                this.AddHistory(text);
            }

            this.TextLoaded?.Invoke(this, text);
        }

        public void ModifyText(string newText)
        {
            this.LoadText(newText);
        }

        private void SetTextValue(string value)
        {
            // The same text (ordinal compare) raises no events.
            if (string.Equals(this.textValue, value))
            {
                return;
            }

            this.TextModifing?.Invoke(this, value);
            string oldValue = this.textValue;
            this.textValue = value;
            this.textChangedHandler?.Invoke(this, oldValue, value);
            this.TextModified?.Invoke(this, this.textValue);
        }

        private void AddHistory(string text)
        {
            // A text already at the top changes nothing; one found lower down moves to the top.
            if (this.History.Count > 0 && string.Equals(this.History[0], text))
            {
                return;
            }

            this.History.Remove(text);
            this.History.Insert(0, text);
            this.ComboDataChanged?.Invoke(this);
        }
    }
}
