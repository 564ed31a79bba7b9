using System;
using System.Windows.Forms;

namespace MiteRen
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string UrlStr = "";
            string FormText = "";
            if(args.Length > 0)
            {
                UrlStr = args[0];
                // The first argument is the address and the second the title. The title defaults
                // to "wx".
                FormText = args.Length > 1 ? args[1] : "wx";
            }
            else
            {
                UrlStr = "wx2.qq.com";
                FormText = "wx";
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1(UrlStr, FormText));
        }
    }
}
