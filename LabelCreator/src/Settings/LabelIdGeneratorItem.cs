using LabelCreator.LabelIdGenerator;
using LabelCreator.Utils;

namespace LabelCreator.Settings
{
    /// <summary>
    /// A label id generator as the settings list shows it.
    /// </summary>
    public class LabelIdGeneratorItem
    {
        public LabelIdGeneratorItem(ILabelIdGenerator generator)
        {
            this.Name = generator.GetType().Name;
            this.Text = (generator as ILocalizedLabel)?.LabelText ?? this.Name;
            this.HelpText = (generator as ILocalizedLabel)?.HelpText;
        }

        /// <summary>
        /// The generator name LabelIdGeneratorName takes.
        /// </summary>
        public string Name { get; private set; }

        public string Text { get; private set; }

        public string HelpText { get; private set; }
    }
}
