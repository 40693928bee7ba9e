using Microsoft.Win32;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace CraftStudio
{
    class Program
    {
        static void Main(string[] args)
        {
            // Only whether this key exists is checked; none of its values are read.
            RegistryKey xnaKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\XNA\Framework\v4.0");

            if (xnaKey == null)
            {
                MessageBox.Show("You need to install the XNA Framework Redistributable 4.0 in order to play this game.");
                Process.Start("http://www.microsoft.com/en-us/download/details.aspx?id=20914");

                return;
            }

            string assemblyPath = Assembly.GetEntryAssembly().Location;
            // The game executable with the launcher's own name is started from the Game folder beside
            // it, by its full path: Mono does not look a bare name up in WorkingDirectory.
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(assemblyPath), "Game", Path.GetFileName(assemblyPath)));
            info.WorkingDirectory = Path.Combine(Path.GetDirectoryName(assemblyPath), "Game");

            Process.Start(info);
        }
    }
}
