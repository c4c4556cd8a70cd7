namespace LabelCreatorEdge.Models
{
    /// <summary>
    /// A pair sent to the front end, e.g. a language and whether it is selected.
    /// </summary>
    public class SelectableItem<T1, T2>
    {
        public T1 selected { get; private set; }

        public T2 text { get; private set; }

        public SelectableItem(T1 selected, T2 text)
        {
            this.selected = selected;
            this.text = text;
        }
    }
}
