using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LabelCreatorEdge.EdgeCommands
{
    /// <summary>
    /// Commands keyed by name. A command text is the name followed by its arguments, separated by
    /// white space; a double-quoted argument may hold spaces.
    /// </summary>
    public class Commands : ICommands
    {
        private readonly Dictionary<string, ICommand> commands = new Dictionary<string, ICommand>();

        /// <summary>
        /// Adds a command; a name added again replaces the old command.
        /// </summary>
        public void Add(string name, Action<string> action)
        {
            Add(new CommandAction(name, action));
        }

        private void Add(ICommand command)
        {
            commands[command.Name] = command;
        }

        public void Remove(string name)
        {
            commands.Remove(name);
        }

        /// <summary>
        /// Runs the command named by the first word, passing it the whole command text.
        /// </summary>
        /// <exception cref="System.ArgumentException">The command is unknown.</exception>
        public void Execute(string commandText)
        {
            string name = SplitCommandText(commandText).FirstOrDefault();

            if (name == null || !commands.TryGetValue(name, out var command))
            {
                throw new ArgumentException($"Unknown command: {commandText}");
            }

            command.Execute(commandText);
        }

        public void InitializeServisesCommands(IServiceProvider serviceProvider)
        {
            Add(new CommandLabelSearchGetParameters(serviceProvider));
            Add(new CommandLabelSearchSetParameters(serviceProvider));
            Add(new CommandLabelSearchEnable(serviceProvider));
            Add(new CommandLabelSearchFindCurrentTextLabel(serviceProvider));
        }

        /// <summary>
        /// Gets the arguments: the words after the command name.
        /// For example, <c>ShowMessageBox "Label saved" Warning</c> gives "Label saved" and "Warning".
        /// </summary>
        public static string[] GetArguments(string commandText)
        {
            return SplitCommandText(commandText).Skip(1).ToArray();
        }

        public static string GetFirstArgument(string commandText)
        {
            return GetArguments(commandText).FirstOrDefault();
        }

        /// <summary>
        /// Splits the text at white space outside double quotes; the quotes themselves are dropped,
        /// so "" gives an empty word.
        /// </summary>
        private static List<string> SplitCommandText(string commandText)
        {
            var words = new List<string>();
            if (commandText == null)
            {
                return words;
            }

            var word = new StringBuilder();
            bool inWord = false;
            bool inQuotes = false;

            foreach (char c in commandText)
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    inWord = true;
                }
                else if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (inWord)
                    {
                        words.Add(word.ToString());
                        word.Clear();
                        inWord = false;
                    }
                }
                else
                {
                    word.Append(c);
                    inWord = true;
                }
            }

            if (inWord)
            {
                words.Add(word.ToString());
            }

            return words;
        }
    }
}
