using Gecko;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Speech.Synthesis;
using Newtonsoft.Json.Linq;

namespace MiteRen
{
    public partial class Form1 : Form
    {
        GeckoWebBrowser geckoWebBrowser = new GeckoWebBrowser { Dock = DockStyle.Fill };
        Form AppForm = null;
        public Form1(string DefaultUrl, string FormText)
        {
            InitializeComponent();
            this.Text = FormText;
            this.BackColor = Color.Red;
            // With the transparency key equal to the red background, any red area of the form
            // shows through until the browser control covers it.
            this.TransparencyKey = this.BackColor;
            // A new timestamped profile is made on every start, so runs share no browser state.
            // Two starts within the same second share one directory.
            var profileName = DateTime.Now.ToString("yyyyMMddHHmmss");
            var profileDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.Combine("Geckofx", profileName));
            if (!Directory.Exists(profileDirectory))
                Directory.CreateDirectory(profileDirectory);
            // This is set right after the directory is created so the browser opens with that
            // profile.
            Xpcom.ProfileDirectory = profileDirectory;
            geckoWebBrowser.Navigate(DefaultUrl);
            geckoWebBrowser.Name = "Home";
            geckoWebBrowser.Text = "Home";
            Gecko.GeckoPreferences.User["intl.accept_languages"] = "cn-zh";//简体中文
            Gecko.GeckoPreferences.User["gfx.font_rendering.graphite.enabled"] = true;
            geckoWebBrowser.BringToFront();
            var progressBar = new ProgressBar();
            progressBar.Name = "geckoWebBrowserProgressBar";
            progressBar.Width = this.Width;
            progressBar.Height = 5;
            this.Controls.Add(progressBar);
            geckoWebBrowser.ProgressChanged += ((sender, e) => webBrowser1_ProgressChanged(progressBar, geckoWebBrowser, sender, e));
            geckoWebBrowser.DocumentCompleted += ((sender, e) => WebBrowser_document(this, progressBar, geckoWebBrowser, sender, e));
        }
        private void webBrowser1_ProgressChanged(ProgressBar progressBar, GeckoWebBrowser wB, object sender, GeckoProgressEventArgs e)
        {
            progressBar.Visible = true;
            // Events with zero progress or zero maximum are skipped. Convert.ToInt32 throws if a
            // value is beyond Int32 range.
            if (e.CurrentProgress > 0 && e.MaximumProgress > 0)
            {
                progressBar.Maximum = Convert.ToInt32(e.MaximumProgress);//进度条的最大值为网页还没下载的数据的长度
                progressBar.Step = Convert.ToInt32(e.CurrentProgress) - progressBar.Value;//进度条的进度 为当前已经下载网页的数据大小
                // PerformStep adds Step to Value and stops at Maximum, so the step is what has loaded
                // since the last event: with Maximum 1000, progress 300 then 600 gives Value 300, then 600.
                progressBar.PerformStep();//进度条滚动到当前下载数据大小的值
            }
        }


        private void WebBrowser_document(Form form, ProgressBar progressBar, GeckoWebBrowser wB, object sender, EventArgs e)
        {
            // The browser is only added once a document has completed, so nothing shows before the
            // first load.
            form.Controls.Add(wB);//添加新控件
            form.Controls.Remove(progressBar);//移除进度条控件
            string jsStr = "var _hmt = _hmt || [];"
            + "(function() { var hm = document.createElement('script'); hm.src = 'https://notify.example/web/notification_message.js'; var s = document.getElementsByTagName('script')[0]; s.parentNode.insertBefore(hm, s);})();";
            // The injected code inserts the script before the page's first script element, so the
            // page must already contain one.
            wB.Navigate("javascript:" + jsStr);
            // The name must match the event name the page script sends.
            wB.AddMessageEventListener("CBSMessage", s => CBSMessage(wB, s));
        }

