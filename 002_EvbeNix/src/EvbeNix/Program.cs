using System;
using System.Windows.Forms;

namespace EvbeNix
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
			if(args.Length > 0)
			{
				UrlStr = args[0];
			}
			else
			{
				// The index page of the program's own HttpSever.
				UrlStr = HttpSever.IndexUrl;
			}
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm(UrlStr, ""));
		}
	}
}
