namespace LabelCreator.Data
{
    /// <summary>
    /// One key and its value; the XML form of a string dictionary entry.
    /// </summary>
    public class DataValue
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
