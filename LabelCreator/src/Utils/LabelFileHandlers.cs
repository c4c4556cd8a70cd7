/*
 * Event callback shapes for label file work: file updates, package loading, a file loaded or
 * unloaded, a load error message and a saved label.
 */
using LabelCreator.D365;

namespace LabelCreator.Utils
{
    public delegate void LabelFilesUpdatedHandler(object sender);
    public delegate void MetadataPackagesLoadedHandler(object sender);
    public delegate void LabelFileLoadedHandler(object sender, LabelFile labelFile);
    public delegate void LabelFileUnLoadedHandler(object sender, LabelFile labelFile);
    public delegate void LabelFileLoadErrorHandler(object sender, string message);
    public delegate void LabelSavedHandler(object sender, AxLabel label);
}
