/*
 * Gives the tests a single STA background thread that runs the forms: Run queues a test body onto
 * it and blocks until the body returns, rethrowing anything it threw. The static constructor tees
 * the console into a buffer that Printed returns, and a timer on that thread closes each message
 * box and balloon and records its text in Shown for WasShown. Pump and WaitFor keep that thread's
 * messages flowing while a test waits, which lets the timer and the forms' events run. Tests are
 * not run in parallel, since they all share the thread, the buffer and Shown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs each test's forms on one UI thread, as a program's Main would, and keeps what the
    /// programs print and the message boxes and notifications they show.
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// Test bodies waiting for the UI thread, which takes them one at a time in the order they
        /// were added.
        /// </summary>
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Locked on itself, since timer ticks and the exception handler add to it while WasShown
        /// and WaitFor read it.
        /// </summary>
        public static readonly List<string> Shown = new List<string>();

        static Ui()
        {
            // Synchronized serializes writes coming from several threads; the Tee still writes
            // everything to the real console too.
            Console.SetOut(TextWriter.Synchronized(new Tee(Console.Out, output)));
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                // A WinForms timer ticks only while this thread pumps messages, in Pump or inside
                // a modal message box's own loop, where CloseShown closes the box so
                // MessageBox.Show returns.
                var watch = new System.Windows.Forms.Timer { Interval = 50 };
                watch.Tick += (s, e) => CloseShown();
                watch.Start();
                // Exceptions from event handlers on this thread are kept in Shown, so they appear
                // in a timed-out WaitFor's message.
                Application.ThreadException += (s, e) => { lock (Shown) Shown.Add(e.Exception.ToString()); };
                // Nothing completes the collection, so this loop waits for ever; the thread is a
                // background one so the test process can still end.
                foreach (var action in work.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true };
            // Has to be set before Start; WinForms expects its thread to be STA.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action body)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            work.Add(() =>
            {
                // done is set in finally so the caller is released even when the body throws.
                try { body(); } catch (Exception e) { error = e; } finally { done.Set(); }
            });
            done.Wait();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static string Printed
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>Pumps the UI thread's messages until the condition holds or the time is up.</summary>
        public static bool Pump(Func<bool> condition, int milliseconds)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            // Checked before any waiting, so a condition that already holds returns true at once.
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                // DoEvents handles the messages of the calling thread, so Pump only helps on the
                // UI thread, where every test calls it inside Run.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public static void WaitFor(Func<bool> condition)
        {
            // The failure message lists everything shown so far.
            Assert.True(Pump(condition, 10000), "timed out; shown: " + string.Join(" | ", Shown));
        }

        /// <summary>Hands a CBSMessage to the named browser, as its page script would send it.</summary>
        public static void Send(string browser, string fname, string fdata)
        {
            // fdata is put in as raw JSON. Example: Send("Home", "show_message", "\"hi\"") hands
            // HandMessage the text Home CBSMessage {"Fname":"show_message","Fdata":"hi"}.
            Gecko.GeckoWebBrowser.HandMessage(browser + " CBSMessage {\"Fname\":\"" + fname + "\",\"Fdata\":" + fdata + "}");
        }

        static string Field(object o, string name)
        {
            // Reads a private instance field by name; it fails with an exception if the type has
            // no such field.
            return (string)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        // Mono draws message boxes and balloons as forms of its own: their text is read, and a
        // message box is answered, as a person would.
        static void CloseShown()
        {
            // Copied with ToList because closing a form changes OpenForms while it is being
            // walked.
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                var kind = form.GetType().Name;
                if (kind == "MessageBoxForm")
                {
                    lock (Shown) Shown.Add(Field(form, "msgbox_text"));
                    form.Close();
                }
                else if (kind == "BalloonWindow")
                {
                    // Kept as title, colon and space, then text, the form WasShown is asked for.
                    lock (Shown) Shown.Add(Field(form, "title") + ": " + Field(form, "text"));
                    form.Close();
                }
            }
        }

        public static bool WasShown(string text)
        {
            lock (Shown) return Shown.Contains(text);
        }

        class Tee : TextWriter
        {
            readonly TextWriter console, copy;

            public Tee(TextWriter console, TextWriter copy)
            {
                this.console = console;
                this.copy = copy;
            }

            public override System.Text.Encoding Encoding
            {
                get { return console.Encoding; }
            }

            public override void Write(char value)
            {
                console.Write(value);
                // Locked on copy, the same lock Printed takes, so a read never overlaps a write;
                // the base TextWriter routes its other Write overloads through Write(char).
                lock (copy) copy.Write(value);
            }
        }
    }
}
