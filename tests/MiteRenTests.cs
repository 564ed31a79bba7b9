/*
 * Tests Form1, the window that shows one page and obeys the CBSMessage commands its Home browser
 * receives: retitling, message boxes, notification balloons, speech and unknown names. WithForm
 * builds the form as Program.Main would on the Ui thread and runs the body once the browser has
 * replaced the progress bar, a swap the first test checks on its own. Messages go straight to
 * Ui.Send with their Fdata already written as JSON.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Gecko;
using MiteRen;
using Xunit;

namespace Tests
{
    public class MiteRenTests
    {
        // Form1 as Program.Main makes it, once its page has completed.
        static void WithForm(string title, Action<Form1> body)
        {
            Ui.Run(() =>
            {
                var form = new Form1("127.0.0.1:9/chat", title);
                try
                {
                    form.Show();
                    // The browser control is added only when the page has completed, so its
                    // presence marks a loaded page.
                    Ui.WaitFor(() => form.Controls.OfType<GeckoWebBrowser>().Any());
                    body(form);
                }
                finally
                {
                    form.Close();
                }
            });
        }

        [Fact]
        public void StartShowsTheBrowserOnceThePageCompletesAndInjectsTheScript()
        {
            Ui.Run(() =>
            {
                var form = new Form1("127.0.0.1:9/chat", "wx");
                Assert.Equal("wx", form.Text);
                // Before Show nothing has loaded: only the progress bar is in the form.
                Assert.Single(form.Controls.OfType<ProgressBar>());
                Assert.Empty(form.Controls.OfType<GeckoWebBrowser>());
                form.Show();
                Ui.WaitFor(() => form.Controls.OfType<GeckoWebBrowser>().Any());
                Assert.Empty(form.Controls.OfType<ProgressBar>());
                Assert.Contains(" navigate 127.0.0.1:9/chat", Ui.Printed);
                // After loading, Home is navigated to a javascript: address that runs an injected
                // script; only its start is matched.
                Assert.Contains("Home navigate javascript:var _hmt", Ui.Printed);
                form.Close();
            });
        }

        [Fact]
        public void ShowMessageShowsItsText()
        {
            WithForm("wx", form =>
            {
                // Fdata here is a JSON string literal written by hand, not built by
                // EvbeNixTests.Send.
                Ui.Send("Home", "show_message", "\"hello from the page\"");
                Ui.WaitFor(() => Ui.WasShown("hello from the page"));
            });
        }

        [Fact]
        public void SetFormRenamesOnlyTheDefaultTitle()
        {
            WithForm("wx", form =>
            {
                Ui.Send("Home", "set_form", "{\"user_head_url\":\"h\",\"user_nickname\":\"Alice\"}");
                // Only the default title given to the constructor, wx, is replaced by the
                // nickname.
                Ui.WaitFor(() => form.Text == "Alice");
                Ui.Send("Home", "set_form", "{\"user_head_url\":\"h\",\"user_nickname\":\"Bob\"}");
                // Pump returns false when its condition never holds within the second, so this
                // checks the title stayed Alice after the second set_form.
                Assert.False(Ui.Pump(() => form.Text != "Alice", 1000));
            });
        }

        [Fact]
        public void NotificationRetitlesAndShowsABalloon()
        {
            // The form starts with a title other than the default, yet the notification still
            // retitles it to the message's user_nickname.
            WithForm("Alice", form =>
            {
                Ui.Send("Home", "notification_msg", "{\"user_head_url\":\"h\",\"user_nickname\":\"Carol\",\"msg_text\":\"see you\",\"msg_num\":\"2\",\"msg_nickname\":\"Dave\",\"msg_img\":\"\"}");
                // CloseShown records a balloon as its title, a colon and space, then its text, so
                // a balloon titled Dave(2) with text see you reads Dave(2): see you.
                Ui.WaitFor(() => Ui.WasShown("Dave(2): see you"));
                Assert.Equal("Carol", form.Text);
            });
        }

        [Fact]
        public void SpeakToPrefixesAnyTitleButTheDefault()
        {
            var folder = Path.Combine(Path.GetTempPath(), "espeak-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            var spoken = Path.Combine(folder, "spoken");
            // The script appends its second argument to spoken. Speak runs espeak-ng with -- and
            // the quoted text, so $1 is -- and $2 is the text.
            File.WriteAllText(Path.Combine(folder, "espeak-ng"), "#!/bin/sh\necho \"$2\" >> " + spoken + "\n");
            // WaitForExit makes the script executable before the form can first speak.
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(folder, "espeak-ng")).WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            // Putting the folder first on PATH makes this script the espeak-ng that Speak runs;
            // PATH is restored in finally so later tests run with the old value.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            try
            {
                WithForm("wx", form =>
                {
                    Ui.Send("Home", "speak_to", "\"good day\"");
                    // Waiting for the first line before renaming keeps the two spoken lines in
                    // their order.
                    Ui.WaitFor(() => File.Exists(spoken));
                    Ui.Send("Home", "set_form", "{\"user_head_url\":\"h\",\"user_nickname\":\"Alice\"}");
                    Ui.WaitFor(() => form.Text == "Alice");
                    Ui.Send("Home", "speak_to", "\"good day\"");
                    Ui.WaitFor(() => File.ReadAllLines(spoken).Length == 2);
                });
                // Checked after WithForm has closed the form: under the default title wx the text
                // is spoken as it is, and after renaming it is prefixed with Alice and a colon.
                Assert.Equal(new[] { "good day", "Alice:good day" }, File.ReadAllLines(spoken));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void AnUnknownFnameIsNamedInAMessage()
        {
            WithForm("wx", form =>
            {
                // An empty JSON string as Fdata; the message box names the fname that matched no
                // command.
                Ui.Send("Home", "no_such_command", "\"\"");
                Ui.WaitFor(() => Ui.WasShown("未找到此方法：no_such_command"));
            });
        }
    }
}
