/*
 * Contract for producing a new text from a set of transformer parameters.
 */
namespace LabelCreator.TextTransformers
{
    interface ITextTransformer
    {
        string TransformText(TextTransformerParameters parameters);
    }
}
