using System.Collections.Generic;

namespace LabelCreator.Data
{
    /// <summary>
    /// The settings file. Sections are addressed by dotted paths such as
    /// "LabelLanguages.LabelFiles.ABC", starting below the unnamed root section Data.
    /// </summary>
    public class LabelCreatorData
    {
        private LabelCreatorParameters parameters = new LabelCreatorParameters();

        public List<string> Prefixes { get; set; } = new List<string>();

        public List<string> Postfixes { get; set; } = new List<string>();

        public List<string> LabelPrefixes { get; set; } = new List<string>();

        public List<string> Descriptions { get; set; } = new List<string>();

        public List<LabelCreatorText> History { get; set; } = new List<LabelCreatorText>();

        public LabelCreatorText Text { get; set; } = new LabelCreatorText();

        public LabelCreatorParameters Parameters
        {
            get => this.parameters;
            set => this.parameters = value ?? new LabelCreatorParameters();
        }

        public DataSerializable Data { get; set; } = new DataSerializable();

        /// <summary>
        /// Gets the section at the path, or null when it does not exist.
        /// </summary>
        public DataSerializable FindDataSerializable(string path)
        {
            return this.FindDataSerializable(path, false);
        }

        /// <summary>
        /// Gets the section at the path, adding the missing sections on the way.
        /// </summary>
        public DataSerializable FindOrAddDataSerializable(string path)
        {
            return this.FindDataSerializable(path, true);
        }

        public Dictionary<string, string> FindOrAddDataSerializableItems(string path)
        {
            return this.FindOrAddDataSerializable(path).Values.Items;
        }

        public void SetDataValue(string path, string key, string value)
        {
            this.FindOrAddDataSerializableItems(path)[key] = value;
        }

        private DataSerializable FindDataSerializable(string path, bool add)
        {
            DataSerializable current = this.Data;
            foreach (string name in path.Split('.'))
            {
                DataSerializable child = current.Array.Find(n => n.Name == name);
                if (child == null)
                {
                    if (!add)
                    {
                        return null;
                    }

                    child = new DataSerializable { Name = name };
                    current.Array.Add(child);
                }

                current = child;
            }

            return current;
        }
    }
}
