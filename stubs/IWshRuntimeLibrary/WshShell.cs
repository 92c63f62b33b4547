// Stand-in for the Windows Script Host object model (the IWshRuntimeLibrary COM interop) that
// Form1.appShortcutToDesktop uses. Save() writes the shortcut at the path given to CreateShortcut,
// as a plain text file naming the target and its folder.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        string Description { get; set; }
        void Save();
    }

    public class WshShellClass : WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    class WshShortcut : IWshShortcut
    {
        private readonly string pathLink;

        public WshShortcut(string PathLink)
        {
            pathLink = PathLink;
        }

        public string TargetPath { get; set; }
        public string WorkingDirectory { get; set; }
        public string Description { get; set; }

        public void Save()
        {
            File.WriteAllText(pathLink, "TargetPath=" + TargetPath + "\r\nWorkingDirectory=" + WorkingDirectory + "\r\nDescription=" + Description + "\r\n");
        }
    }
}
