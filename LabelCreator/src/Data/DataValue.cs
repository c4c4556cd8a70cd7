using System.Collections.Generic;
using System.Linq;

namespace LabelCreator.Data
{
    /// <summary>
    /// One key and its value; the XML form of a string dictionary entry.
    /// </summary>
    public class DataValue
    {
        public string Key { get; set; }

        public string Value { get; set; }

        internal static DataValue[] FromDictionary(IDictionary<string, string> items)
        {
            return items.Select(n => new DataValue { Key = n.Key, Value = n.Value }).ToArray();
        }

        internal static void AddToDictionary(DataValue[] values, IDictionary<string, string> items)
        {
            foreach (DataValue item in values ?? new DataValue[0])
            {
                items[item.Key] = item.Value;
            }
        }
    }
}
