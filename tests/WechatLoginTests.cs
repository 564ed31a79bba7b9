/*
 * Tests the web-chat functions through the Home browser: each request is sent with Send, then the
 * test waits for a printed navigation that calls the function's name plus "_done". Login opens a
 * session for a name, and later calls use that name to send a message, list contacts or log out. A
 * name that is not logged in, or has logged out, gets err_code 1.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static Tests.EvbeNixTests;

namespace Tests
{
    /// <summary>The web-chat logins, against the outside servers' stand-in (test.sh).</summary>
    public class WechatLoginTests
    {
        static void Call(string fname, string name, string more, string answer)
        {
            Send("Home", fname, "{'name':'" + name + "'," + more + "'return_webbrowser_name':'Home','return_fun':'" + fname + "_done'}");
            // Single quotes in the answer become double quotes, so the expected text has the JSON
            // form of the printed callback.
            WaitForPrinted("Home navigate javascript:void(" + fname + "_done({\"name\":\"" + name + "\"," + answer.Replace('\'', '"'));
        }

        static void Login(string name)
        {
            Call("new_wechatlogin", name, "'x':'300','y':'200','w':'150','h':'150',", "'err_code':0,'err_msg':'','nickname':'Stand-in User'}))");
        }

        [Fact]
        public void NewWechatloginShowsTheQrCodeThenAnswersTheNickname()
        {
            WithMainForm(form =>
            {
                PictureBox qrcode = null;
                var shown = "";
                form.ControlAdded += (s, e) =>
                {
                    qrcode = (PictureBox)e.Control;
                    // The bounds and image size are recorded when the control is added, because
                    // the box is gone by the time Login returns.
                    shown = qrcode.Bounds + " " + qrcode.Image.Size;
                };
                Login("login31");
                // The box takes the requested x 300, y 200, w 150, h 150, but its image is 200 by
                // 200.
                Assert.Equal(new Rectangle(300, 200, 150, 150) + " " + new Size(200, 200), shown);
                Assert.DoesNotContain(qrcode, form.Controls.Cast<Control>());
            });
        }

        [Fact]
        public void DelWechatloginLogsOutAndForgetsTheSession()
        {
            WithMainForm(form =>
            {
                Login("login32");
                Call("del_wechatlogin", "login32", "", "'err_code':0,'err_msg':'ok'}))");
                Call("set_webwxsendmsg", "login32", "'to_user':'@alice','content':'too late',", "'err_code':1,'err_msg':'未登录：login32'}))");
            });
        }

        [Fact]
        public void SetWebwxsendmsgAnswersTheServicesResult()
        {
            WithMainForm(form =>
            {
                Login("login33");
                // The expected answer stops just after the msg_id opening, so the id itself is not
                // checked.
                Call("set_webwxsendmsg", "login33", "'to_user':'@alice','content':'hello Alice',", "'err_code':0,'err_msg':'','msg_id':'");
                Call("set_webwxsendmsg", "login33", "'to_user':'@nobody','content':'hello?',", "'err_code':1204,'err_msg':'no such user: @nobody','msg_id':''}))");
            });
        }

        [Fact]
        public void GetMemberlistAnswersTheContactsOfALoggedInName()
        {
            WithMainForm(form =>
            {
                Call("get_memberlist", "login34", "", "'err_code':1,'err_msg':'未登录：login34'}))");
                Login("login34");
                Call("get_memberlist", "login34", "", "'err_code':0,'err_msg':'','member_list':[{'UserName':'@alice','NickName':'Alice','RemarkName':'Ali'},{'UserName':'@bob','NickName':'Bob','RemarkName':''}]}))");
            });
        }
    }
}
