/*
 * Drives text handling through the host with HostSession.Run. Results are read either from the
 * textControlsCallBack lines printed during a run or from GetState afterwards. WithParameters sets
 * a known baseline of parameters, lets the test change them, checks that SetParameters accepted
 * them and restores the saved set in finally. The tests cover the result controls built from typed
 * text, replace and ignore tables, history lists, writing and reloading settings, and the label id
 * generators.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Xunit;

namespace LabelCreator.Tests
{
    /// <summary>
    /// Start and close, typing, replace tables, history, settings and the generator list, through
    /// the example host. Every test sets the parameters it needs and puts the old ones back.
    /// </summary>
    public class TextJobsTests
    {
        /// <summary>
        /// One serializer is reused for every request and reply.
        /// </summary>
        private static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer();

        /// <summary>
        /// The text goes through HostSession.Json so that quotes and control characters stay valid
        /// JSON.
        /// </summary>
        private static string SetText(string id, string text) => "SetText {\"Id\":\"" + id + "\",\"Text\":" + HostSession.Json(text) + "}";

        private static Dictionary<string, object> GetParameters() => (Dictionary<string, object>)HostSession.Run("GetParameters {}").Result("GetParameters");

        private static string SetParameters(Dictionary<string, object> parameters) => "SetParameters " + Serializer.Serialize(parameters);

        /// <summary>Runs the test with changed parameters and sets the old ones back.</summary>
        private static void WithParameters(Action<Dictionary<string, object>> change, Action test)
        {
            // Two separate fetches give one copy kept for restoring and one copy to change.
            var saved = GetParameters();
            var changed = GetParameters();
            // The baseline uses camel-case ids, a word count of 0, no update check at start and no
            // tables, so earlier settings cannot shape the results.
            changed["LabelIdGeneratorName"] = "LabelIdGeneratorFromText";
            changed["WordsCount"] = 0;
            changed["CheckUpdatesAtStartup"] = false;
            changed["ReplaceCharsTableFileNames"] = new string[0];
            changed["IgnoredWordsTableFileNames"] = new string[0];
            // The test's own change runs after the baseline, so it can override any of these keys.
            change(changed);
            try
            {
                // Substring(17) drops "SetParameters -> " (13 letters plus " -> "), leaving the
                // reply "\"Ok\"".
                Assert.Equal("\"Ok\"", HostSession.Run(SetParameters(changed)).Lines("SetParameters -> ").Single().Substring(17));
                test();
            }
            finally
            {
                // Restored even when the test throws, so later tests see the old parameters.
                HostSession.Run(SetParameters(saved));
            }
        }

        /// <summary>Control id to text, from GetState.</summary>
        private static Dictionary<string, string> State() =>
            ((object[])HostSession.Run("GetState {}").Result("GetState")).Cast<Dictionary<string, object>>().ToDictionary(n => (string)n["Id"], n => (string)n["Text"]);

        /// <summary>Control id to the last text sent through textControlsCallBack.</summary>
        private static Dictionary<string, string> Reported(List<string> printed)
        {
            var result = new Dictionary<string, string>();
            foreach (var line in printed.Lines("textControlsCallBack: "))
            {
                var control = (Dictionary<string, object>)Serializer.DeserializeObject(line.Substring("textControlsCallBack: ".Length));
                // A control reported more than once keeps its last text.
                result[(string)control["Id"]] = (string)control["ControlText"];
            }

            return result;
        }

        [Fact]
        public void SetTextFillsEveryResultAndReportsEachChange()
        {
            WithParameters(p => { }, () =>
            {
                // A no-break space and line breaks from the front end are cleaned before use.
                var printed = HostSession.Run(SetText("labelPrefix", "ABC"), SetText("prefix", "My"), SetText("postfix", "Id"),
                    SetText("text", "Typed\u00A0sales order\r\n"));
                var reported = Reported(printed);
                // "Typed sales order" becomes TypedSalesOrder by capitalizing each word and
                // joining the words.
                Assert.Equal("TypedSalesOrder", reported["result"]);
                Assert.Equal("MyTypedSalesOrder", reported["prefixResult"]);
                Assert.Equal("TypedSalesOrderId", reported["resultPostfix"]);
                Assert.Equal("MyTypedSalesOrderId", reported["prefixResultPostfix"]);
                // The camel-case label name is @, then the label prefix, ":" and the id.
                Assert.Equal("@ABC:TypedSalesOrder", reported["labelName"]);
                // The label line is the id, "=", then the cleaned text.
                Assert.Equal("TypedSalesOrder=Typed sales order", reported["labelLine"]);
                // In the stored text the no-break space has become a space and the trailing line
                // break is gone.
                Assert.Equal("Typed sales order", State()["text"]);
            });
        }

        [Fact]
        public void ReplaceTablesShapeTheResultAndAMissingFileIsTheError()
        {
            var chars = Path.Combine(HostSession.DataFolder, "replace-chars.txt");
            var words = Path.Combine(HostSession.DataFolder, "replace-words.txt");
            var missing = Path.Combine(HostSession.DataFolder, "no-such-table.txt");
            // Each table line holds a search string and its replacement, separated by a space.
            File.WriteAllLines(chars, new[] { "& and" });
            File.WriteAllLines(words, new[] { "nr number", "qty quantity" });
            WithParameters(p =>
            {
                p["ReplaceCharsTableFileNames"] = new[] { chars, words };
                // A relative name is the file shipped beside LabelCreatorLib.dll ("the", "of", ...).
                p["IgnoredWordsTableFileNames"] = new[] { "IgnoredWords.txt" };
            }, () =>
            {
                // "The" and "of" are dropped as ignored words, nr becomes number, & becomes and
                // and qty becomes quantity, which gives NumberItemsAndQuantity.
                Assert.Equal("NumberItemsAndQuantity", Reported(HostSession.Run(SetText("text", "The nr of items & qty")))["result"]);

                var parameters = GetParameters();
                parameters["IgnoredWordsTableFileNames"] = new[] { missing };
                var answer = HostSession.Run(SetParameters(parameters)).Lines("SetParameters -> ").Single();
                // The reply names the missing file.
                Assert.Contains("Could not find file", answer);
                Assert.Contains("no-such-table.txt", answer);
                // The names in effect stay those of the last tables that loaded.
                Assert.Equal(new object[] { "IgnoredWords.txt" }, GetParameters()["IgnoredWordsTableFileNames"]);

                // A shorter list replaces the longer one.
                parameters["IgnoredWordsTableFileNames"] = new string[0];
                // The new lists are sent without the ignored-words file.
                parameters["ReplaceCharsTableFileNames"] = new[] { words };
                HostSession.Run(SetParameters(parameters));
                Assert.Equal(new object[] { words }, GetParameters()["ReplaceCharsTableFileNames"]);
                // Without ignored words, "The" and "of" stay in, giving TheNumberOfItems.
                Assert.Equal("TheNumberOfItems", Reported(HostSession.Run(SetText("text", "The nr of items")))["result"]);
            });
        }

        [Fact]
        public void HistoryAddsUpdatesRestoresAndDeletesItems()
        {
            WithParameters(p => { }, () =>
            {
                // The postfix is cleared first so the items start with an empty postfix.
                HostSession.Run(SetText("postfix", string.Empty));
                var printed = HostSession.Run(SetText("text", "History one"), SetText("text", "History two"), SetText("postfix", "Two"));
                // Each new text adds one item.
                Assert.Equal(2, printed.Lines("addItemCallback: ").Count);
                // The same text again replaces the newest item.
                Assert.Contains(printed.Lines("updateItemCallback: "), n => n.Contains("\"Text\":\"History two\"") && n.Contains("\"Postfix\":\"Two\""));

                // Index 0 is the newest item, so index 1 is "History one". Choosing an item
                // restores it without adding a new one.
                printed = HostSession.Run("SetHistoryItemSelected {\"ItemIndex\":1}");
                Assert.Empty(printed.Lines("addItemCallback: "));
                var state = State();
                Assert.Equal("History one", state["text"]);
                Assert.Equal(string.Empty, state["postfix"]);
                // The postfix stored with the item, empty here, comes back too, so the result has
                // no "Two".
                Assert.Equal("HistoryOne", state["resultPostfix"]);

                // Deletes "History two", the item at index 0, which also empties the text box.
                printed = HostSession.Run("DeleteSelectedHistory [0]");
                Assert.Contains("\"Text\":\"History two\"", printed.Lines("deleteItemCallback: ").Single());
                Assert.Equal(string.Empty, State()["text"]);
                // After the delete, "History one" has moved to index 0.
                HostSession.Run("SetHistoryItemSelected {\"ItemIndex\":0}");
                Assert.Equal("History one", State()["text"]);
            });
        }

        [Fact]
        public void ComboTextsKeepTheirOwnHistoryLists()
        {
            foreach (var id in new[] { "prefix", "postfix", "labelPrefix", "description" })
            {
                // Enters A, then B, then A again.
                HostSession.Run(SetText(id, id + " A"), SetText(id, id + " B"), SetText(id, id + " A"));
                var list = ((object[])HostSession.Run("GetDropDownList " + HostSession.Json(id + "-history-list-box")).Result("GetDropDownList")).Cast<string>().ToList();
                // A repeated entry moves to the top instead of being added twice.
                Assert.Equal(new[] { id + " A", id + " B" }, list.Take(2));
                Assert.Single(list, id + " A");
            }
        }

        [Fact]
        public void CloseWritesTheSettingsAndTheNextLoadRestoresThem()
        {
            // WordsCount 2 is set so that it can be checked after the reload.
            WithParameters(p => p["WordsCount"] = 2, () =>
            {
                HostSession.Run(SetText("prefix", "KeptPfx"), SetText("text", "Kept over restart"));
                // Substring(9) drops "Close -> ".
                Assert.Equal("\"Ok\"", HostSession.Run("Close {}").Lines("Close -> ").Single().Substring(9));
                Assert.Contains("Kept over restart", File.ReadAllText(HostSession.SettingsFile));

                // These values are typed after Close and must be replaced by the saved ones.
                HostSession.Run(SetText("prefix", "OtherPfx"), SetText("text", "Typed after close"));
                // Another reader holds the file, so it can be read but not written, as a read-only file.
                using (File.Open(HostSession.SettingsFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Load reads the settings back while the file is held open read-only.
                    HostSession.Run("Load {}");
                }
                var state = State();
                Assert.Equal("Kept over restart", state["text"]);
                Assert.Equal("KeptPfx", state["prefix"]);
                var parameters = GetParameters();
                // Parameters come back from the file too, along with the baseline value of
                // CheckUpdatesAtStartup.
                Assert.Equal(2, parameters["WordsCount"]);
                Assert.Equal(false, parameters["CheckUpdatesAtStartup"]);
            });
        }

        [Fact]
        public void GeneratorListNamesThreeAndTheChosenOneMakesTheId()
        {
            // The generator names come in this order, and the settings list shows their display
            // names in the same order.
            var names = ((object[])HostSession.Run("GetLabelIdgeneratorList {}").Result("GetLabelIdgeneratorList")).Cast<Dictionary<string, object>>().Select(n => n["Name"]);
            Assert.Equal(new[] { "LabelIdGeneratorAuto", "LabelIdGeneratorFromText", "LabelIdGeneratorSerial" }, names);
            Assert.Equal(new object[] { "Auto detect", "Camel case", "Serial" }, HostSession.Run("GetDropDownList \"settings-LabelIdGenerator-list-box\"").Result("GetDropDownList"));

            WithParameters(p => p["LabelIdGeneratorName"] = "LabelIdGeneratorSerial", () =>
            {
                HostSession.Run(SetText("labelPrefix", "SER"), SetText("text", "Serial text"));
                // The serial generator gives @, the label prefix and digits, with no colon.
                Assert.Matches("^@SER[0-9]+$", State()["labelName"]);

                var parameters = GetParameters();
                parameters["LabelIdGeneratorName"] = "LabelIdGeneratorFromText";
                HostSession.Run(SetParameters(parameters));
                // Switching to camel case rebuilds the label name from the text already in the
                // box.
                Assert.Equal("@SER:SerialText", State()["labelName"]);
            });
        }
    }
}
