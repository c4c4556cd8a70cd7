namespace LabelCreatorEdge.EdgeCommands
{
    /// <summary>
    /// A command sent from the front end, picked by its name.
    /// </summary>
    public interface ICommand
    {
        string Name { get; }

        void Execute(string command);
    }
}
