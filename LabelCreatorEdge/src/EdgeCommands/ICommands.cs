using System;

namespace LabelCreatorEdge.EdgeCommands
{
    /// <summary>
    /// The set of commands the front end can run by name.
    /// </summary>
    public interface ICommands
    {
        void Add(string name, Action<string> action);

        void Remove(string name);

        void Execute(string commandText);

        void InitializeServisesCommands(IServiceProvider serviceProvider);
    }
}
