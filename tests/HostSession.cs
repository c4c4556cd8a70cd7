using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExampleHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LabelCreator.Tests
{
    /// <summary>
    /// Drives the one LabelCreatorEdge of this process through the example host, as the front end
    /// does, with the settings file in a folder of its own. Load runs once, before the first line.
    /// </summary>
    public static class HostSession
    {
        private static readonly StringWriter output = new StringWriter();

        public static string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "labelcreator-tests-" + Guid.NewGuid().ToString("N"));

        public static string SettingsFile => Path.Combine(DataFolder, "AxLabelCreator", "LabelCreatorData.xml");

        static HostSession()
        {
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            Program.Output = TextWriter.Synchronized(output);
            Program.QuietMilliseconds = 500;
            Run("Load {}");
        }

        /// <summary>Runs the lines and returns what the host printed while they ran.</summary>
        public static List<string> Run(params string[] lines)
        {
            lock (output)
            {
                output.GetStringBuilder().Clear();
            }

            foreach (var line in lines)
            {
                Program.Execute(line);
            }

            lock (output)
            {
                return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }

        /// <summary>The lines that start with the name of a callback or a method result.</summary>
        public static List<string> Lines(this List<string> printed, string start)
        {
            return printed.Where(n => n.StartsWith(start, StringComparison.Ordinal)).ToList();
        }

        public static string Json(string text)
        {
            return new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(text);
        }
    }
}
