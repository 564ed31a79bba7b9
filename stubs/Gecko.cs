// Stand-in for the GeckoFX browser control (a renderer, not rebuilt here), with only the members
// that MiteRen and EvbeNix call. Navigate prints "<Name> navigate <url>"; a javascript: address is
// only printed, any other is fetched over HTTP and shown as text, then ProgressChanged and
// DocumentCompleted are raised on the thread that made the browser. No script runs: a page
// script's message is a line "<browser name> <event name> <data>" on standard input, or the same
// line handed to GeckoWebBrowser.HandMessage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace Gecko
{
    public static class Xpcom
    {
        public static string ProfileDirectory { get; set; }
    }

    public class GeckoPreferences
    {
        public static readonly GeckoPreferences User = new GeckoPreferences();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string name]
        {
            get { lock (values) return values.TryGetValue(name, out var value) ? value : null; }
            set { lock (values) values[name] = value; }
        }
    }

    public class GeckoProgressEventArgs : EventArgs
    {
        public GeckoProgressEventArgs(long currentProgress, long maximumProgress)
        {
            CurrentProgress = currentProgress;
            MaximumProgress = maximumProgress;
        }

        public long CurrentProgress { get; private set; }
        public long MaximumProgress { get; private set; }
    }

    public class GeckoDocument
    {
        internal Uri Address;
        internal CookieContainer Cookies;

        public string Cookie
        {
            get { return Address == null ? "" : Cookies.GetCookieHeader(Address); }
        }
    }

    public class GeckoWebBrowser : Control
    {
        static readonly List<GeckoWebBrowser> browsers = new List<GeckoWebBrowser>();
        readonly Dictionary<string, Action<string>> listeners = new Dictionary<string, Action<string>>();
        readonly TextBox page = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both };

        static GeckoWebBrowser()
        {
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    HandMessage(line);
            }) { IsBackground = true }.Start();
        }

        public GeckoWebBrowser()
        {
            Document = new GeckoDocument { Cookies = new CookieContainer() };
            Controls.Add(page);
            // The handle ties the browser to the thread that made it: fetches and messages come back there.
            CreateHandle();
            lock (browsers) browsers.Add(this);
        }

        public bool NoDefaultContextMenu { get; set; }
        public GeckoDocument Document { get; private set; }
        /// <summary>The address of the page shown, once it has completed.</summary>
        public Uri Url { get { return Document.Address; } }
        public event EventHandler<GeckoProgressEventArgs> ProgressChanged;
        public event EventHandler DocumentCompleted;

        public void AddMessageEventListener(string eventName, Action<string> action)
        {
            lock (listeners) listeners[eventName] = action;
        }

        /// <summary>Hands "&lt;browser name&gt; &lt;event name&gt; &lt;data&gt;" to that browser's listener, on its thread.</summary>
        public static void HandMessage(string line)
        {
            var parts = line.Split(new[] { ' ' }, 3);
            GeckoWebBrowser browser = null;
            Action<string> listener = null;
            lock (browsers)
                if (parts.Length == 3)
                    browser = browsers.FindLast(b => b.Name == parts[0] && b.listeners.TryGetValue(parts[1], out listener));
            if (browser == null)
                Console.Error.WriteLine("no listener for: " + line);
            else
                browser.BeginInvoke((MethodInvoker)(() => listener(parts[2])));
        }

        public void Navigate(string url)
        {
            Console.WriteLine(Name + " navigate " + url);
            if (url.StartsWith("javascript:"))
                return;
            var address = new Uri(url.Contains("://") ? url : "http://" + url);
            new Thread(() =>
            {
                string text;
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(address);
                    request.CookieContainer = Document.Cookies;
                    request.UserAgent = (string)GeckoPreferences.User["general.useragent.override"];
                    var languages = GeckoPreferences.User["intl.accept_languages"];
                    if (languages != null)
                        request.Headers[HttpRequestHeader.AcceptLanguage] = languages.ToString();
                    using (var response = request.GetResponse())
                    using (var reader = new StreamReader(response.GetResponseStream()))
                        text = reader.ReadToEnd();
                }
                catch (Exception e)
                {
                    text = e.Message;
                }
                BeginInvoke((MethodInvoker)(() =>
                {
                    Document.Address = address;
                    page.Text = text;
                    ProgressChanged?.Invoke(this, new GeckoProgressEventArgs(text.Length, text.Length));
                    DocumentCompleted?.Invoke(this, EventArgs.Empty);
                }));
            }) { IsBackground = true }.Start();
        }

        protected override void Dispose(bool disposing)
        {
            lock (browsers) browsers.Remove(this);
            base.Dispose(disposing);
        }
    }
}
