/*
 * Holds one package folder and, through LoadModels, builds an AxModel for each XML file directly
 * inside the package's Descriptor folder; Metadata links back to the owning metadata set.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LabelCreator.D365
{
    public class AxPackage
    {
        public const string DescriptorFolder = "Descriptor";

        public string PathToPackage { get; set; }

        public IAxMetadata Metadata { get; set; }

        public List<AxModel> Models { get; set; }

        public bool LoadModels()
        {
            // Reset first, so a bad or missing package path leaves an empty list rather than the
            // previous models.
            Models = new List<AxModel>();

            if (string.IsNullOrEmpty(this.PathToPackage) || !Directory.Exists(this.PathToPackage))
            {
                return false;
            }

            var axModelsDirectory = Path.Combine(PathToPackage, DescriptorFolder);

            // Directory.EnumerateFiles throws DirectoryNotFoundException when the Descriptor
            // folder is absent.
            Models.AddRange(Directory.EnumerateFiles(axModelsDirectory, "*.xml", SearchOption.TopDirectoryOnly)
                .Select(filename =>
                {
                    var axmodel = new AxModel();
                    axmodel.LoadModel(filename);
                    return axmodel;
                })
                );

            return Models.Count > 0;
        }
    }
}
