/*
 * Supplies a display text and its help text for a UI element.
 */
namespace LabelCreator.Utils
{
    public interface ILocalizedLabel
    {
        string LabelText { get; }
        string HelpText { get; }
    }
}
