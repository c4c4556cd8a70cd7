/*
 * Wraps one LabelFile for a toolbar button that opens it in another program. The constructor reads
 * the program setting once, only to build the button icon. StartExternalLabelEditor reads the
 * setting again on each call. It then either runs that program with the quoted full path of the
 * label file, or hands the file itself to the shell.
 */
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using LabelCreator.D365;

namespace LabelCreatorEdge.ViewModels
{
    /// <summary>
    /// Opens a label file in the program named by the application setting "EditLabelCommandLine",
    /// or in the system's default program when the setting is missing.
    /// </summary>
    public class ExternalLabelEditorViewModel
    {
        private const string EditLabelCommandLineSetting = "EditLabelCommandLine";

        private readonly LabelFile labelFile;

        public string LabelName => this.labelFile.LabelName;

        /// <summary>
        /// PNG image of the configured program's icon; null when no program is configured.
        /// </summary>
        public byte[] EditLabelCommandLineIconBytes { get; }

        /// <summary>
        /// Read anew on each access, so a null or empty value means the key is missing or blank in
        /// the application's config file.
        /// </summary>
        private static string EditLabelCommandLine => ConfigurationManager.AppSettings[EditLabelCommandLineSetting];

        public ExternalLabelEditorViewModel(LabelFile labelFile)
        {
            this.labelFile = labelFile;
            // If the configured path names no existing file, ExtractAssociatedIcon throws, and so
            // does this constructor.
            this.EditLabelCommandLineIconBytes = GetIconBytes(EditLabelCommandLine);
        }

        public string GetExternalEditButtonText()
        {
            return $"Edit {this.LabelName}";
        }

        public void StartExternalLabelEditor()
        {
            // A relative LabelFilename is resolved against the current directory, so the started
            // program gets an absolute path whatever its own working directory is.
            string fileName = Path.GetFullPath(this.labelFile.LabelFilename);
            string commandLine = EditLabelCommandLine;

            if (string.IsNullOrEmpty(commandLine))
            {
                // With shell execution the system picks the program registered for the file's
                // extension.
                Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
            }
            else
            {
                // The path is quoted so one with spaces arrives as a single argument. Shell
                // execution is off, so the setting must name an executable file.
                Process.Start(new ProcessStartInfo(commandLine, $"\"{fileName}\"") { UseShellExecute = false });
            }
        }

        private static byte[] GetIconBytes(string program)
        {
            if (string.IsNullOrEmpty(program))
            {
                return null;
            }

            // The icon, bitmap and stream are all disposed here; only the PNG bytes copied out by
            // ToArray outlive the block.
            using (Icon icon = Icon.ExtractAssociatedIcon(program))
            using (Bitmap bitmap = icon.ToBitmap())
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
