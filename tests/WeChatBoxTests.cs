/*
 * Checks MainForm's WeChat boxes: new_wechatbox adds an AppContainer control that runs
 * MiteRen.exe, set_wechatbox moves it, and del_wechatbox removes it and ends its program. Each
 * answer comes back to Home, and Running finds the started program in /proc by its arguments. Each
 * test uses its own box name, because printed output and running processes carry over between
 * tests.
 */
using System.IO;
using Xunit;
using static Tests.EvbeNixTests;

namespace Tests
{
    public class WeChatBoxTests
    {
        static void NewBox(string name, int err_code)
        {
            Send("Home", "new_wechatbox", "{'w':'400','h':'300','x':'10','y':'10','return_webbrowser_name':'Home','text':'" + name + "','return_fun':'boxed'}");
            // Only up to err_code is matched, so the same wait serves a box that started (0) and
            // one whose program is missing (1).
            WaitForPrinted("Home navigate javascript:void(boxed({\"wechatbox_name\":\"" + name + "\",\"err_code\":" + err_code);
        }

        static void DelBox(string name)
        {
            Send("Home", "del_wechatbox", "{'text':'" + name + "','return_webbrowser_name':'Home','return_fun':'unboxed'}");
            WaitForPrinted("Home navigate javascript:void(unboxed({\"wechatbox_name\":\"" + name + "\",\"err_code\":0,\"err_msg\":\"ok\"}))");
        }

        [Fact]
        public void NewWechatboxRunsMiteRenWithItsName()
        {
            WithMainForm(form =>
            {
                NewBox("Box14", 0);
                // The program gets a fixed address and the box name as its two arguments.
                Assert.NotNull(Running("MiteRen.exe\0wx.qq.com\0Box14"));
                DelBox("Box14");
            });
        }

        [Fact]
        public void SetWechatboxMovesItAndAnswersTheFileItRuns()
        {
            WithMainForm(form =>
            {
                NewBox("Box15", 0);
                Send("Home", "set_wechatbox", "{'w':'300','h':'200','x':'100','y':'400','text':'Box15','btf':'1','return_fun':'set','return_webbrowser_name':'Home'}");
                // err_msg holds the full path of the program run, as AppContainer.AppFilenameText_
                // derives it from the working directory.
                WaitForPrinted("Home navigate javascript:void(set({\"wechatbox_name\":\"Box15\",\"err_code\":0,\"err_msg\":\"" + Path.GetFullPath("MiteRen.exe") + "\"}))");
                Assert.Equal(new System.Drawing.Rectangle(100, 400, 300, 200), form.Controls.Find("Box15", false)[0].Bounds);
                DelBox("Box15");
            });
        }

        [Fact]
        public void DelWechatboxEndsItsProgram()
        {
            WithMainForm(form =>
            {
                NewBox("Box16", 0);
                DelBox("Box16");
                // Stop kills the process, but it leaves /proc only once it has ended, hence the
                // wait.
                Ui.WaitFor(() => Running("MiteRen.exe\0wx.qq.com\0Box16") == null);
                Assert.Empty(form.Controls.Find("Box16", false));
            });
        }

        [Fact]
        public void ABoxWhoseProgramIsMissingAnswersAnError()
        {
            // With the program moved aside Process.Start fails, AppContainer.Start catches it and
            // leaves AppProcess null, and the answer is expected to carry err_code 1; finally
            // moves the file back for later tests.
            File.Move("MiteRen.exe", "MiteRen.exe.away");
            try
            {
                WithMainForm(form => NewBox("BoxMissing", 1));
            }
            finally
            {
                File.Move("MiteRen.exe.away", "MiteRen.exe");
            }
        }
    }
}
