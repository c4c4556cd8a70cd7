using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace LabelCreator.D365
{
    /// <summary>
    /// One model of a package: its descriptor (Descriptor\&lt;Model&gt;.xml) and its label file
    /// descriptors (&lt;Model&gt;\AxLabelFile\*.xml).
    /// </summary>
    public class AxModel
    {
        public const string AxLabelFileFolder = "AxLabelFile";

        /// <summary>
        /// Name of the package folder that holds the model.
        /// </summary>
        public string PackageName { get; set; }

        public AxModelInfo ModelInfo { get; set; }

        public List<AxLabelFile> LabelFiles { get; set; } = new List<AxLabelFile>();

        /// <summary>
        /// Reads the model descriptor and the label file descriptors of the model.
        /// </summary>
        /// <param name="descriptorFile">&lt;package&gt;\Descriptor\&lt;model&gt;.xml</param>
        public void LoadModel(string descriptorFile)
        {
            var pathToPackage = Path.GetDirectoryName(Path.GetDirectoryName(descriptorFile));
            PackageName = Path.GetFileName(pathToPackage);
            ModelInfo = AxModelInfo.Load(descriptorFile);

            LabelFiles = new List<AxLabelFile>();
            var labelFilesDirectory = Path.Combine(pathToPackage, ModelInfo.Name, AxLabelFileFolder);
            if (Directory.Exists(labelFilesDirectory))
            {
                LabelFiles.AddRange(Directory.EnumerateFiles(labelFilesDirectory, "*.xml", SearchOption.TopDirectoryOnly)
                    .Select(AxLabelFile.Load));
            }
        }

        /// <summary>
        /// Value of a child element of root, matched by local name so that a namespace on the
        /// root does not matter; null when there is no such element.
        /// </summary>
        internal static string GetElementValue(XElement root, string name)
        {
            return root.Elements().FirstOrDefault(n => n.Name.LocalName == name)?.Value;
        }
    }

    /// <summary>
    /// Model descriptor (root element AxModelInfo).
    /// </summary>
    public class AxModelInfo
    {
        public string Name { get; set; }

        public int Layer { get; set; }

        public static AxModelInfo Load(string filename)
        {
            var root = XDocument.Load(filename).Root;
            int.TryParse(AxModel.GetElementValue(root, "Layer"), out int layer);

            return new AxModelInfo
            {
                Name = AxModel.GetElementValue(root, "Name"),
                Layer = layer
            };
        }
    }
}
