/*
 * Checks MainForm's task timers: new_tasktimer makes a named timer that calls a function in a
 * browser at a pace or at a time of day, del_tasktimer removes it and query_tasktimer describes
 * timers. Every timer here calls its name followed by _fun in Home, so Calls counts how often a
 * timer fired from the printed navigations. Each test deletes its timers before the form closes,
 * and Delete waits a moment for the deletions to be handled.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.EvbeNixTests;

namespace Tests
{
    public class TaskTimerTests
    {
        static void NewTimer(string name, string start_time, string end_time, string trigger_type, string trigger_time, string isreset)
        {
            // trigger_type 0 repeats every trigger_time seconds and 1 fires each day at
            // trigger_time as HH:mm:ss; an empty start_time or end_time sets no limit, and isreset
            // 0 makes the timer fire once.
            Send("Home", "new_tasktimer", "{'wb_name':'Home','fun':'" + name + "_fun','name':'" + name + "','start_time':'" + start_time + "','end_time':'" + end_time
                + "','trigger_type':'" + trigger_type + "','trigger_time':'" + trigger_time + "','isreset':'" + isreset + "'}");
        }

        static int Calls(string name)
        {
            // Regex.Escape because the call text holds parentheses, braces and dots that would
            // otherwise be read as pattern syntax.
            return Regex.Matches(Ui.Printed, Regex.Escape("Home navigate javascript:void(" + name + "_fun({\"name\":\"" + name + "\"}))")).Count;
        }

        static void Wait(int milliseconds)
        {
            // A condition that never holds makes Pump run for the whole time, handling the UI
            // thread's messages, timer ticks included, before returning false.
            Ui.Pump(() => false, milliseconds);
        }

        static void Delete(params string[] names)
        {
            foreach (var name in names)
                Send("Home", "del_tasktimer", "{'name':'" + name + "'}");
            // Gives the deletions time to be handled before the body goes on or the form closes.
            Wait(300);
        }

        [Fact]
        public void NewTasktimerCallsItsFunctionAtItsPaceAndRefusesAnEmptyTimeOrATakenName()
        {
            WithMainForm(form =>
            {
                NewTimer("pace", "", "", "0", "1", "1");
                // A one second pace must fire at least twice within WaitFor's ten seconds.
                Ui.WaitFor(() => Calls("pace") >= 2);
                NewTimer("pace", "", "", "0", "5", "1");
                NewTimer("no_time", "", "", "0", "", "1");
                // The taken name pace and the empty trigger_time are both refused with a message
                // box, each naming its timer.
                Ui.WaitFor(() => Ui.WasShown("不能重复创建同一任务定时器名称：pace") && Ui.WasShown("执行时间不能为空，定时器名称：no_time"));
                Delete("pace");
            });
        }

        [Fact]
        public void DelTasktimerStopsItsCalls()
        {
            WithMainForm(form =>
            {
                NewTimer("deleted", "", "", "0", "1", "1");
                // Exactly one call before deleting; then 1.5 seconds, more than one interval, must
                // pass without another.
                Ui.WaitFor(() => Calls("deleted") == 1);
                Delete("deleted");
                Wait(1500);
                Assert.Equal(1, Calls("deleted"));
            });
        }

        [Fact]
        public void QueryTasktimerAnswersAllTimersOrOneByName()
        {
            WithMainForm(form =>
            {
                NewTimer("q1", "", "", "0", "30", "1");
                // q2 ends far ahead and does not reset; its answer below shows isstart True and
                // interval 60000, trigger_time's 60 seconds in milliseconds.
                NewTimer("q2", "", "2099-01-01 00:00:00", "0", "60", "0");
                Wait(500);
                Send("Home", "query_tasktimer", "{'name':'','return_fun':'all','wb_name':'Home'}");
                Send("Home", "query_tasktimer", "{'name':'q2','return_fun':'one','wb_name':'Home'}");
                // Each timer is answered as its own JSON string under a key counted from 0, hence
                // the escaped quotes; asked by name, q2 stands alone under key 0.
                WaitForPrinted("Home navigate javascript:void(one({\"0\":\"{\\\"name\\\":\\\"q2\\\",\\\"fun\\\":\\\"q2_fun\\\",\\\"wb_name\\\":\\\"Home\\\",\\\"start_time\\\":\\\"\\\",\\\"end_time\\\":\\\"2099-01-01 00:00:00\\\",\\\"trigger_time\\\":\\\"60\\\",\\\"trigger_type\\\":\\\"0\\\",\\\"isreset\\\":\\\"0\\\",\\\"isstart\\\":\\\"True\\\",\\\"interval\\\":\\\"60000\\\"}\"}))");
                var all = Regex.Match(Ui.Printed, @"Home navigate javascript:void\(all\((.*)\)\)").Groups[1].Value;
                Assert.Contains("\\\"name\\\":\\\"q1\\\"", all);
                Assert.Contains("\\\"name\\\":\\\"q2\\\"", all);
                // With an empty name all timers come back, so a second key, 1, is present.
                Assert.Contains("\"1\":", all);
                Delete("q1", "q2");
            });
        }

        [Fact]
        public void ATimerCallsOnlyBetweenItsStartAndEndTime()
        {
            WithMainForm(form =>
            {
                var now = DateTime.Now;
                NewTimer("ended", "", now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss"), "0", "1", "1");
                NewTimer("not_begun", now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"), "", "0", "1", "1");
                NewTimer("within", now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss"), now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"), "0", "1", "1");
                Ui.WaitFor(() => Calls("within") >= 2);
                // ended's end passed a minute ago and not_begun's start is an hour away, so
                // neither may call while within, whose span holds now, calls twice.
                Assert.Equal(0, Calls("ended") + Calls("not_begun"));
                Delete("ended", "not_begun", "within");
            });
        }

        [Fact]
        public void ADailyTimerFiresAtItsTimeOfDay()
        {
            WithMainForm(form =>
            {
                // Two seconds ahead: no call after one second, then exactly one.
                NewTimer("daily", "", "", "1", DateTime.Now.AddSeconds(2).ToString("HH:mm:ss"), "1");
                // A time of day already past today waits for tomorrow: about 86,400,000 ms less
                // the 2 seconds, so about 86,398,000, inside the checked range with room to spare.
                NewTimer("passed", "", "", "1", DateTime.Now.AddSeconds(-2).ToString("HH:mm:ss"), "1");
                Wait(1000);
                Assert.Equal(0, Calls("daily"));
                Ui.WaitFor(() => Calls("daily") == 1);
                Send("Home", "query_tasktimer", "{'name':'passed','return_fun':'daily_query','wb_name':'Home'}");
                var interval = "";
                // The answer's quotes are escaped, so the pattern looks for interval, backslashed
                // quotes and a colon, then the number, which may carry a fraction.
                Ui.WaitFor(() => (interval = Regex.Match(Ui.Printed, @"daily_query.*interval\\"":\\""([\d.]+)").Groups[1].Value) != "");
                Assert.InRange(double.Parse(interval), 86390000, 86400000);
                Delete("daily", "passed");
            });
        }

        [Fact]
        public void ATimerFiresOnceUnlessItIsReset()
        {
            WithMainForm(form =>
            {
                NewTimer("once", "", "", "0", "1", "0");
                // isreset true is taken like 1: again keeps calling, while once stays at a single
                // call after again's third.
                NewTimer("again", "", "", "0", "1", "true");
                Ui.WaitFor(() => Calls("again") >= 3);
                Assert.Equal(1, Calls("once"));
                Delete("once", "again");
            });
        }
    }
}
