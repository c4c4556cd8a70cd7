/*
 * Callback that passes server version data for an update check form.
 */
using SelvaBex.Net.AxLabelCreator;

namespace LabelCreator.Utils
{
    public delegate void ShowCheckUpdateFormHandler(object sender, ServerVersion serverVersion);
}
