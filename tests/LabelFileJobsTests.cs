/*
 * Drives the label-file side of the host through HostSession.Run, which takes command lines and
 * returns the printed callback and result lines that each test then matches by prefix. The
 * constructor writes the label files into a new temp folder, points the parameters at it and
 * clears the text box. Dispose unloads the label file, sends the saved parameters back and deletes
 * the folder. Search and Found turn a list of search steps into commands and read the search
 * messages back as a short sequence of label lines and separators. LabelsFile and SetParameters
 * build the file path and the SetParameters command the tests use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using LabelCreator.Utils;
using Xunit;

namespace LabelCreator.Tests
{
    /// <summary>
    /// Metadata, label files, saving and picking labels, and label search. Each test
    /// gets a fresh metadata folder (package V2Pkg, model V2Model, label file VTF in en-US and de);
    /// Dispose unloads the label file and puts the parameters back.
    /// </summary>
    public class LabelFileJobsTests : IDisposable
    {
        /// <summary>
        /// A line that starts with " ;" carries the description of the label above it. So VTF11 has
        /// the text "Customer account" and the description "Account of the customer", while VTF12
        /// has no description.
        /// </summary>
        private const string EnglishLabels = "VTF11=Customer account\n ;Account of the customer\nVTF12=Sales order\n";
        /// <summary>
        /// Each instance gets its own folder, with the Guid in "N" form adding 32 hex digits and no
        /// hyphens, so no two tests share label files.
        /// </summary>
        private readonly string metadata = Path.Combine(Path.GetTempPath(), "v2-metadata-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The parameters as they were before the test, for Dispose to send back.
        /// </summary>
        private readonly Dictionary<string, object> originalParameters;

        public LabelFileJobsTests()
        {
            // The number 14 is passed on as the model's layer, which GetMetadata reports back as
            // "Layer":14. The German file has no description lines.
            HostSession.WriteLabelFiles(metadata, "V2Pkg", "V2Model", 14, "VTF", ("en-US", EnglishLabels), ("de", "VTF11=Kundenkonto\nVTF12=Auftrag\n"));
            originalParameters = (Dictionary<string, object>)HostSession.Run("GetParameters {}").Result("GetParameters");
            // The text box is emptied so that a text left from an earlier run does not go into the
            // first save.
            HostSession.Run(SetParameters(metadata, "LabelIdGeneratorAuto"), "SetText {\"Id\":\"text\",\"Text\":\"\"}");
        }

        public void Dispose()
        {
            // The label file is unloaded first, while the parameters still point at this test's
            // folder, and only then are the original path and generator sent back.
            HostSession.Run("SetText {\"Id\":\"labelFile\",\"Text\":\"\"}",
                SetParameters((string)originalParameters["PathToMetadata"], (string)originalParameters["LabelIdGeneratorName"]));
            // Deleted last, after the host has been pointed away from the folder.
            Directory.Delete(metadata, true);
        }

        [Fact]
        public void SetParametersAndLabelFileLoadEveryLanguage()
        {
            // The history list is read before any label file is chosen, so it shows what
            // SetParameters found in the folder.
            var printed = HostSession.Run("GetDropDownList \"labelFile-history-list-box\"", "SetText {\"Id\":\"labelFile\",\"Text\":\"VTF\"}",
                "GetDropDownList \"labelSearchLanguage-list-box\"", "SendCommand \"GetCurrentLabelFileInfo\"", "SendCommand \"GetMetadata\"");

            Assert.Equal("GetDropDownList -> [\"VTF\"]", printed.Lines("GetDropDownList -> ")[0]);
            var loaded = printed.Lines("labelFileLoadedCallback: ");
            // There is one load callback per language file, here de and en-US.
            Assert.Equal(2, loaded.Count);
            Assert.All(loaded, n => Assert.Contains("\"ModelName\":\"V2Model\",\"Layer\":\"USR\"", n));
            // German entries have no Description, so only the text is matched.
            Assert.Single(loaded, n => n.Contains("{\"LabelId\":\"VTF11\",\"Text\":\"Kundenkonto\""));
            Assert.Single(loaded, n => n.Contains("{\"LabelId\":\"VTF11\",\"Text\":\"Customer account\",\"Description\":\"Account of the customer\""));
            Assert.Equal(2, printed.Lines("addLabelToolbarButtonCallback: ").Count);
            Assert.Contains(printed, n => n.Contains("\"messageType\":\"SetLanguageButtonText\",\"id\":\"text-lang\""));
            var languages = printed.Lines("GetDropDownList -> ")[1];
            Assert.Contains("\"de\"", languages);
            Assert.Contains("\"en-US\"", languages);
            // LabelsCount is 2, for VTF11 and VTF12, and IsLastLabelSerial is true with VTF12 as
            // the last id.
            Assert.Contains(printed, n => n.Contains("\"GetCurrentLabelFileInfo\",\"info\":{\"IsLastLabelSerial\":true,\"LabelFileId\":\"VTF\",\"LabelsCount\":2"));
            var tree = Assert.Single(printed, n => n.Contains("\"messageType\":\"GetMetadata\""));
            // Metadata is null, while the package list carries the model with the layer written by
            // the constructor.
            Assert.Contains("\"Metadata\":null,\"Models\":[{\"PackageName\":\"V2Pkg\",\"ModelInfo\":{\"Name\":\"V2Model\",\"Layer\":14}", tree);
            Assert.Contains("\"LabelContentFileName\":\"VTF.de.label.txt\",\"LabelFileId\":\"VTF\",\"Language\":\"de\"", tree);
        }

        [Fact]
        public void MissingMetadataFolderIsReportedAndEmptiesTheList()
        {
            // A path inside the temp folder that is never created.
            var missing = Path.Combine(metadata, "missing");
            var printed = HostSession.Run(SetParameters(missing, "LabelIdGeneratorAuto"), "GetDropDownList \"labelFile-history-list-box\"");

            Assert.Contains(printed, n => n.StartsWith("showMessageCallback: ") && n.Contains(missing) && n.Contains("does not exist"));
            // With the folder missing, the list of label files comes back empty rather than left
            // as it was.
            Assert.Contains("GetDropDownList -> []", printed);
        }

        [Fact]
        public void SaveLabelAddsNextSerialIdWithDescriptionAndReportsItExists()
        {
            var printed = HostSession.Run("SetText {\"Id\":\"labelFile\",\"Text\":\"VTF\"}", "SetText {\"Id\":\"text\",\"Text\":\"Customer name\"}",
                "SetText {\"Id\":\"description\",\"Text\":\"Name of the customer\"}", "SaveLabel {}");

            // With VTF11 and VTF12 present, the auto generator gives 12 + 1 = VTF13, shown with a
            // leading @ as the label name.
            Assert.Contains(printed, n => n.StartsWith("textControlsCallBack: {\"Id\":\"labelName\"") && n.Contains("\"Text\":\"@VTF13\""));
            Assert.Contains("SaveLabel -> \"Ok\"", printed);
            Assert.Equal(EnglishLabels + "@VTF13=Customer name\n ;Name of the customer\n", File.ReadAllText(LabelsFile("en-US")));
            // The German file gets the English text too, appended after its own entries with the
            // same id and description line.
            Assert.Equal("VTF11=Kundenkonto\nVTF12=Auftrag\n@VTF13=Customer name\n ;Name of the customer\n", File.ReadAllText(LabelsFile("de")));
            // Once the label is saved, both the id and the text exist in the file, so the last
            // report for each icon is true.
            Assert.Equal("showExclamationIconLabelCallback: true", printed.Lines("showExclamationIconLabelCallback: ").Last());
            Assert.Equal("showExclamationIconTextCallback: true", printed.Lines("showExclamationIconTextCallback: ").Last());

            // A new text gives a new serial id, which does not exist yet.
            printed = HostSession.Run("SetText {\"Id\":\"text\",\"Text\":\"Customer name!\"}");
            Assert.Contains("showExclamationIconLabelCallback: false", printed);
            Assert.Contains("showExclamationIconTextCallback: false", printed);
        }

        [Fact]
        public void SaveLabelAgainWithSameCamelCaseIdUpdatesItInPlace()
        {
            // The camel-case generator builds the id CustomerName from the text.
            HostSession.Run(SetParameters(metadata, "LabelIdGeneratorFromText"), "SetText {\"Id\":\"labelFile\",\"Text\":\"VTF\"}",
                "SetText {\"Id\":\"text\",\"Text\":\"Customer name\"}", "SetText {\"Id\":\"description\",\"Text\":\"First\"}", "SaveLabel {}");
            // "Customer name!" still gives CustomerName, so the second save meets an id that is
            // already in the file.
            var printed = HostSession.Run("SetText {\"Id\":\"text\",\"Text\":\"Customer name!\"}", "SetText {\"Id\":\"description\",\"Text\":\"Second\"}", "SaveLabel {}");

            Assert.Contains("SaveLabel -> \"Ok\"", printed);
            // The entry is rewritten where it was, with the new text and description, and no
            // second CustomerName line is appended.
            Assert.Equal(EnglishLabels + "CustomerName=Customer name!\n ;Second\n", File.ReadAllText(LabelsFile("en-US")));
            Assert.Equal("VTF11=Kundenkonto\nVTF12=Auftrag\nCustomerName=Customer name!\n ;Second\n", File.ReadAllText(LabelsFile("de")));
        }

        [Fact]
        public void SelectLabelFillsTextIdDescriptionAndEachLanguageText()
        {
            // Adds an extra text editor next to the main text box; its id is known only from the
            // reply.
            var printed = HostSession.Run("SetText {\"Id\":\"labelFile\",\"Text\":\"VTF\"}", "SendCommand \"AddLabelTextEditor text\"");
            var added = Assert.Single(printed, n => n.Contains("\"messageType\":\"AddLabelTextEditor\""));
            // The value starts 10 characters after the index of "editId":", which is the length of
            // that key with its quotes and colon. Trimming quotes and braces then cuts off the end
            // of the JSON, so ..."editId":"x1"} gives x1.
            var editId = added.Substring(added.IndexOf("\"editId\":\"") + 10).TrimEnd('"', '}');
            try
            {
                // The editor is set to en-US before the label is selected, so selecting fills it
                // with the English text of VTF11.
                printed = HostSession.Run($"SendCommand \"AddTextControlLanguage {editId} en-US\"",
                    "SelectLabel {\"labelStr\":\"VTF11=Customer account\",\"labelDescription\":\"Account of the customer\",\"labelPrefix\":\"VTF\",\"selectDescription\":false,\"searchLabel\":false}",
                    "GetState {}");

                Assert.Contains("SelectLabel -> \"Ok\"", printed);
                var state = printed.Lines("GetState -> ").Single();
                // The main text box shows the German text of VTF11.
                Assert.Contains("{\"Id\":\"text\",\"Callback\":\"function \\u003cCallback\\u003eb__0\",\"ControlText\":\"Kundenkonto\"", state);
                // The added en-US editor shows the English text of the same label.
                Assert.Contains($"{{\"Id\":\"{editId}\",\"Callback\":\"function \\u003cCallback\\u003eb__0\",\"ControlText\":\"Customer account\"", state);
                // The label name takes the @ form, and the label line holds the German text.
                Assert.Contains("\"ControlText\":\"@VTF11\"", state);
                Assert.Contains("\"ControlText\":\"VTF11=Kundenkonto\"", state);
                Assert.Contains("{\"Id\":\"description\",\"Callback\":\"function \\u003cCallback\\u003eb__0\",\"ControlText\":\"Account of the customer\"", state);
            }
            finally
            {
                // Removed in finally so that a leftover editor cannot change the GetState output
                // of later tests.
                HostSession.Run($"SendCommand \"RemoveLabelTextEditor {editId}\"");
            }
        }

        [Fact]
        public void LabelSearchPlainCaseSensitiveAndRegexReportMatches()
        {
            // Runs three rounds. The first searches "customer" in any case, the second searches
            // the same text with case sensitivity on, and the third uses a regular expression
            // anchored at "Sales" and at a final "r".
            var printed = Search("CaseSensitive=False", "customer", "CaseSensitive=True", null, "CaseSensitive=False UseRegexp=True", "^Sales.*r$");

            // Each round yields separators for cleared results, followed by any label lines found.
            // The regex round finds VTF12 "Sales order".
            Assert.Equal(new[] { "|", "|", "VTF11=Customer account", "|", "|", "VTF11=Customer account", "|", "VTF12=Sales order" }, Found(printed));
        }

        [Fact]
        public void WholeWordSearchReportsNearestLabelsAndLabelIdsUnlessDisabled()
        {
            // Runs four rounds: "Sales ordr" with whole words, the id "VTF12", the same id with id
            // search turned off, and an empty text.
            var printed = Search("MatchWholeWord=True", "Sales ordr", null, "VTF12", "DoNotSearchLabelId=True", null, null, "");

            // The misspelt "Sales ordr" still finds VTF12, and "VTF12" finds it by id. With
            // DoNotSearchLabelId set, or with an empty text, only separators come back.
            Assert.Equal(new[] { "|", "|", "VTF12=Sales order", "|", "VTF12=Sales order", "|", "|" }, Found(printed));
        }

        /// <summary>
        /// Loads VTF, turns the search on (synchronous, en-US) and runs pairs of (search parameters,
        /// text); a null skips that step. Restores the search settings afterwards.
        /// </summary>
        private static List<string> Search(params string[] steps)
        {
            // The timeout is saved and set to 0 so the search answers within the same call and its
            // messages land in the returned lines.
            var timeout = LabelSearch.searchTimeout;
            LabelSearch.searchTimeout = 0;
            try
            {
                // Every run starts from the same search settings, whatever an earlier test left
                // behind.
                HostSession.Run("SetText {\"Id\":\"labelFile\",\"Text\":\"VTF\"}", "SendCommand \"EnableLabelSearch 1\"",
                    "SendCommand \"SetLabelSearchParameters Language=en-US CaseSensitive=False DoNotSearchLabelId=False MatchWholeWord=False UseRegexp=False\"");
                var lines = new List<string>();
                // Steps are read in pairs, parameters at even indexes and text at odd ones. With
                // an odd count, the last parameters go without a text.
                for (int i = 0; i < steps.Length; i += 2)
                {
                    if (steps[i] != null)
                    {
                        lines.Add("SendCommand \"SetLabelSearchParameters " + steps[i] + "\"");
                    }

                    if (i + 1 < steps.Length && steps[i + 1] != null)
                    {
                        // HostSession.Json quotes and escapes the text, so an empty string goes
                        // out as an empty JSON string.
                        lines.Add("SetText {\"Id\":\"text\",\"Text\":" + HostSession.Json(steps[i + 1]) + "}");
                    }
                }

                // All steps go in one Run, so the printed lines keep the order of the steps.
                return HostSession.Run(lines.ToArray());
            }
            finally
            {
                // Runs even when an assertion fails, so search is switched off and the timeout
                // restored for other tests.
                HostSession.Run("SendCommand \"SetLabelSearchParameters Language=en-us CaseSensitive=False DoNotSearchLabelId=False MatchWholeWord=False UseRegexp=False\"",
                    "SendCommand \"EnableLabelSearch 0\"");
                LabelSearch.searchTimeout = timeout;
            }
        }

        /// <summary>The label lines found, with "|" for each ClearSearchResults.</summary>
        private static string[] Found(List<string> printed)
        {
            // Keeps only lines that mention SearchResults, strips the fixed "messageCallBack: "
            // prefix and parses the rest as a JSON object.
            var search = printed.Where(n => n.Contains("SearchResults")).Select(n =>
                (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(n.Substring("messageCallBack: ".Length)));
            // A ClearSearchResults message becomes "|", and any other message gives its labelLine.
            return search.Select(n => (string)n["messageType"] == "ClearSearchResults" ? "|" : (string)n["labelLine"]).ToArray();
        }

        private string LabelsFile(string language)
        {
            // The path runs package, model, AxLabelFile, LabelResources, then the language folder
            // and VTF.<language>.label.txt, for example .../de/VTF.de.label.txt.
            return Path.Combine(metadata, "V2Pkg", "V2Model", "AxLabelFile", "LabelResources", language, "VTF." + language + ".label.txt");
        }

        private string SetParameters(string pathToMetadata, string generator)
        {
            // Starts from a copy of the saved parameters so every other setting stays as it was.
            var parameters = new Dictionary<string, object>(originalParameters)
            {
                ["PathToMetadata"] = pathToMetadata,
                ["LabelIdGeneratorName"] = generator,
                ["ReplaceCharsTableFileNames"] = originalParameters["ReplaceCharsTableFileNames"] ?? new object[0],
                ["IgnoredWordsTableFileNames"] = originalParameters["IgnoredWordsTableFileNames"] ?? new object[0]
            };
            // The dictionary is serialized as the JSON argument of the command; a null table list
            // goes out as an empty array.
            return "SetParameters " + new JavaScriptSerializer().Serialize(parameters);
        }
    }
}
