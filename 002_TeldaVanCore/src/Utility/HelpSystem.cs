/*
 * Opens Help/<topic>.html under the application base folder with its default handler, and skips a
 * missing file without a message.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace TeldaVan.Core.Utility
{
    public static class HelpSystem
    {
        public static void OpenHelp(HelpTopic topic)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", topic + ".html");
            if (File.Exists(file))
                Process.Start(file);
        }
    }
}
