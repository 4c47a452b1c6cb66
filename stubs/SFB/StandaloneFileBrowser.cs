// Stand-in for the rest of the file-dialog library beside src/SFB/WindowWrapper.cs: StandaloneFileBrowser
// and ExtensionFilter, a small working replacement on Windows Forms (Mono's, here).
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class StandaloneFileBrowser
    {
        /// <summary>The chosen paths, or none when cancelled.</summary>
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = title;
                dialog.InitialDirectory = directory;
                dialog.Multiselect = multiselect;
                dialog.Filter = string.Join("|", extensions.Select(filter =>
                    filter.Name + "|" + string.Join(";", filter.Extensions.Select(extension => "*." + extension))));
                return dialog.ShowDialog(Owner()) == DialogResult.OK ? dialog.FileNames : new string[0];
            }
        }

        /// <summary>The chosen path, or "" when cancelled.</summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Title = title;
                dialog.InitialDirectory = directory;
                dialog.FileName = defaultName;
                dialog.DefaultExt = extension;
                dialog.Filter = extension + "|*." + extension;
                return dialog.ShowDialog(Owner()) == DialogResult.OK ? dialog.FileName : "";
            }
        }

        private static WindowWrapper Owner()
        {
            return new WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);
        }
    }
}
