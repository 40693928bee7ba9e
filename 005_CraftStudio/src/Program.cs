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
            // Only the file name is passed, so the game executable with the launcher's own name is
            // found in the Game folder set as the working directory.
            ProcessStartInfo info = new ProcessStartInfo(Path.GetFileName(assemblyPath));
            info.WorkingDirectory = Path.Combine(Path.GetDirectoryName(assemblyPath), "Game");

            Process.Start(info);
        }
    }
}
