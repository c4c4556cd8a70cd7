/*
 * Holds the label creator's settings and has no logic of its own. EnableSaveLabels starts as true.
 * Both table file-name arrays start empty rather than null. Every other member keeps its type
 * default until it is set.
 */
namespace LabelCreator.Data
{
    /// <summary>
    /// Settings of the label creator kept in the settings file.
    /// </summary>
    public class LabelCreatorParameters
    {
        public string TextPattern { get; set; }

        public int WordsCount { get; set; }

        public string PathToMetadata { get; set; }

        public bool EnableSaveLabels { get; set; } = true;

        public string LabelIdPattern { get; set; }

        public string LabelIdGeneratorName { get; set; }

        public int MaxHistoryCount { get; set; }

        public string[] ReplaceCharsTableFileNames { get; set; } = new string[0];

        public string[] IgnoredWordsTableFileNames { get; set; } = new string[0];

        public bool CheckUpdatesAtStartup { get; set; }
    }
}
