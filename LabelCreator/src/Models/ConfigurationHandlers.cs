/*
 * Callback shapes for configuration load and save; a load passes the loaded LabelCreatorData.
 */
using LabelCreator.Data;
using LabelCreator.Utils;

namespace LabelCreator.Models
{
    public delegate void ConfigurationLoadedHandler(object sender, LabelCreatorData labelCreatorData);
    public delegate void ConfigurationSavedHandler(object sender);
}
