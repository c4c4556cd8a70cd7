using System.Collections.Concurrent;

namespace LabelCreator.Utils
{
    /// <summary>
    /// Change events carry both the old and the new text.
    /// </summary>
    public delegate void TextChangedHandler(object sender, string oldText, string newText);
    public delegate void TextLoadedHandler(object sender, string newText);

}
