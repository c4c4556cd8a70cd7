/*
 * Text with events raised before and after a change; ModifyText is the only setter the contract
 * exposes.
 */
namespace LabelCreator.Utils
{
    public delegate void TextModifiedHandler(object sender, string newText);

    public interface IText
    {
        event TextModifiedHandler TextModifing;
        event TextModifiedHandler TextModified;

        string Text { get; }

        void ModifyText(string newText);
    }
}
