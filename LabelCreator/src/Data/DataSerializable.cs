using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabelCreator.Data
{
    /// <summary>
    /// A named section of the settings file: its values and its child sections.
    /// </summary>
    public class DataSerializable
    {
        public string Name { get; set; }

        public DataValues Values { get; set; } = new DataValues();

        public List<DataSerializable> Array { get; set; } = new List<DataSerializable>();
    }

    /// <summary>
    /// Values of a section. Items is written to XML through ItemsArray.
    /// </summary>
    public class DataValues
    {
        [XmlIgnore]
        public Dictionary<string, string> Items { get; set; } = new Dictionary<string, string>();

        [XmlElement("Item")]
        public DataValue[] ItemsArray
        {
            get => DataValue.FromDictionary(this.Items);
            set
            {
                this.Items = new Dictionary<string, string>();
                DataValue.AddToDictionary(value, this.Items);
            }
        }
    }
}
