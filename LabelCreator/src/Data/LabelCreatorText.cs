using LabelCreator.Utils;
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace LabelCreator.Data
{
    /// <summary>
    /// One history item: the value of each text parameter by id (ids ignore case).
    /// </summary>
    public class LabelCreatorText
    {
        private const string TextId = "Text";

        [XmlIgnore]
        public Dictionary<string, string> Values { get; private set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// XML form of Values.
        /// </summary>
        [ScriptIgnore]
        [XmlArray("Values")]
        [XmlArrayItem("Value")]
        public DataValue[] ValuesArray
        {
            get => DataValue.FromDictionary(this.Values);
            set
            {
                this.Values.Clear();
                DataValue.AddToDictionary(value, this.Values);
            }
        }

        /// <summary>
        /// The main text.
        /// </summary>
        public string Text => this.GetValue(TextId);

        /// <summary>
        /// Gets the value stored for the id, or null when there is none.
        /// </summary>
        public string GetValue(string id)
        {
            return this.Values.GetValueOrDefault(id);
        }

        public void SetValue(string id, string value)
        {
            this.Values[id] = value;
        }

        /// <summary>
        /// Items with the same main text are the same history entry.
        /// </summary>
        public bool IsSameText(LabelCreatorText other)
        {
            return other != null && string.Equals(this.Text, other.Text, StringComparison.CurrentCulture);
        }
    }
}
