/*
 * Model holding a single text value, visible only inside this assembly.
 */
namespace LabelCreator.Models
{
    class TextTransformationModel
    {
        public string Text { get; set; }
    }
}
