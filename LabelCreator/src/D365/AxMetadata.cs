using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LabelCreator.D365
{
    /// <summary>
    /// The packages of a metadata folder (e.g. C:\AosService\PackagesLocalDirectory). Packages keep
    /// no reference back to this object, so the tree can be serialized.
    /// </summary>
    public class AxMetadata : IAxMetadata
    {
        public const string AosServiceFolder = "AosService";
        public const string PackagesLocalDirectoryFolder = "PackagesLocalDirectory";

        public List<AxPackage> Packages { get; set; } = new List<AxPackage>();

        public string PathToMetadata { get; set; }

        /// <summary>
        /// Loads every sub-folder that has a Descriptor folder as a package; false when the folder
        /// is missing or no model is loaded.
        /// </summary>
        public bool LoadPackages()
        {
            Packages = new List<AxPackage>();

            if (string.IsNullOrEmpty(PathToMetadata) || !Directory.Exists(PathToMetadata))
            {
                return false;
            }

            foreach (var packageDirectory in Directory.EnumerateDirectories(PathToMetadata)
                .Where(n => Directory.Exists(Path.Combine(n, AxPackage.DescriptorFolder))))
            {
                var package = new AxPackage { PathToPackage = packageDirectory };
                package.LoadModels();
                Packages.Add(package);
            }

            return Packages.Any(n => n.Models.Count > 0);
        }

        /// <summary>
        /// Returns the first AosService\PackagesLocalDirectory folder found at a drive's root, or null.
        /// </summary>
        public static string FindMetadataPath()
        {
            return DriveInfo.GetDrives()
                .Select(drive => Path.Combine(drive.Name, AosServiceFolder, PackagesLocalDirectoryFolder))
                .FirstOrDefault(Directory.Exists);
        }
    }
}
