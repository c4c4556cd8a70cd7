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

        /// <summary>The last result of the method, read from JSON.</summary>
        public static object Result(this List<string> printed, string method)
        {
            return new System.Web.Script.Serialization.JavaScriptSerializer().DeserializeObject(printed.Lines(method + " -> ").Last().Substring(method.Length + 4));
        }

        public static string Json(string text)
        {
            return new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(text);
        }

        /// <summary>
        /// Writes a model descriptor and label file fileId of the model, one labels text a language.
        /// </summary>
        public static void WriteLabelFiles(string metadata, string package, string model, int layer, string fileId, params (string Language, string Labels)[] languages)
        {
            var folder = Path.Combine(metadata, package, model, "AxLabelFile");
            Directory.CreateDirectory(Path.Combine(metadata, package, "Descriptor"));
            File.WriteAllText(Path.Combine(metadata, package, "Descriptor", model + ".xml"),
                $"<?xml version=\"1.0\" encoding=\"utf-8\"?><AxModelInfo xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\"><Name>{model}</Name><Layer>{layer}</Layer></AxModelInfo>");
            foreach (var (language, labels) in languages)
            {
                Directory.CreateDirectory(Path.Combine(folder, "LabelResources", language));
                File.WriteAllText(Path.Combine(folder, $"{fileId}_{language}.xml"),
                    $"<?xml version=\"1.0\" encoding=\"utf-8\"?><AxLabelFile><Name>{fileId}_{language}</Name><LabelContentFileName>{fileId}.{language}.label.txt</LabelContentFileName><LabelFileId>{fileId}</LabelFileId><Language>{language}</Language></AxLabelFile>");
                File.WriteAllText(Path.Combine(folder, "LabelResources", language, $"{fileId}.{language}.label.txt"), labels);
            }
        }
    }
}
