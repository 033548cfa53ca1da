/*
 * Implements the file-browser interface with Windows Forms dialogs: each panel builds a dialog and
 * fills its title, filter and start folder through the shared GetFilter and SetDirectory helpers.
 * It then shows the dialog modally and disposes of it when the call returns. A missing or empty
 * filter list falls back to one all-files entry.
 */
using System.Linq;
using System.Windows.Forms;

namespace SFB
{
    /// <summary>
    /// File dialogs through Windows Forms. Cancel gives an empty array or an empty string.
    /// </summary>
    public class StandaloneFileBrowserWindows : IStandaloneFileBrowser
    {
        public string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Title = title;
                dialog.Multiselect = multiselect;
                dialog.Filter = GetFilter(extensions);
                SetDirectory(dialog, directory);
                // FileNames holds every chosen path, a single item when multiselect is false.
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileNames : new string[0];
            }
        }

        public string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                // The folder dialog picks a single folder whatever multiselect says.
                dialog.Description = title;
                // An empty or null path leaves the dialog on its default start folder.
                if (!string.IsNullOrEmpty(directory))
                {
                    dialog.SelectedPath = directory;
                }
                return dialog.ShowDialog() == DialogResult.OK ? new[] { dialog.SelectedPath } : new string[0];
            }
        }

        public string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.Title = title;
                dialog.Filter = GetFilter(extensions);
                SetDirectory(dialog, directory);
                // The default name takes the first filter's first extension: defaultName "report"
                // with a first filter of {"xml", "txt"} gives "report.xml"; with no filters it
                // stays "report", and a null name gives just ".xml".
                string extension = extensions != null && extensions.Length > 0 && extensions[0].Extensions.Length > 0 ? extensions[0].Extensions[0] : "";
                dialog.FileName = (defaultName ?? "") + (extension.Length > 0 ? "." + extension : "");
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : "";
            }
        }

        static void SetDirectory(FileDialog dialog, string directory)
        {
            if (!string.IsNullOrEmpty(directory))
            {
                dialog.InitialDirectory = directory;
            }
        }

        /// <summary>"name (*.a, *.b)|*.a;*.b" per filter; all files when there is none.</summary>
        static string GetFilter(ExtensionFilter[] extensions)
        {
            if (extensions == null || extensions.Length == 0)
            {
                return "All files (*.*)|*.*";
            }
            return string.Join("|", extensions.Select(f =>
            {
                string[] patterns = f.Extensions.Select(e => "*." + e).ToArray();
                // A filter named "Images" with png and jpg becomes "Images (*.png,
                // *.jpg)|*.png;*.jpg"; the filters are then joined with "|", giving the
                // label-and-pattern pairs that FileDialog.Filter expects.
                return f.Name + " (" + string.Join(", ", patterns) + ")|" + string.Join(";", patterns);
            }));
        }
    }
}
