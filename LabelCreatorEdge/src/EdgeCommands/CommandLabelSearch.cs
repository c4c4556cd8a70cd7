using LabelCreator.LabelCreatorServices;
using LabelCreator.Models;
using LabelCreator.Utils;
using LabelCreatorEdge.Utils;
using System;
using System.Collections.Generic;

namespace LabelCreatorEdge.EdgeCommands
{
    /// <summary>
    /// An abstract class that is base of commands to LabelCreatorEdge.
    /// </summary>
    internal abstract class CommandLabelSearch : ICommand
    {
        /// <summary>
        /// The label search manager class.
        /// </summary>
        protected readonly ILabelSearchService _labelSearchManager;

        /// <summary>
        /// Gets the name used when sending commands from electron.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public abstract string Name { get; }

        /// <summary>
        /// The execute method.
        /// </summary>
        /// <param name="command">The command to be executed.</param>
        public abstract void Execute(string command);

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandLabelSearch"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider</param>
        internal CommandLabelSearch(IServiceProvider serviceProvider)
        {
            // Throws when no ILabelSearchService is registered, so a missing service shows up when
            // the command is built, not when it runs.
            _labelSearchManager = serviceProvider.GetRequiredService<ILabelSearchService>();
        }
    }

    /// <summary>
    /// The class to get label search parameters.
    /// </summary>
    /// <seealso cref="CommandLabelSearch" />
    internal class CommandLabelSearchGetParameters : CommandLabelSearch
    {
        /// <summary>
        /// Gets the name used when sending commands from electron.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name
        {
            // The front end uses this name to pick the command.
            get { return "GetLabelSearchParameters"; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandLabelSearchGetParameters"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider</param>
        public CommandLabelSearchGetParameters(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        /// <summary>
        /// Gets the label search parameters.
        /// </summary>
        /// <param name="command">The command.</param>
        public override void Execute(string command)
        {
            LabelSearchParameters labelSearchParameters = _labelSearchManager.LabelSearchParameters;

            // Sends the current parameters in one message; the front end matches on
            // "GetLabelSearchParametersCallBack".
            EdgeMessages.SendMessageToElectron(new
            {
                message = "GetLabelSearchParametersCallBack",
                language = labelSearchParameters.Language,
                caseSensitive = labelSearchParameters.CaseSensitive,
                doNotSearchLabelId = labelSearchParameters.DoNotSearchLabelId,
                matchWholeWord = labelSearchParameters.MatchWholeWord,
                useRegexp = labelSearchParameters.UseRegexp
            });
        }
    }

    /// <summary>
    /// The class to set label search parameters.
    /// </summary>
    /// <seealso cref="CommandLabelSearch" />
    internal class CommandLabelSearchSetParameters : CommandLabelSearch
    {
        /// <summary>
        /// The IConfigurationStorageable interface
        /// </summary>
        private readonly IConfigurationStorageable _configurationable;

        /// <summary>
        /// Gets the name used when sending commands from electron.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name
        {
            get { return "SetLabelSearchParameters"; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandLabelSearchSetParameters" /> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider</param>
        public CommandLabelSearchSetParameters(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            _configurationable = serviceProvider.GetRequiredService<IConfigurationStorageable>();
        }

        /// <summary>
        /// Sets the label search parameters.
        /// </summary>
        /// <param name="command">The command.</param>
        public override void Execute(string command)
        {
            var parameterDictionary = new Dictionary<string, string>();
            // Takes arguments in "key=value" form; anything without exactly one '=' is skipped, so
            // values with '=' in them are dropped. A repeated key keeps its last value.
            foreach (var arg in Commands.GetArguments(command))
            {
                var parameterValueArray = arg.Split('=');
                if (parameterValueArray.Length == 2)
                {
                    parameterDictionary[parameterValueArray[0].Trim()] = parameterValueArray[1].Trim();
                }
            }

            // The order matters: parameters are applied first, then the search reruns with them,
            // then the settings are saved.
            _labelSearchManager.InitializeLabelSearchParametersFromDictionary(parameterDictionary);

            // Passes true here; the rerun command passes false.
            _labelSearchManager.FindCurrentTextLabel(true);

            _configurationable.SaveData();
        }
    }

    /// <summary>
    /// The class to enable/disable label search.
    /// </summary>
    internal class CommandLabelSearchEnable : CommandLabelSearch
    {
        private readonly ILabelCreatorModel labelCreatorModel;
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandLabelSearchEnable"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider</param>
        public CommandLabelSearchEnable(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            labelCreatorModel = serviceProvider.GetRequiredService<ILabelCreatorModel>();
        }

        /// <summary>
        /// Gets the name used when sending commands from electron.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name
        {
            get { return "EnableLabelSearch"; }
        }

        /// <summary>
        /// Sets whether label search is enabled.
        /// </summary>
        /// <param name="command">If "1", label search is enabled.</param>
        public override void Execute(string command)
        {
            // Only the argument "1" turns search on; any other or missing argument turns it off.
            _labelSearchManager.LabelSearchEnabled = "1".Equals(Commands.GetFirstArgument(command));
            if (!_labelSearchManager.LabelSearchEnabled)
            {
                // With search off, the label prefix goes back to the label file id.
                labelCreatorModel.LabelPrefix = labelCreatorModel.LabelFileId;
            }
        }
    }

    /// <summary>
    /// The class to execute a command.
    /// </summary>
    internal class CommandAction : ICommand
    {
        /// <summary>
        /// The delegate run by Execute with the raw command text.
        /// </summary>
        private readonly Action<string> action;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Executes the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        public void Execute(string command)
        {
            action(command);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandAction" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="action">The action.</param>
        /// <exception cref="System.ArgumentNullException">
        /// name
        /// or
        /// action
        /// </exception>
        internal CommandAction(string name, Action<string> action)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            this.action = action ?? throw new ArgumentNullException(nameof(action));
        }
    }

    /// <summary>
    /// Reruns the label search for the current text label so the shown label follows the selection.
    /// </summary>
    internal class CommandLabelSearchFindCurrentTextLabel : CommandLabelSearch
    {
        public override string Name
        {
            get { return "FindCurrentTextLabel"; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandLabelSearchFindCurrentTextLabel"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider</param>
        public CommandLabelSearchFindCurrentTextLabel(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        /// <summary>
        /// Runs the label search for the current text label.
        /// </summary>
        /// <param name="command"></param>
        public override void Execute(string command)
        {
            // Run label search to show proper label if a different one is selected
            _labelSearchManager.FindCurrentTextLabel(false);
        }
    }
}
