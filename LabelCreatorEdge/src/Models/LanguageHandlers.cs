/*
 * Delegate signatures for events about language buttons, label texts and label text editors; each
 * handler gets the sender and string ids, and returns nothing.
 */
namespace LabelCreatorEdge.Models
{
    public delegate void LanguageLabelModifiedHandler(object sender, string buttonId, string label);
    public delegate void ButtonLanguageAddedHandler(object sender, string buttonId, string language);
    public delegate void ButtonLanguageRemovedHandler(object sender, string buttonId, string language);
    public delegate void LabelTextEditorAddedHandler(object sender, string prevEditId, string editId);
    public delegate void LabelTextEditorRemovedHandler(object sender, string editId);
}
