/*
 * Checks the phone commands MainForm carries out through adb: for each, which adb command line ran
 * and what answer the page got back. ADB_STATE names a folder holding the commands run, one per
 * line, and the installed packages, which State and LastCommand read. Tests either wait for an
 * answer navigated into Home as a javascript call or, for commands that answer nothing, for their
 * adb line to appear.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;
using static Tests.EvbeNixTests;

namespace Tests
{
    /// <summary>The phone commands, with the adb stand-in first on PATH (test.sh).</summary>
    public class PhoneTests
    {
        static string State(string file)
        {
            // A file not yet written reads as empty, so before any adb call there are no commands.
            var path = Path.Combine(Environment.GetEnvironmentVariable("ADB_STATE"), file);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        static string LastCommand()
        {
            // Empty entries are dropped, so a trailing newline does not make the last command
            // empty; null when nothing has run.
            return State("commands").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
        }

        /// <summary>Sends the command and waits for its answer, {device, err_code, err_msg}.</summary>
        static void Answered(string fname, string data, string answer)
        {
            Send("Home", fname, data);
            // The function name comes from data's return_fun and every ' in the answer becomes ".
            // Example: data ending 'return_fun':'installed'} waits for Home navigate
            // javascript:void(installed({...})).
            WaitForPrinted("Home navigate javascript:void(" + Regex.Match(data, "return_fun':'(\\w+)").Groups[1].Value + "(" + answer.Replace('\'', '"') + "))");
        }

        [Theory]
        [InlineData("set_phone_msg", "{'device':'','msg':'hello phone','return_fun':'typed'}", "shell am broadcast -a ADB_INPUT_TEXT --es msg hello phone")]
        [InlineData("cleaned_phone_file", "{'device':'','path':'/sdcard/old','return_fun':'cleaned'}", "shell rm -rf /sdcard/old")]
        [InlineData("set_phone_operation", "{'device':'','keycode':'3','return_fun':'pressed'}", "shell input keyevent 3")]
        [InlineData("set_phone_ui_operation", "{'device':'','x':'10','y':'20','x2':'','y2':'','return_fun':'tapped'}", "shell input tap 10 20")]
        [InlineData("set_phone_ui_operation", "{'device':'','x':'10','y':'20','x2':'30','y2':'40','return_fun':'swiped'}", "shell input swipe 10 20 30 40")]
        [InlineData("stop_app", "{'device':'','package':'com.example','return_fun':'stopped'}", "shell am force-stop com.example")]
        [InlineData("reboot", "{'device':'emulator-5554','return_fun':'rebooted'}", "-s emulator-5554 reboot")]
        [InlineData("send_commands_", "{'commands':'devices','return_webbrowser_name':'Home','return_fun':'listed'}", "devices")]
        public void APhoneCommandRunsAdbAndAnswers(string fname, string data, string command)
        {
            WithMainForm(form =>
            {
                // The name is read from the single-quoted data, before Send turns its quotes.
                var fun = Regex.Match(data, "return_fun':'(\\w+)").Groups[1].Value;
                Send("Home", fname, data);
                // Only the start of the answer is waited for, since device and err_msg differ by
                // command.
                WaitForPrinted("Home navigate javascript:void(" + fun + "({\"device\":");
                // An empty device adds no -s, while reboot's emulator-5554 gives the -s form; with
                // x2 and y2 empty the touch is a tap, with them a swipe.
                Assert.Equal(command, LastCommand());
                // err_code must be 0; only for devices is err_msg's start, adb's listing header,
                // checked as well.
                Assert.Matches(fun + @"\(\{""device"":""[^""]*"",""err_code"":0,""err_msg"":""" + (command == "devices" ? "List of devices attached" : ""), Ui.Printed);
            });
        }

        [Fact]
        public void InstallOpenAndUninstallAnApkAndAnswerAdbsFailures()
        {
            var apk = Path.Combine(Path.GetTempPath(), "myapp.apk");
            File.WriteAllText(apk, "an apk");
            WithMainForm(form =>
            {
                // err_msg carries adb's output, its newlines escaped in the JSON, and myapp, the
                // apk's file name, is expected among the installed packages.
                Answered("install_apk", "{'device':'','apk':'" + apk + "','return_fun':'installed'}", "{'device':'','err_code':0,'err_msg':'Performing Streamed Install\\nSuccess\\n'}");
                Assert.Contains("myapp\n", State("packages"));
                Answered("open_app", "{'device':'','package':'myapp','return_fun':'opened'}", "{'device':'','err_code':0,'err_msg':'Events injected: 1\\n'}");
                Assert.Equal("shell monkey -p myapp -c android.intent.category.LAUNCHER 1", LastCommand());
                Answered("uninstall_apk", "{'device':'','package':'myapp','return_fun':'uninstalled'}", "{'device':'','err_code':0,'err_msg':'Success\\n'}");
                Assert.DoesNotContain("myapp\n", State("packages"));
                // adb's failures come back with err_code 1 and adb's own message as err_msg.
                Answered("install_apk", "{'device':'','apk':'/no/such.apk','return_fun':'failed'}", "{'device':'','err_code':1,'err_msg':'adb: failed to stat /no/such.apk: No such file or directory\\n'}");
                Answered("reboot", "{'device':'phone9','return_fun':'nodevice'}", "{'device':'phone9','err_code':1,'err_msg':'adb: device \\u0027phone9\\u0027 not found\\n'}");
            });
        }

        [Theory]
        [InlineData("install_wechat", "{'device':''}", "install -r apk/wechat.apk")]
        [InlineData("install_pcime", "{'device':''}", "install -r apk/pcime.apk")]
        [InlineData("setup_pcime", "{'device':'','ime':'com.example/.Ime'}", "shell ime set com.example/.Ime")]
        [InlineData("over_adb", "", "kill-server")]
        [InlineData("open_devicemanager_execute", "", "devices")]
        public void ACommandWithoutAnAnswerRunsAdb(string fname, string data, string command)
        {
            // "install -r " is 11 characters, so Substring(11) is the apk's path, such as
            // apk/wechat.apk; deleting it makes the command fetch it again.
            if (fname.StartsWith("install_"))
                File.Delete(command.Substring(11));
            // install_wechat without apk\wechat.json (the build copies it back) still downloads and installs.
            File.Delete(Path.Combine("apk", "wechat.json"));
            WithMainForm(form =>
            {
                // Cleared after the form has loaded, so adb calls made at startup don't count and
                // LastCommand can only be this command's.
                File.Delete(Path.Combine(Environment.GetEnvironmentVariable("ADB_STATE"), "commands"));
                Send("Home", fname, data);
                Ui.WaitFor(() => LastCommand() == command);
            });
            if (fname.StartsWith("install_"))
                Assert.Equal(File.ReadAllText("../../../../stubs/server/web/ralnerio/" + command.Substring(11)), File.ReadAllText(command.Substring(11)));
            if (fname == "setup_pcime")
                Assert.StartsWith("shell ime enable com.example/.Ime\n", State("commands"));
        }

        [Fact]
        public void ThePhoneScreenViewShowsTheScreenWhereItIsPutAndMoves()
        {
            WithMainForm(form =>
            {
                Answered("new_phone_screen_view", "{'device':'','name':'screen','x':'700','y':'100','w':'180','h':'320','return_fun':'viewed'}", "{'device':'','err_code':0,'err_msg':'ok'}");
                // The screen view is a PictureBox named by the request's name, placed at the
                // requested bounds.
                var view = (PictureBox)form.Controls.Find("screen", false).Single();
                Assert.Equal(new System.Drawing.Rectangle(700, 100, 180, 320), view.Bounds);
                Assert.Equal(new System.Drawing.Size(90, 160), view.Image.Size);
                // At least two screencaps show the screen is fetched again after the first time.
                Ui.WaitFor(() => Regex.Matches(State("commands"), "exec-out screencap -p").Count >= 2);
                // The move names no device, and the answer is expected with device empty.
                Answered("set_phone_screen_view", "{'name':'screen','x':'100','y':'300','w':'90','h':'160','btf':'1','return_fun':'moved'}", "{'device':'','err_code':0,'err_msg':'ok'}");
                Assert.Equal(new System.Drawing.Rectangle(100, 300, 90, 160), view.Bounds);
            });
        }
    }
}
