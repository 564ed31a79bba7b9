// Stand-in for SmileWei.EmbeddedApp.AppContainer, an outside control that is not to be had here:
// a Panel that runs a program. It does not put the program's window inside the panel, which is
// Windows' SetParent; the program shows as a window of its own.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace SmileWei.EmbeddedApp
{
    public class AppContainer : Panel
    {
        public AppContainer(bool showEmbedResult)
        {
        }

        /// <summary>The program to run, in the folder the program was started in.</summary>
        public string AppFilename { get; set; }
        public string Arguments { get; set; }
        public Process AppProcess { get; set; }

        public bool IsStarted
        {
            get { return AppProcess != null && !AppProcess.HasExited; }
        }

        /// <summary>The file it runs.</summary>
        public string AppFilenameText_
        {
            get { return Path.GetFullPath(AppFilename); }
        }

        public void Start()
        {
            try
            {
                // Its standard input is its own, not this program's.
                AppProcess = Process.Start(new ProcessStartInfo(AppFilenameText_, Arguments) { UseShellExecute = false, RedirectStandardInput = true });
            }
            catch (Exception)
            {
                AppProcess = null;
            }
        }

        /// <summary>Ends the program.</summary>
        public void Stop()
        {
            if (IsStarted)
                AppProcess.Kill();
        }
    }
}