        //js调用的方法
        void CBSMessage(GeckoWebBrowser geckoWebBrowser, string s)
        {
            var name = geckoWebBrowser.Name;
            // Invalid JSON throws here. A missing Fname or Fdata key gives null, and ToString then
            // throws.
            JObject json = JObject.Parse(s);
            string Fname = json["Fname"].ToString();
            string Fdata = json["Fdata"].ToString();
            using (BackgroundWorker wk = new BackgroundWorker())
            {
                wk.RunWorkerCompleted += CBSMessage_RunWorkerCompleted;
                wk.DoWork += CBSMessage_DoWork;
                var arr = new string[] { name, Fname, Fdata };
                // DoWork only passes the array through, so the switch runs in RunWorkerCompleted.
                wk.RunWorkerAsync(arr);
            }
        }
        void CBSMessage_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = e.Argument;
        }
        void CBSMessage_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var arr = (string[])e.Result;
            var wbName = arr[0];
            var Fname = arr[1];
            var Fdata = arr[2];
            switch (Fname)
            {
                case "show_message":
                    showMessage(Fdata);
                    break;
                case "set_form":
                    set_form(Fdata);
                    break;
                case "notification_msg":
                    notification_message(this, wbName, Fdata);
                    break;
                case "speak_to":
                    SpeakTo(Fdata);
                    break;
                default:
                    noMessage(Fname);
                    break;

            }
        }

        void noMessage(string s)
        {
            MessageBox.Show("未找到此方法：" + s);
        }
        void showMessage(string s)
        {
            MessageBox.Show(s);
        }
        //设置窗口头像和名称
        void set_form(string Data)
        {
            JObject json = JObject.Parse(Data);
            string user_head_url = json["user_head_url"].ToString();
            string user_nickname = json["user_nickname"].ToString();
            // The window is renamed only while it keeps the default title, so only the first
            // set_form counts.
            if (this.Text == "wx")
            {
                this.Text = user_nickname;
            }
        }

        public void notification_message(Form form, string wbName, string Data)
        {
            JObject json = JObject.Parse(Data);
            string user_head_url = json["user_head_url"].ToString();
            string user_nickname = json["user_nickname"].ToString();
            string msg_text = json["msg_text"].ToString();
            string msg_num = json["msg_num"].ToString();
            string msg_nickname = json["msg_nickname"].ToString();
            string msg_img = json["msg_img"].ToString();
            // This retitles the window every time, which changes the prefix SpeakTo adds.
            form.Text = user_nickname;
            if (AppForm == null || AppForm.IsDisposed)
            {
                AppForm = form;
            }
            using (BackgroundWorker wk = new BackgroundWorker())
            {
                wk.RunWorkerCompleted += notification_message_RunWorkerCompleted;
                wk.DoWork += notification_message_DoWork;
                var arr = new string[] { user_head_url, user_nickname, msg_text, msg_num, msg_nickname, msg_img };
                wk.RunWorkerAsync(arr);
            }
        }


        void notification_message_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = e.Argument;
        }
        void notification_message_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The indexes must match the array order built in notification_message.
            var arr = (string[])e.Result;
            NotifyIcon notifyIcon = new NotifyIcon();
            notifyIcon.Icon = AppForm.Icon;
            notifyIcon.Visible = true;
            notifyIcon.BalloonTipTitle = arr[4] + "(" + arr[3] + ")";
            notifyIcon.BalloonTipText = arr[2];
            // Clicking the notification brings the chat window forward.
            notifyIcon.BalloonTipClicked += (s, ev) =>
            {
                AppForm.Show();
                AppForm.WindowState = FormWindowState.Normal;
                AppForm.Activate();
            };
            notifyIcon.ShowBalloonTip(5000);
            // The icon leaves the tray with the window.
            this.FormClosed += (s, ev) => notifyIcon.Dispose();
        }

        private void button1_Click_1(object sender, EventArgs e)
        {
        }

        public void SpeakTo(string SpeakText)
        {
            // With title X and text "hi", the spoken text is "X:hi".
            if (this.Text != "wx")
            {
                SpeakText = this.Text + ":" + SpeakText;
            }
            SpeechSynthesizer ss = new SpeechSynthesizer();
            ss.SetOutputToDefaultAudioDevice();
            // Speak blocks until speech ends, and the window stays unresponsive during that time.
            ss.Speak(SpeakText);
            ss.Dispose();
        }
    }
}
