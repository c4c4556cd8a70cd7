/*
 * Asks the update server for its version and raises a static event with the result. The event
 * fires when the caller asks to see the result or when the server version is newer, so handlers
 * must be attached before Check runs.
 */
using System;

namespace LabelCreator.Utils
{
    public class CheckUpdate
    {
        public const string LabelCreatorWebSite = "http://updates.example/LabelCreator/";
        public static event ShowCheckUpdateFormHandler OnShowCheckUpdateForm;

        public static void Check()
        {
            Check(false);
        }

        public static void Check(bool showResult)
        {
            ServerVersion serverVersion = new ServerVersion(CheckUpdate.LabelCreatorWebSite);
            serverVersion.GetServerVersion();
            // A missing available version counts as not newer. A missing current version is
            // compared as a blank 0.0 Version. Handlers get null as the sender.
            if (showResult || (serverVersion.AvailableVersion?.CompareTo(serverVersion.CurrentVersion ?? new Version()) ?? 0) > 0)
                OnShowCheckUpdateForm?.Invoke(null, serverVersion);
        }
    }
}
