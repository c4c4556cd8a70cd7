/*
 * Puts a toolbar button on screen that opens the label file in an external editor. It also
 * registers the command that button runs. The view model, built from the label file, supplies the
 * label name, button text and icon bytes. The label name is built into one command string, which
 * both the button payload and the commands registry use. Remove looks up that same string, so it
 * matches what Add registered.
 */
using System;
using System.Threading.Tasks;
using LabelCreator.D365;
using LabelCreatorEdge.EdgeCommands;
using LabelCreatorEdge.ViewModels;

namespace LabelCreatorEdge.Views
{
    /// <summary>
    /// Provides commandline interface to check out and open the label file in an external editor
    /// </summary>
    public class ExternalLabelEditorView
    {
        /// <summary>
        /// Must not be null; the constructor throws ArgumentNullException otherwise.
        /// </summary>
        private readonly ICommands commands;
        private ExternalLabelEditorViewModel ExternalLabelEditorViewModel { get; }

        public ExternalLabelEditorView(ICommands commands, LabelFile labelFile)
        {
            this.commands = commands ?? throw new ArgumentNullException(nameof(commands));
            this.ExternalLabelEditorViewModel = new ExternalLabelEditorViewModel(labelFile);
        }

        public void RemoveExternalLabelEditButton()
        {
            this.commands.Remove(this.CommandString);
        }

        public void AddExternalLabelEditButton(Func<object, Task<object>> addLabelToolbarButtonCallback)
        {
            string commandString = this.CommandString;

            // Generate the string for image
            string toolbarImageString;
            // Null icon bytes make the length null, so the comparison is false and the image falls
            // back to an empty string.
            if (this.ExternalLabelEditorViewModel.EditLabelCommandLineIconBytes?.Length > 0)
            {
                toolbarImageString = $"data:image/png;base64, {Convert.ToBase64String(ExternalLabelEditorViewModel.EditLabelCommandLineIconBytes)}";
            }
            else
            {
                toolbarImageString = string.Empty;
            }

            // A null callback skips the button, but the command is still registered below. The
            // returned task is not awaited.
            addLabelToolbarButtonCallback?.Invoke(new
            {
                labelId = this.ExternalLabelEditorViewModel.LabelName,
                nameOrMnemonic = this.ExternalLabelEditorViewModel.GetExternalEditButtonText(),
                command = this.CommandString,
                image = toolbarImageString,
                keyboardShortcut = string.Empty
            });

            this.commands.Add(
                commandString,
                this.editLabelFileButton_Click
            );
        }

        /// <summary>
        /// For label name "MyLabels" this yields "StartExternalLabelEditorMyLabels".
        /// </summary>
        private string CommandString => $"StartExternalLabelEditor{this.ExternalLabelEditorViewModel.LabelName}";

        /// <summary>
        /// The command argument is ignored.
        /// </summary>
        private void editLabelFileButton_Click(string command) => this.ExternalLabelEditorViewModel.StartExternalLabelEditor();
    }
}
