// A plain stand-in for the FileHippo Update Checker: its scan's findings are the lines NAME=VERSION
// of installed.txt beside it, and it opens their results page as the checker's settings say.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace UpdateChecker
{
    class Program
    {
        static void Main()
        {
            String installed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installed.txt");
            String[] findings = File.Exists(installed) ? File.ReadAllLines(installed).Select(l => l.Trim()).Where(l => l.Contains("=")).ToArray() : new String[0];
            String url = "http://update.filehippo.com/update/check/?" + String.Join("&", findings);

            int mode = 0;
            String command = String.Empty;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\FileHippo.com\UpdateChecker"))
            {
                if (key != null)
                {
                    mode = Convert.ToInt32(key.GetValue("BrowserMode", 0));
                    command = Convert.ToString(key.GetValue("BrowserString", String.Empty));
                }
            }

            if (mode == 1)
            {
                // The text before %1 is the program, and the results page its argument.
                int at = command.IndexOf("%1");
                String program = (at < 0 ? command : command.Substring(0, at)).Trim().Trim('"');
                Process.Start(new ProcessStartInfo(program, url) { UseShellExecute = false });
            }
            else
            {
                Process.Start(url);
            }
        }
    }
}
