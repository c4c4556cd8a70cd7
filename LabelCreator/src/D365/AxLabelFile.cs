/*
 * Reads a label file descriptor XML into four string properties, then builds a LabelFile and fills
 * it from the content file the descriptor names. Load is called first for the descriptor.
 * GetLabelFile then needs the metadata root and the owning model to build the content path.
 */
using System.IO;
using System.Xml.Linq;

namespace LabelCreator.D365
{
    /// <summary>
    /// Label file descriptor (&lt;package&gt;\&lt;model&gt;\AxLabelFile\&lt;Id&gt;_&lt;lang&gt;.xml). The labels
    /// themselves are in LabelResources\&lt;Language&gt;\&lt;LabelContentFileName&gt; beside it.
    /// </summary>
    public class AxLabelFile
    {
        public const string LabelResourcesFolder = "LabelResources";

        public string Name { get; set; }

        public string LabelContentFileName { get; set; }

        public string LabelFileId { get; set; }

        public string Language { get; set; }

        public static AxLabelFile Load(string filename)
        {
            var root = XDocument.Load(filename).Root;

            return new AxLabelFile
            {
                Name = AxModel.GetElementValue(root, "Name"),
                LabelContentFileName = AxModel.GetElementValue(root, "LabelContentFileName"),
                LabelFileId = AxModel.GetElementValue(root, "LabelFileId"),
                Language = AxModel.GetElementValue(root, "Language")
            };
        }

        /// <summary>
        /// Loads the labels of this descriptor from the model's label resources.
        /// </summary>
        public LabelFile GetLabelFile(string pathToMetadata, AxModel axModel)
        {
            var labelFile = new LabelFile
            {
                LabelFileId = LabelFileId,
                Language = Language,
                LabelName = Name,
                AxModel = axModel
            };

            // The path joins metadata root, package name, model name, AxModel.AxLabelFileFolder,
            // LabelResources, language and content file name; with Language "en-US" and content
            // file "Labels.txt" it ends in AxLabelFileFolder\LabelResources\en-US\Labels.txt.
            // LoadLabels throws FileNotFoundException when that file is missing and
            // WrongLabelFileFormatException on a line it cannot parse.
            labelFile.LoadLabels(Path.Combine(pathToMetadata, axModel.PackageName, axModel.ModelInfo.Name,
                AxModel.AxLabelFileFolder, LabelResourcesFolder, Language, LabelContentFileName));

            return labelFile;
        }
    }
}
