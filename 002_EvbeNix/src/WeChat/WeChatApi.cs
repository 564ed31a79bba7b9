using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web.Script.Serialization;
using System.Windows.Forms;

using Ralnerio;

namespace WeChat
{
	/// <summary>
	/// The page's commands on windows, downloads and the Android phones (over adb).
	/// </summary>
	public class WeChatApi
	{
		private JavaScriptSerializer json = new JavaScriptSerializer();

		/// <summary>
		/// This machine's IPv4 address.
		/// </summary>
		public static string GetAddressIP()
		{
			string AddressIP = "";
			foreach (IPAddress address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
			{
				if (address.AddressFamily == AddressFamily.InterNetwork)
				{
					AddressIP = address.ToString();
				}
			}
			return AddressIP;
		}

		/// <summary>
		/// Calls the page function fun in the browser with data as JSON.
		/// </summary>
		public void ExecuteScript(Gecko.GeckoWebBrowser geckoWebBrowser, string fun, object data)
		{
			geckoWebBrowser.Navigate("javascript:void(" + fun + "(" + json.Serialize(data) + "))");
		}

		public void close_window(Form form, string Data)
		{
			form.Close();
		}

		/// <summary>
		/// Starts MiteRen.exe with the address and title as a window of its own.
		/// </summary>
		public void new_window(string Data)
		{
			var data = json.Deserialize<Dictionary<string, object>>(Data);
			// Its standard input is its own, not this program's.
			Process.Start(new ProcessStartInfo(Path.Combine(Directory.GetCurrentDirectory(), "MiteRen.exe"), "\"" + data["url"] + "\" \"" + data["text"] + "\"")
			              { UseShellExecute = false, RedirectStandardInput = true });
		}

		public void download_file(string Data)
		{
			var data = json.Deserialize<Dictionary<string, object>>(Data);
			new HttpProc.WebClient().DownloadFile(data["url"].ToString(), data["file"].ToString());
		}

		public void install_apk(Form form, string wbName, string Data)
		{
			Phone(form, wbName, Data, data => "install -r \"" + data["apk"] + "\"");
		}

		public void uninstall_apk(Form form, string wbName, string Data)
		{
			Phone(form, wbName, Data, data => "uninstall " + data["package"]);
		}

		public void install_wechat(string Data)
		{
			new Downloadandupdate().downWechat();
			Adb(Device(Data), "install -r " + Path.Combine("apk", "wechat.apk"));
		}

		public void install_pcime(string Data)
		{
			new Downloadandupdate().downPcimeApk();
			Adb(Device(Data), "install -r " + Path.Combine("apk", "pcime.apk"));
		}

		public void setup_pcime(string Data)
		{
			var data = json.Deserialize<Dictionary<string, object>>(Data);
			Adb(data["device"].ToString(), "shell ime enable " + data["ime"]);
			Adb(data["device"].ToString(), "shell ime set " + data["ime"]);
		}

		/// <summary>
		/// Types msg on the phone through the input method that setup_pcime set.
		/// </summary>
		public void set_phone_msg(Form form, string wbName, string Data)
		{
			Phone(form, wbName, Data, data => "shell am broadcast -a ADB_INPUT_TEXT --es msg \"" + data["msg"] + "\"");
		}

		public void cleaned_phone_file(Form form, string wbName, string Data)
		{
			Phone(form, wbName, Data, data => "shell rm -rf \"" + data["path"] + "\"");
		}

		public void set_phone_operation(Form form, string wbName, string Data)
		{
			Phone(form, wbName, Data, data => "shell input keyevent " + data["keycode"]);
		}

		/// <summary>
		/// A tap at x, y, or a swipe to x2, y2 when they are given.
		/// </summary>
		public void set_phone_ui_operation(Form form, string wbName, string Data)
		{
			Phone(form, wbName, Data, data => data.ContainsKey("x2") && data.ContainsKey("y2") && data["x2"].ToString() != "" && data["y2"].ToString() != ""
			      ? "shell input swipe " + data["x"] + " " + data["y"] + " " + data["x2"] + " " + data["y2"]
			      : "shell input tap " + data["x"] + " " + data["y"]);
		}

		public void open_app(Form form, string wbName, string Data)
		{
			Phone(form, wbName, Data, data => "shell monkey -p " + data["package"] + " -c android.intent.category.LAUNCHER 1");
		}

		public void stop_app(Form form, string wbName, string Data)
		{
			Phone(form, wbName, Data, data => "shell am force-stop " + data["package"]);
		}

		public void reboot(Form form, string wbName, string Data)
		{
			Phone(form, wbName, Data, data => "reboot");
		}

		public void over_adb()
		{
			Adb("", "kill-server");
		}

		public void open_DeviceManager_Execute()
		{
			Process.Start("devmgmt.msc");
		}

		/// <summary>
		/// Runs adb with the arguments in commands and answers its output.
		/// </summary>
		public void send_commands_(Form form, string Data)
		{
			var data = json.Deserialize<Dictionary<string, object>>(Data);
			Answer(form, data["return_webbrowser_name"].ToString(), data["return_fun"].ToString(), Adb("", data["commands"].ToString()));
		}

		/// <summary>
		/// A picture of the phone's screen at x, y, w, h, refreshed each second.
		/// </summary>
		public void new_phone_screen_view(Form form, string wbName, string Data)
		{
			var data = json.Deserialize<Dictionary<string, object>>(Data);
			string device = data["device"].ToString();
			PictureBox pictureBox = new PictureBox();
			pictureBox.Name = data["name"].ToString();
			pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
			pictureBox.SetBounds(int.Parse(data["x"].ToString()), int.Parse(data["y"].ToString()), int.Parse(data["w"].ToString()), int.Parse(data["h"].ToString()));
			form.Controls.Add(pictureBox);
			pictureBox.BringToFront();
			Dictionary<string, object> result = Screencap(pictureBox, device);
			Timer timer = new Timer();
			timer.Interval = 1000;
			timer.Tick += (sender, e) => Screencap(pictureBox, device);
			pictureBox.Disposed += (sender, e) => timer.Dispose();
			timer.Start();
			Answer(form, wbName, data["return_fun"].ToString(), result);
		}

		public void set_phone_screen_view(Form form, string wbName, string Data)
		{
			var data = json.Deserialize<Dictionary<string, object>>(Data);
			Control[] controls = form.Controls.Find(data["name"].ToString(), false);
			if (controls.Count() > 0)
			{
				controls[0].SetBounds(int.Parse(data["x"].ToString()), int.Parse(data["y"].ToString()), int.Parse(data["w"].ToString()), int.Parse(data["h"].ToString()));
				if (data["btf"].ToString() != "")
				{
					controls[0].BringToFront();
				}
				Answer(form, wbName, data["return_fun"].ToString(), Result("", 0, "ok"));
			}
		}

		private string Device(string Data)
		{
			return json.Deserialize<Dictionary<string, object>>(Data)["device"].ToString();
		}

		/// <summary>
		/// Runs the phone command built from the page's data and answers its return_fun in the browser wbName.
		/// </summary>
		private void Phone(Form form, string wbName, string Data, Func<Dictionary<string, object>, string> arguments)
		{
			var data = json.Deserialize<Dictionary<string, object>>(Data);
			Answer(form, wbName, data["return_fun"].ToString(), Adb(data["device"].ToString(), arguments(data)));
		}

		/// <summary>
		/// Calls the page function fun with the result in the form's browser wbName, if it is there.
		/// </summary>
		internal void Answer(Form form, string wbName, string fun, Dictionary<string, object> result)
		{
			Control[] controls = form.Controls.Find(wbName, false);
			if (controls.Count() > 0)
			{
				ExecuteScript((Gecko.GeckoWebBrowser)controls[0], fun, result);
			}
		}

		private Dictionary<string, object> Result(string device, int err_code, string err_msg)
		{
			return new Dictionary<string, object> { { "device", device }, { "err_code", err_code }, { "err_msg", err_msg } };
		}

		/// <summary>
		/// adb with the arguments, for the device (empty: the only device).
		/// </summary>
		private ProcessStartInfo AdbStart(string device, string arguments)
		{
			return new ProcessStartInfo("adb", (device == "" ? "" : "-s " + device + " ") + arguments)
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
		}

		/// <summary>
		/// Runs adb: err_code 0 when it succeeded, else 1; its output in err_msg.
		/// </summary>
		private Dictionary<string, object> Adb(string device, string arguments)
		{
			try
			{
				using (Process process = Process.Start(AdbStart(device, arguments)))
				{
					var error = process.StandardError.ReadToEndAsync();
					string output = process.StandardOutput.ReadToEnd() + error.Result;
					process.WaitForExit();
					return Result(device, process.ExitCode == 0 ? 0 : 1, output);
				}
			}
			catch (Exception er)
			{
				return Result(device, 1, er.Message);
			}
		}

		private Dictionary<string, object> Screencap(PictureBox pictureBox, string device)
		{
			try
			{
				using (Process process = Process.Start(AdbStart(device, "exec-out screencap -p")))
				{
					var error = process.StandardError.ReadToEndAsync();
					MemoryStream png = new MemoryStream();
					process.StandardOutput.BaseStream.CopyTo(png);
					process.WaitForExit();
					if (process.ExitCode != 0)
					{
						return Result(device, 1, error.Result);
					}
					pictureBox.Image = Image.FromStream(png);
					return Result(device, 0, "ok");
				}
			}
			catch (Exception er)
			{
				return Result(device, 1, er.Message);
			}
		}
	}
}
