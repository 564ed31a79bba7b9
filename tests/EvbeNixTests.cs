/*
 * Drives MainForm through the messages its page would send and checks what it does in return: the
 * controls it adds, moves and removes, the answers it navigates into a browser as javascript
 * calls, the programs it starts and the files it fetches. Every test runs its body inside
 * WithMainForm on the Ui thread, so the form is built, its Home page completed and the form closed
 * around each body. Send, WaitForPrinted, WithMainForm and Running are shared with the other test
 * classes, which import them with using static.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using EvbeNix;
using Gecko;
using WeChat;
using Xunit;

namespace Tests
{
    public class EvbeNixTests
    {
        // MainForm as Program.Main makes it, once its Home page has completed.
        internal static void WithMainForm(Action<MainForm> body)
        {
            // The form must be made and used on the Ui thread; Run blocks until the body returns
            // and rethrows anything it threw.
            Ui.Run(() =>
            {
                var form = new MainForm(HttpSever.IndexUrl, "");
                try
                {
                    form.Show();
                    // The progress bar leaves the form's controls once Home has completed, so the
                    // body starts against a loaded page.
                    Ui.WaitFor(() => !form.Controls.OfType<ProgressBar>().Any());
                    body(form);
                }
                finally
                {
                    // In finally so that a failed assertion still closes the form, which would
                    // otherwise stay open on the shared thread into the next test.
                    form.Close();
                }
            });
        }

        /// <summary>The page sends its data as a JSON string; ' stands for " here.</summary>
        internal static void Send(string browser, string fname, string data)
        {
            // Backslashes are doubled before quotes are escaped; the other order would double the
            // backslashes just added for the quotes. Example: {'a':'b'} becomes "{\"a\":\"b\"}", a
            // JSON string whose content the handler parses as JSON once more.
            Ui.Send(browser, fname, "\"" + data.Replace('\'', '"').Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
        }

        internal static void WaitForPrinted(string text)
        {
            // Printed is never cleared, so text printed by an earlier test also counts; this is
            // why the tests give their browsers, boxes and timers names used nowhere else.
            Ui.WaitFor(() => Ui.Printed.Contains(text));
        }

        [Fact]
        public void StartShowsTheVersionAndTheServedHomePage()
        {
            WithMainForm(form =>
            {
                Assert.Equal("聚客微信多开助手v1.0.0", form.Text);
                Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
                // Each navigation is expected in the printed output as the browser's name,
                // navigate, then the address.
                Assert.Contains(" navigate " + HttpSever.IndexUrl, Ui.Printed);
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    // The served home page must be exactly www/index.html, read relative to the
                    // working directory.
                    Assert.Equal(File.ReadAllText(Path.Combine("www", "index.html")), client.DownloadString(HttpSever.IndexUrl));
                    // An unknown path must fail with 404 rather than return an empty page;
                    // WebClient throws WebException on any error status.
                    var missing = Assert.Throws<WebException>(() => client.DownloadString(HttpSever.IndexUrl + ".missing"));
                    Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
                }
            });
        }

        [Fact]
        public void ShowMessageAndAnUnknownFnameShowMessages()
        {
            WithMainForm(form =>
            {
                Send("Home", "show_message", "shown by EvbeNix");
                Send("Home", "no_such_command", "");
                // Both message boxes are waited for in one condition, so the order in which
                // CloseShown records them does not matter.
                Ui.WaitFor(() => Ui.WasShown("shown by EvbeNix") && Ui.WasShown("未找到此方法：no_such_command"));
            });
        }

        static void NewWebbrowser(string name)
        {
            // x, y, w and h arrive as strings; the test expects them as the browser's Bounds, and
            // the answer goes back to Home with err_code 0.
            Send("Home", "new_webbrowser", "{'x':'10','y':'20','w':'300','h':'200','url':'127.0.0.1:9/p','text':'" + name + "','return_fun':'made'}");
            WaitForPrinted("Home navigate javascript:void(made({\"webbrowser_name\":\"" + name + "\",\"err_code\":0,\"err_msg\":\"ok\"}))");
        }

        [Fact]
        public void NewWebbrowserAddsANamedBrowserAndAnswersThePageThatAsked()
        {
            WithMainForm(form =>
            {
                NewWebbrowser("b3");
                // Find with false searches only the form's own controls; Single fails if the name
                // is missing or present twice.
                var browser = (GeckoWebBrowser)form.Controls.Find("b3", false).Single();
                Assert.Equal(new System.Drawing.Rectangle(10, 20, 300, 200), browser.Bounds);
                Assert.Contains("b3 navigate 127.0.0.1:9/p", Ui.Printed);
                // Once its page has completed, a page from another address than Home's commands nothing.
                Ui.WaitFor(() => form.Controls.Find("geckoWebBrowserProgressBarb3", false).Length == 0);
                // b3's message is sent before Home's, and the test takes Home's box appearing as
                // time enough for b3's box to have appeared too, had it been obeyed.
                Send("b3", "show_message", "from another address");
                Send("Home", "show_message", "from Home");
                Ui.WaitFor(() => Ui.WasShown("from Home"));
                Assert.False(Ui.WasShown("from another address"));
            });
        }

        [Fact]
        public void SetWebbrowserMovesTheBrowserAndAnswersInIt()
        {
            WithMainForm(form =>
            {
                NewWebbrowser("b4");
                // The fields come in a different order than new_webbrowser's and url is empty;
                // with no return_webbrowser_name the answer is expected in b4, the browser that
                // was moved.
                Send("Home", "set_webbrowser", "{'w':'400','h':'250','x':'50','y':'60','text':'b4','url':'','btf':'1','return_fun':'moved'}");
                WaitForPrinted("b4 navigate javascript:void(moved({\"webbrowser_name\":\"b4\",\"err_code\":0,\"err_msg\":\"ok\"}))");
                Assert.Equal(new System.Drawing.Rectangle(50, 60, 400, 250), form.Controls.Find("b4", false).Single().Bounds);
            });
        }

        [Fact]
        public void DelWebbrowserRemovesItAndAnswersOnlyWhereItIsAsked()
        {
            WithMainForm(form =>
            {
                NewWebbrowser("b5");
                NewWebbrowser("b6");
                // With return_webbrowser_name the answer goes to that browser; b6 is deleted
                // without one, and once it is gone no answer naming b6 may have been printed.
                Send("Home", "del_webbrowser", "{'text':'b5','return_webbrowser_name':'Home','return_fun':'gone'}");
                WaitForPrinted("Home navigate javascript:void(gone({\"webbrowser_name\":\"b5\",\"err_code\":0,\"err_msg\":\"ok\"}))");
                Assert.Empty(form.Controls.Find("b5", false));
                Send("Home", "del_webbrowser", "{'text':'b6','return_fun':'gone'}");
                Ui.WaitFor(() => form.Controls.Find("b6", false).Length == 0);
                Assert.DoesNotContain("gone({\"webbrowser_name\":\"b6\"", Ui.Printed);
            });
        }

        [Fact]
        public void MobileFormBoxIsAddedOverItsBrowserAndRemoved()
        {
            WithMainForm(form =>
            {
                Send("Home", "new_mobileformbox", "{'w':'200','h':'300','x':'600','y':'50','url':'127.0.0.1:9/m'}");
                Ui.WaitFor(() => form.Controls.Find("MobileFormBox", false).Length == 1);
                // Controls[0] is the front of the form's z-order, so the transparent box is
                // expected to lie over its browser.
                Assert.IsType<TransparentPanel>(form.Controls[0]);
                Assert.Equal(new System.Drawing.Rectangle(600, 50, 200, 300), form.Controls.Find("MobileFormBoxWB", false).Single().Bounds);
                Send("Home", "del_mobileformbox", "");
                // Both the box and its browser, MobileFormBoxWB, must go.
                Ui.WaitFor(() => form.Controls.Find("MobileFormBox", false).Length == 0 && form.Controls.Find("MobileFormBoxWB", false).Length == 0);
            });
        }

        [Fact]
        public void MinimizeHidesTheWindow()
        {
            WithMainForm(form =>
            {
                Send("Home", "minimize", "");
                Ui.WaitFor(() => !form.Visible);
            });
        }

        [Fact]
        public void CloseWindowClosesIt()
        {
            WithMainForm(form =>
            {
                Send("Home", "close_window", "");
                // A form shown without a modal loop is disposed by Close, so IsDisposed marks that
                // close_window really closed it.
                Ui.WaitFor(() => form.IsDisposed);
            });
        }

        [Fact]
        public void NewWindowStartsMiteRenWithTheAddressAndTitle()
        {
            WithMainForm(form =>
            {
                Send("Home", "new_window", "{'url':'127.0.0.1:9/w','text':'Window Nine'}");
                string process = null;
                // /proc's cmdline separates arguments with NUL bytes, so this matches MiteRen.exe
                // followed by exactly these two arguments, whatever path precedes it. The id is
                // carried out of the condition by the assignment inside the lambda.
                Ui.WaitFor(() => (process = Running("MiteRen.exe\0127.0.0.1:9/w\0Window Nine")) != null);
                // Killed so the started program does not outlive the test.
                System.Diagnostics.Process.GetProcessById(int.Parse(process)).Kill();
            });
        }

        /// <summary>The id of a running process whose command line holds the text.</summary>
        internal static string Running(string commandLine)
        {
            // Only the directories of /proc named by digits are processes; FirstOrDefault gives
            // null when no command line matches.
            return Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(id => id.All(char.IsDigit)).FirstOrDefault(id =>
            {
                // A process can end between listing and reading, so an unreadable cmdline counts
                // as no match.
                try { return File.ReadAllText("/proc/" + id + "/cmdline").Contains(commandLine); }
                catch (IOException) { return false; }
            });
        }

        [Fact]
        public void DownloadFileSavesTheAddress()
        {
            WithMainForm(form =>
            {
                // GetTempFileName creates an empty file, so the wait holds only once the download
                // has written the page into it.
                var file = Path.GetTempFileName();
                Send("Home", "download_file", "{'url':'" + HttpSever.IndexUrl + "','file':'" + file + "'}");
                // Reread on every pump, so a file caught half written only fails that round.
                Ui.WaitFor(() => File.ReadAllText(file) == File.ReadAllText(Path.Combine("www", "index.html")));
            });
        }
    }
}
