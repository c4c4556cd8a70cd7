/*
 * Contract for a metadata root folder and the packages loaded from it.
 */
using System.Collections.Generic;

namespace LabelCreator.D365
{
    public interface IAxMetadata
    {
        List<AxPackage> Packages { get; set;}

        string PathToMetadata { get; set; }

        bool LoadPackages();
    }
}
