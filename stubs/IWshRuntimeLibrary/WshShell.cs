// Stand-in for IWshRuntimeLibrary, the Windows Script Host Object Model (a COM library), which
// Windows alone has. It holds only what EvveRo calls: WshShell.CreateShortcut and the members of
// IWshShortcut it sets. Save() writes the shortcut as a text file holding its target, arguments,
// working folder, description and window style, one "Name=value" line each.
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
        string Description { get; set; }
        int WindowStyle { get; set; }
        void Save();
    }

    public class WshShell
    {
        /// <summary>
        /// As in WSH, nothing is written until Save().
        /// </summary>
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string pathLink;

        internal WshShortcut(string pathLink)
        {
            this.pathLink = pathLink;
        }

        public string TargetPath { get; set; } = string.Empty;
        public string Arguments { get; set; } = string.Empty;
        public string WorkingDirectory { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public int WindowStyle { get; set; } = 1;

        public void Save()
        {
            var text = new StringBuilder();
            text.AppendLine("[Shortcut]");
            text.AppendLine("TargetPath=" + TargetPath);
            text.AppendLine("Arguments=" + Arguments);
            text.AppendLine("WorkingDirectory=" + WorkingDirectory);
            text.AppendLine("Description=" + Description);
            text.AppendLine("WindowStyle=" + WindowStyle);
            File.WriteAllText(pathLink, text.ToString());
        }
    }
}
