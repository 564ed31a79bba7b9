using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows.Forms;

using WeChat;

namespace EvbeNix
{
	/// <summary>
	/// Calls the page function fun in the browser WB_name while the time lies between start_time
	/// and end_time (empty: no bound). trigger_type "1": daily at the time of day trigger_time
	/// (HH:mm:ss); otherwise every trigger_time seconds. isreset "1" or "true": it keeps firing,
	/// else once.
	/// </summary>
	public class TaskTimer
	{
		public string name;
		public string fun;
		public string WB_name;
		public string start_time;
		public string end_time;
		public string trigger_type;
		public string trigger_time;
		public string isreset;
		public bool isstart;
		/// <summary>Milliseconds to the next run.</summary>
		public double interval;

		private Form form;
		private System.Timers.Timer timer;
		private WeChatApi wechatapi = new WeChatApi();

		public TaskTimer(Form form, string WB_name, string fun, string name, string start_time, string end_time, string trigger_type, string trigger_time, string isreset)
		{
			this.form = form;
			this.WB_name = WB_name;
			this.fun = fun;
			this.name = name;
			this.start_time = start_time;
			this.end_time = end_time;
			this.trigger_type = trigger_type;
			this.trigger_time = trigger_time;
			this.isreset = isreset;
			interval = NextInterval(DateTime.Now);
			timer = new System.Timers.Timer(interval);
			timer.AutoReset = false;
			// Elapsed is raised on the form's thread, where its browsers live.
			timer.SynchronizingObject = form;
			timer.Elapsed += Elapsed;
			timer.Start();
			isstart = true;
		}

		public void stop()
		{
			timer.Stop();
			timer.Dispose();
			isstart = false;
		}

		private double NextInterval(DateTime now)
		{
			if (trigger_type == "1")
			{
				DateTime next = now.Date + TimeSpan.Parse(trigger_time);
				if (next <= now)
				{
					next = next.AddDays(1);
				}
				return (next - now).TotalMilliseconds;
			}
			return double.Parse(trigger_time) * 1000;
		}

		private void Elapsed(object sender, ElapsedEventArgs e)
		{
			if (!isstart)
			{
				return;
			}
			DateTime now = DateTime.Now;
			if ((start_time == "" || now >= DateTime.Parse(start_time)) && (end_time == "" || now <= DateTime.Parse(end_time)))
			{
				wechatapi.Answer(form, WB_name, fun, new Dictionary<string, object> { { "name", name } });
			}
			if (isreset == "1" || isreset == "true")
			{
				interval = NextInterval(now);
				timer.Interval = interval;
				timer.Start();
			}
			else
			{
				isstart = false;
			}
		}
	}
}
