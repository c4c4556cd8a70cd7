namespace LabelCreatorEdge.Controls
{
    /// <summary>
    /// A control whose text the front end can set.
    /// </summary>
    public interface IElectronTextControl
    {
        void SetTextFromControl(string text);
    }
}
