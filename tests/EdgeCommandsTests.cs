/*
 * Checks the edge commands by feeding text lines to the example host and matching the lines it
 * prints, picked out by their callback or result prefix. Tests that use HostSession share one
 * in-process host and its settings file, so LoadedLabelFile and the finally block undo what they
 * change. RunOwnHost starts a separate process when a test needs its own AppSettings or a start
 * from a saved settings file. The last two tests call Commands and EdgeControlsIds directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using LabelCreatorEdge.EdgeCommands;
using LabelCreatorEdge.Utils;
using Xunit;

namespace LabelCreator.Tests
{
    /// <summary>
    /// Commands through SendCommand: language editors, client parameters, information and the
    /// external label editor.
    /// </summary>
    public class EdgeCommandsTests
    {
        /// <summary>
        /// Wraps the text as a JSON string argument of SendCommand; for example, "ShowMessageBox
        /// Hello" becomes SendCommand "ShowMessageBox Hello".
        /// </summary>
        private static string Command(string text) => "SendCommand " + HostSession.Json(text);

        [Fact]
        public void SendCommandShowsMessagesAndRejectsUnknownCommandLeavingState()
        {
            HostSession.Run("SetText {\"Id\":\"text\",\"Text\":\"Order date\"}");
            // State is captured first, so the test can show that the failing command leaves it
            // unchanged.
            var before = HostSession.Run("GetState {}").Lines("GetState -> ");

            var printed = HostSession.Run(Command("ShowMessageBox \"Label saved\" Warning"), Command("ShowMessageBox Hello"),
                Command("NoSuchCommand \"a b\""), "GetState {}");

            var messages = printed.Lines("showMessageCallback: ");
            // The Warning argument gives type 2. A message with no type argument gets 3. The error
            // of the unknown command comes back as type 1, with its whole command text, quotes
            // included.
            Assert.Equal("showMessageCallback: {\"type\":2,\"message\":\"Label saved\"}", messages[0]);
            Assert.Equal("showMessageCallback: {\"type\":3,\"message\":\"Hello\"}", messages[1]);
            Assert.Equal("showMessageCallback: {\"type\":1,\"message\":\"Unknown command: NoSuchCommand \\\"a b\\\"\"}", messages[2]);
            // Each SendCommand prints one result line, so index 2 is the unknown command's result,
            // the same error text as the message.
            Assert.Equal("SendCommand -> \"Unknown command: NoSuchCommand \\\"a b\\\"\"", printed.Lines("SendCommand -> ")[2]);
            Assert.Equal(before, printed.Lines("GetState -> "));
        }

        [Fact]
        public void ClientParameterIsKeptAcrossCloseAndLoad()
        {
            // Close and Load between setting and reading show that the value outlives a reload;
            // the quotes keep "dark blue" one argument.
            var printed = HostSession.Run(Command("SetClientParameter theme \"dark blue\""), "Close {}", "Load {}",
                Command("GetClientParameter theme"), Command("GetClientParameter neverSetName"));

            var values = printed.Lines("messageCallBack: ");
            Assert.Contains("messageCallBack: {\"messageType\":\"GetClientParameter\",\"name\":\"theme\",\"value\":\"dark blue\"}", values);
            // A name never set is answered with an empty string value, not an error.
            Assert.Contains("messageCallBack: {\"messageType\":\"GetClientParameter\",\"name\":\"neverSetName\",\"value\":\"\"}", values);
            // Close has written the value into the settings file.
            Assert.Contains("dark blue", File.ReadAllText(HostSession.SettingsFile));
        }

        [Fact]
        public void InformationAnswersWithCurrentValues()
        {
            using (var labels = new LoadedLabelFile())
            {
                var printed = HostSession.Run("GetVersionString {}", "GetState {}", Command("GetMetadata"), Command("GetPathToMetadata"),
                    Command("GetCurrentLabelFileInfo"));

                Assert.StartsWith("GetVersionString -> \"Build: ", Assert.Single(printed.Lines("GetVersionString -> ")));
                Assert.Contains("{\"Id\":\"labelFile\"", printed.Lines("GetState -> ").Single());
                Assert.Contains("\"ControlText\":\"ABC\"", printed.Lines("GetState -> ").Single());
                var messages = printed.Lines("messageCallBack: ");
                // The package path is the metadata folder plus Pkg, as WriteLabelFiles laid it
                // out.
                Assert.Contains("\"messageType\":\"GetMetadata\",\"metadata\":{\"Packages\":[{\"PathToPackage\":" + HostSession.Json(Path.Combine(labels.Metadata, "Pkg")), messages[0]);
                Assert.Contains("{\"Name\":\"ABC_de\",\"LabelContentFileName\":\"ABC.de.label.txt\",\"LabelFileId\":\"ABC\",\"Language\":\"de\"}", messages[0]);
                Assert.Equal("messageCallBack: {\"messageType\":\"GetPathToMetadata\",\"pathToMetadata\":" + HostSession.Json(labels.Metadata) + "}", messages[1]);
                // LabelsCount is 1 for the single CustomerName label, and layer 8 from the
                // descriptor is reported as BUS.
                Assert.Equal("messageCallBack: {\"messageType\":\"GetCurrentLabelFileInfo\",\"info\":{\"IsLastLabelSerial\":false,\"LabelFileId\":\"ABC\",\"LabelsCount\":1,"
                    + "\"PathToMetadata\":" + HostSession.Json(labels.Metadata) + ",\"ModelName\":\"Mdl\",\"Layer\":\"BUS\"}}", messages[2]);
            }
        }

        [Fact]
        public void LabelTextEditorTakesLanguageAndComesBackAfterCloseAndLoad()
        {
            using (new LoadedLabelFile())
            {
                var added = HostSession.Run("SetText {\"Id\":\"text\",\"Text\":\"Customer name\"}", Command("AddLabelTextEditor"));
                var message = Assert.Single(added.Lines("messageCallBack: {\"messageType\":\"AddLabelTextEditor\""));
                // The id is the last quoted value of the message. For a message ending
                // "editId":"text1"}, splitting at quotes ends with "text1" and "}". Reversed,
                // skipping "}" leaves "text1".
                var editId = message.Split('"').Reverse().Skip(1).First();
                // The finally block removes the editor even when an assertion fails, so later
                // tests on the shared host see no extra editor.
                try
                {
                    var printed = HostSession.Run(Command($"AddTextControlLanguage {editId} de"), $"GetDropDownList {HostSession.Json(editId)}");
                    Assert.Contains($"messageCallBack: {{\"messageType\":\"SetLanguageButtonText\",\"id\":\"{editId}-lang\",\"value\":\"de\"}}", printed);
                    // Adding de to the editor leaves the default control's language button at
                    // en-US.
                    Assert.Contains("messageCallBack: {\"messageType\":\"SetLanguageButtonText\",\"id\":\"text-lang\",\"value\":\"en-US\"}", printed);
                    Assert.Contains($"textControlsCallBack: {{\"Id\":\"{editId}\",", printed.Last(n => n.Contains($"\"Id\":\"{editId}\"")));
                    // In de, the editor shows Kundenname, the de text of the label the default
                    // control holds in en-US.
                    Assert.Contains("\"ControlText\":\"Kundenname\"", printed.Last(n => n.Contains($"\"Id\":\"{editId}\"")));
                    // Both languages of ABC are listed, with only the editor's de selected.
                    Assert.Equal("GetDropDownList -> [{\"selected\":true,\"text\":\"de\"},{\"selected\":false,\"text\":\"en-US\"}]", printed.Lines("GetDropDownList -> ").Single());

                    // The settings that Close writes are loaded by a new host, as at the next start.
                    HostSession.Run($"SetText {{\"Id\":\"{editId}\",\"Text\":\"Kunde\"}}", "Close {}");
                    // A separate host with a copy of the saved settings file stands in for the
                    // next start, without the shared host's state in memory.
                    printed = RunOwnHost(null, HostSession.SettingsFile, "Load {}", "GetState {}");
                    // On restore the editor is announced with prevEditId null, under the same id
                    // it had before.
                    Assert.Contains($"messageCallBack: {{\"messageType\":\"AddLabelTextEditor\",\"prevEditId\":null,\"editId\":\"{editId}\"}}", printed);
                    Assert.Contains($"messageCallBack: {{\"messageType\":\"SetLanguageButtonText\",\"id\":\"{editId}-lang\",\"value\":\"de\"}}", printed);
                    // The text set just before Close, Kunde, comes back after the restart.
                    Assert.Contains($"{{\"Id\":\"{editId}\",\"Callback\":\"function \\u003cCallback\\u003eb__0\",\"ControlText\":\"Kunde\"", printed.Lines("GetState -> ").Single());

                    printed = HostSession.Run(Command($"RemoveTextControlLanguage {editId} de"), "GetDropDownList \"text\"");
                    Assert.Contains("messageCallBack: {\"messageType\":\"SetLanguageButtonText\",\"id\":\"text-lang\",\"value\":\"*\"}", printed);
                    // With de removed from the editor, the default button shows "*" and its list
                    // marks both languages selected.
                    Assert.Equal("GetDropDownList -> [{\"selected\":true,\"text\":\"de\"},{\"selected\":true,\"text\":\"en-US\"}]", printed.Lines("GetDropDownList -> ").Single());

                    // The editor id is matched without regard to case.
                    printed = HostSession.Run(Command($"AddTextControlLanguage {editId.ToUpperInvariant()} de"), Command($"RemoveLabelTextEditor {editId}"),
                        "GetDropDownList \"text\"", $"GetDropDownList {HostSession.Json(editId)}");
                    Assert.Contains($"messageCallBack: {{\"messageType\":\"RemoveLabelTextEditor\",\"editId\":\"{editId}\"}}", printed);
                    // After the editor is removed, its drop-down list is null while the default
                    // control's list stays as it was.
                    Assert.Equal(new[] { "GetDropDownList -> [{\"selected\":true,\"text\":\"de\"},{\"selected\":true,\"text\":\"en-US\"}]", "GetDropDownList -> null" },
                        printed.Lines("GetDropDownList -> "));
                }
                finally
                {
                    // Removing the editor ends the test with the shared host as it was found.
                    HostSession.Run(Command($"RemoveLabelTextEditor {editId}"));
                }
            }
        }

        [Fact]
        public void ExternalEditorStartsConfiguredProgramWithLabelFilePath()
        {
            using (var labels = new LoadedLabelFile())
            {
                var log = Path.Combine(labels.Metadata, "args.txt");
                var program = Path.Combine(labels.Metadata, "editor.sh");
                // The script appends every argument it gets to the log, so the log shows exactly
                // what the view model passed.
                File.WriteAllText(program, $"#!/bin/sh\necho \"$@\" >> '{log}'\n");
                // Without shell execution the script can only be started once it is executable.
                Process.Start("chmod", $"+x \"{program}\"").WaitForExit();
                var parameters = "SetParameters " + LoadedLabelFile.WithPath(labels.OldParameters, labels.Metadata, new string[0]);
                // The command is sent once with ABC selected, and again after the selection is
                // cleared.
                var script = new[] { "Load {}", parameters, "SetText {\"Id\":\"labelFile\",\"Text\":\"ABC\"}", Command("StartExternalLabelEditorABC_de"),
                    "SetText {\"Id\":\"labelFile\",\"Text\":\"\"}", Command("StartExternalLabelEditorABC_de") };

                var printed = RunOwnHost(program, null, script);
                var buttons = printed.Lines("addLabelToolbarButtonCallback: ");
                // With a program configured, the button gets a PNG data URL icon, and its command
                // is StartExternalLabelEditor followed by the label id.
                Assert.Contains("\"command\":\"StartExternalLabelEditorABC_de\",\"image\":\"data:image/png;base64, ", buttons.First(n => n.Contains("\"labelId\":\"ABC_de\"")));
                Assert.Equal(2, buttons.Count);
                // After the selection is cleared, the same command is unknown: the command does
                // not outlast the selected file.
                Assert.Equal(new[] { "SendCommand -> \"Ok\"", "SendCommand -> \"Unknown command: StartExternalLabelEditorABC_de\"" }, printed.Lines("SendCommand -> "));
                var labelFile = Path.Combine(labels.Metadata, "Pkg", "Mdl", "AxLabelFile", "LabelResources", "de", "ABC.de.label.txt");
                // The program got the full path of the de label content file as one argument,
                // despite the quotes added around it.
                Assert.Equal(labelFile, File.ReadAllText(log).Trim());

                // With no program configured the button has no icon and the file goes to the system's
                // default program (none is installed on a bare machine, so only the icon is checked).
                printed = RunOwnHost(null, null, script.Take(3).ToArray());
                // With no program configured, the icon bytes are null and every button's image is
                // empty.
                Assert.All(printed.Lines("addLabelToolbarButtonCallback: "), n => Assert.Contains("\"image\":\"\"", n));
            }
        }

        [Fact]
        public void CommandsSplitQuotedArgumentsReplaceAndRemove()
        {
            // The double space yields no empty word, while the quoted "" yields one.
            Assert.Equal(new[] { "Label saved", "Warning", "" }, Commands.GetArguments("ShowMessageBox  \"Label saved\" Warning \"\""));
            Assert.Equal("a b", Commands.GetFirstArgument("X \"a b\" c"));
            // A command name alone has no arguments, so the first argument is null.
            Assert.Null(Commands.GetFirstArgument("X"));

            var commands = new Commands();
            var ran = new List<string>();
            commands.Add("Run", text => ran.Add("first " + text));
            commands.Add("Run", text => ran.Add("second " + text));
            commands.Execute("Run 1");
            // The second Add replaced the first, and the action got the whole text "Run 1", name
            // included.
            Assert.Equal(new[] { "second Run 1" }, ran);
            commands.Remove("Run");
            Assert.Throws<ArgumentException>(() => commands.Execute("Run 2"));
            // Empty text splits into no words, so there is no name and the command counts as
            // unknown.
            Assert.Throws<ArgumentException>(() => commands.Execute(""));
        }

        [Fact]
        public void LanguageButtonIdsMapBothWays()
        {
            Assert.Equal("text1-lang", EdgeControlsIds.TextLanguageButtonId(EdgeControlsIds.TextLanguageEditId(1)));
            Assert.Equal("text-lang", EdgeControlsIds.DefaultLanguageButtonId());
            Assert.Equal("text1", EdgeControlsIds.TextIdFromLanguageButtonId("text1-lang"));
            // "text-lang-empty" does not end with -lang; "-lang" is nothing but the suffix, so
            // neither yields a control id.
            Assert.Null(EdgeControlsIds.TextIdFromLanguageButtonId("text-lang-empty"));
            Assert.Null(EdgeControlsIds.TextIdFromLanguageButtonId("-lang"));
            Assert.Null(EdgeControlsIds.TextIdFromLanguageButtonId("text"));
        }

        // AppSettings cannot be changed at run time (Mono builds a new read-only copy on each read), so
        // the example host runs as its own process from a copy with its own ExampleHost.exe.config.
        private static List<string> RunOwnHost(string editLabelCommandLine, string settingsFile, params string[] lines)
        {
            // Each run gets a fresh folder, so separate hosts never share settings or files.
            var folder = Path.Combine(Path.GetTempPath(), "v3-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "data", "AxLabelCreator"));
            if (settingsFile != null)
            {
                // The copy goes where the new host looks for its settings under XDG_DATA_HOME, so
                // it starts from what the shared host saved.
                File.Copy(settingsFile, Path.Combine(folder, "data", "AxLabelCreator", "LabelCreatorData.xml"));
            }

            var bin = Path.GetDirectoryName(new Uri(typeof(ExampleHost.Program).Assembly.CodeBase).LocalPath);
            // Copies of the host and its libraries sit beside the config file written below, so
            // only that file's settings apply.
            foreach (var file in new[] { "ExampleHost.exe", "LabelCreatorEdge.dll", "LabelCreatorLib.dll", "IgnoredWords.txt" })
            {
                File.Copy(Path.Combine(bin, file), Path.Combine(folder, file));
            }

            // With null, no appSettings element is written, so the host sees EditLabelCommandLine
            // as missing.
            var setting = editLabelCommandLine == null ? "" : $"<appSettings><add key=\"EditLabelCommandLine\" value=\"{editLabelCommandLine}\" /></appSettings>";
            File.WriteAllText(Path.Combine(folder, "ExampleHost.exe.config"), $"<?xml version=\"1.0\"?><configuration>{setting}</configuration>");
            var start = new ProcessStartInfo("mono", Path.Combine(folder, "ExampleHost.exe")) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(folder, "data");
            using (var process = Process.Start(start))
            {
                // Input is closed after all lines are written, so the host reaches the end of its
                // input; ReadToEnd then collects everything it printed.
                process.StandardInput.Write(string.Join("\n", lines) + "\n");
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The folder is deleted before returning, so later assertions can only use the
                // returned lines.
                Directory.Delete(folder, true);
                return output.Split('\n').ToList();
            }
        }

        /// <summary>
        /// A label file ABC in en-US and de (label CustomerName) in a new metadata folder, chosen
        /// through SetParameters and SetText; Dispose unloads it and restores the parameters.
        /// </summary>
        private sealed class LoadedLabelFile : IDisposable
        {
            /// <summary>
            /// The GetParameters result as JSON, kept so Dispose can put the metadata path back.
            /// </summary>
            public string OldParameters { get; }

            /// <summary>
            /// A fresh folder, so the label files never mix with those of another test.
            /// </summary>
            public string Metadata { get; } = Path.Combine(Path.GetTempPath(), "v3-metadata-" + Guid.NewGuid().ToString("N"));

            public List<string> Loaded { get; }

            public LoadedLabelFile()
            {
                // Descriptor of model Mdl at layer 8, plus label file ABC in en-US and de, each
                // holding the one label CustomerName.
                HostSession.WriteLabelFiles(Metadata, "Pkg", "Mdl", 8, "ABC", ("en-US", "CustomerName=Customer name\n"), ("de", "CustomerName=Kundenname\n"));
                // The printed prefix is cut off, leaving the bare JSON result.
                OldParameters = HostSession.Run("GetParameters {}").Lines("GetParameters -> ").Single().Substring("GetParameters -> ".Length);
                // The parameters are set before the SetText, so the host looks for ABC in the new
                // metadata folder.
                Loaded = HostSession.Run("SetParameters " + WithPath(OldParameters, Metadata, new string[0]), "SetText {\"Id\":\"labelFile\",\"Text\":\"ABC\"}");
            }

            public void Dispose()
            {
                var old = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(OldParameters);
                // The file is cleared before the old path returns. A null ignored-words list makes
                // WithPath keep the table stored in the old parameters.
                HostSession.Run("SetText {\"Id\":\"labelFile\",\"Text\":\"\"}", "SetParameters " + WithPath(OldParameters, (string)old["PathToMetadata"], null));
                Directory.Delete(Metadata, true);
            }

            // The ignored-words table is left out while the file is loaded, so label texts stay whole.
            public static string WithPath(string parameters, string path, string[] ignoredWords)
            {
                var values = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(parameters);
                values["PathToMetadata"] = path;
                // A null list keeps the stored value, while an empty array clears it.
                values["IgnoredWordsTableFileNames"] = ignoredWords ?? values["IgnoredWordsTableFileNames"];
                foreach (var name in new[] { "ReplaceCharsTableFileNames", "IgnoredWordsTableFileNames" })
                {
                    // The lists are never sent as null; a null read back becomes an empty array.
                    values[name] = values[name] ?? new string[0];
                }

                return new JavaScriptSerializer().Serialize(values);
            }
        }
    }
}
