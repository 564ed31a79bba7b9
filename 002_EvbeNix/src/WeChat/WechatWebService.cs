/*
 * Runs web-chat logins and chat calls for the page, keyed by a login name. new_wechatlogin starts
 * Login on a BackgroundWorker, which shows the QR code, polls until the login is confirmed, reads
 * the session keys and calls webwxinit. The session is stored before the login ends but is usable
 * only once init has set self. Logout, sending and the contact list go through Session, which
 * finds that session and always answers the page through WeChatApi.Answer. Post and Request share
 * the session's cookies and keys across every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows.Forms;

using Ralnerio;

namespace WeChat
{
	/// <summary>
	/// Web-chat logins: one WeChatWebInfo session a login name, over the web-chat service's HTTP
	/// protocol with the session's CookieContainer. The login service's address is login_url in
	/// evbenix.json.
	/// </summary>
	public class WechatWebService
	{
		/// <summary>
		/// A name maps to one session, and a new login under the same name replaces the old one. An
		/// entry is removed on a failed login or on logout.
		/// </summary>
		private Dictionary<string, WeChatWebInfo> sessions = new Dictionary<string, WeChatWebInfo>();
		private JavaScriptSerializer json = new JavaScriptSerializer();
		private WeChatApi wechatapi = new WeChatApi();

		/// <summary>
		/// Shows the login QR code at x, y, w, h, waits in the background until the login is
		/// confirmed, reads the session and answers {name, nickname, err_code, err_msg}.
		/// </summary>
		public void new_wechatlogin(Form form, string Data)
		{
			var data = json.Deserialize<Dictionary<string, object>>(Data);
			WeChatWebInfo info = new WeChatWebInfo();
			info.Name = data["name"].ToString();
			info.form = form;
			info.qrcode_img_x = int.Parse(data["x"].ToString());
			info.qrcode_img_y = int.Parse(data["y"].ToString());
			info.qrcode_img_w = int.Parse(data["w"].ToString());
			info.qrcode_img_h = int.Parse(data["h"].ToString());
			info.return_webbrowser_name = data["return_webbrowser_name"].ToString();
			info.return_fun = data["return_fun"].ToString();
			info.cookieContainer = new CookieContainer();
			// "e" followed by 9 and then 6 random digits, for example "e123456789654321". Post
			// sends it in every BaseRequest.
			info.deviceId = "e" + new Random().Next(100000000, 999999999) + new Random().Next(100000, 999999);
			sessions[info.Name] = info;

			BackgroundWorker bw = new BackgroundWorker();
			bw.WorkerReportsProgress = true;
			// Login runs on a worker thread. ProgressChanged and RunWorkerCompleted come back on
			// the synchronization context of the thread that called RunWorkerAsync, so the form's
			// controls are touched there when called from the form.
			bw.DoWork += (sender, e) => Login(bw, info, e);
			bw.ProgressChanged += (sender, e) =>
			{
				PictureBox qrcode = new PictureBox();
				qrcode.Name = "qrcode_" + info.Name;
				qrcode.SizeMode = PictureBoxSizeMode.Zoom;
				qrcode.SetBounds(info.qrcode_img_x, info.qrcode_img_y, info.qrcode_img_w, info.qrcode_img_h);
				qrcode.Image = (Image)e.UserState;
				form.Controls.Add(qrcode);
				qrcode.BringToFront();
			};
			bw.RunWorkerCompleted += (sender, e) =>
			{
				// The QR picture is found by its name and removed whether the login succeeded or
				// failed.
				foreach (Control qrcode in form.Controls.Find("qrcode_" + info.Name, false))
				{
					form.Controls.Remove(qrcode);
					qrcode.Dispose();
				}
				// When Login threw, e.Result must not be read, so the exception's message becomes
				// err_code 1.
				var result = e.Error != null ? Result(info.Name, 1, e.Error.Message) : (Dictionary<string, object>)e.Result;
				// err_code is a boxed int, so Equals compares values; == on object would compare
				// references.
				if (e.Error != null || !result["err_code"].Equals(0))
				{
					sessions.Remove(info.Name);
				}
				wechatapi.Answer(form, info.return_webbrowser_name, info.return_fun, result);
			};
			bw.RunWorkerAsync();
		}

		private void Login(BackgroundWorker bw, WeChatWebInfo info, DoWorkEventArgs e)
		{
			string login_url = new Downloadandupdate().Read("evbenix.json")["login_url"].ToString();
			string jslogin = Request(info, login_url + "/jslogin?appid=wx782c26e4c19acffb&fun=new&lang=zh_CN&_=" + Time(), null);
			info.uuid = Regex.Match(jslogin, "window.QRLogin.uuid = \"(.*?)\"").Groups[1].Value;
			using (WebClient client = new WebClient())
			{
				// The image goes to ProgressChanged as UserState so that the picture is built on
				// the form's thread.
				bw.ReportProgress(0, Image.FromStream(new MemoryStream(client.DownloadData(login_url + "/qrcode/" + info.uuid))));
			}
			info.tip = 1;
			// On 408 the loop polls again unchanged, and on 201 it polls with tip 0. On 200 it
			// takes the redirect address and stops. Any other code, including an empty one where
			// no match was found, throws and ends the worker with an Error.
			while (info.redirect_url == null)
			{
				string poll = Request(info, login_url + "/cgi-bin/mmwebwx-bin/login?loginicon=true&uuid=" + info.uuid + "&tip=" + info.tip + "&_=" + Time(), null);
				string code = Regex.Match(poll, @"window.code=(\d+);").Groups[1].Value;
				if (code == "200")
				{
					info.redirect_url = Regex.Match(poll, "window.redirect_uri=\"(.*?)\"").Groups[1].Value;
				}
				else if (code == "201")
				{
					info.tip = 0;
				}
				else if (code != "408")
				{
					throw new WebException("login: window.code=" + code);
				}
			}
			info.base_url = info.redirect_url.Substring(0, info.redirect_url.LastIndexOf('/'));
			string page = Request(info, info.redirect_url + "&fun=new&version=v2", null);
			// A missing tag leaves the field as an empty string.
			info.skey = Regex.Match(page, "<skey>(.*?)</skey>").Groups[1].Value;
			info.wxsid = Regex.Match(page, "<wxsid>(.*?)</wxsid>").Groups[1].Value;
			info.wxuin = Regex.Match(page, "<wxuin>(.*?)</wxuin>").Groups[1].Value;
			info.pass_ticket = Regex.Match(page, "<pass_ticket>(.*?)</pass_ticket>").Groups[1].Value;

			// Post builds BaseRequest from the keys read above, so they must be set before this
			// call.
			var init = Post(info, "/webwxinit?r=" + Time() + "&pass_ticket=" + info.pass_ticket, new Dictionary<string, object>());
			var result = Result(info.Name, init);
			// self is set only when Ret is 0. Without it Session refuses the name, and the
			// completion handler removes the session.
			if (result["err_code"].Equals(0))
			{
				info.self = (Dictionary<string, object>)init["User"];
				info.synckey = (Dictionary<string, object>)init["SyncKey"];
				// A List of {Key 1, Val 100} and {Key 2, Val 200} gives "1_100|2_200".
				info.wxsynckey = string.Join("|", ((ArrayList)info.synckey["List"]).Cast<Dictionary<string, object>>().Select(key => key["Key"] + "_" + key["Val"]));
				info.FromUserName = info.self["UserName"].ToString();
				info.user_avatar = info.self["HeadImgUrl"].ToString();
				result["nickname"] = info.self["NickName"].ToString();
			}
			e.Result = result;
		}

		/// <summary>
		/// Logs out and forgets the session.
		/// </summary>
		public void del_wechatlogin(Form form, string Data)
		{
			Session(form, Data, (info, data) =>
			{
				// The body does not start with "{", so it goes out form-encoded. If the request
				// throws, Session catches the exception and the session stays.
				Request(info, info.base_url + "/webwxlogout?redirect=1&type=0&skey=" + Uri.EscapeDataString(info.skey), "sid=" + info.wxsid + "&uin=" + info.wxuin);
				sessions.Remove(info.Name);
				return Result(info.Name, 0, "ok");
			});
		}

		/// <summary>
		/// Sends content as a text message to to_user and answers the service's result.
		/// </summary>
		public void set_webwxsendmsg(Form form, string Data)
		{
			Session(form, Data, (info, data) =>
			{
				// The millisecond time followed by 4 random digits, used as both LocalID and
				// ClientMsgId.
				string id = Time() + new Random().Next(1000, 9999).ToString();
				var msg = new Dictionary<string, object>
				{
					{ "Type", 1 }, { "Content", data["content"].ToString() }, { "FromUserName", info.FromUserName },
					{ "ToUserName", data["to_user"].ToString() }, { "LocalID", id }, { "ClientMsgId", id }
				};
				var send = Post(info, "/webwxsendmsg?pass_ticket=" + info.pass_ticket, new Dictionary<string, object> { { "Msg", msg } });
				var result = Result(info.Name, send);
				// It is an empty string when the answer has no MsgID.
				result["msg_id"] = send.ContainsKey("MsgID") ? send["MsgID"] : "";
				return result;
			});
		}

		/// <summary>
		/// Answers the contact list: UserName, NickName and RemarkName of each.
		/// </summary>
		public void get_memberlist(Form form, string Data)
		{
			Session(form, Data, (info, data) =>
			{
				var contact = json.Deserialize<Dictionary<string, object>>(Request(info, info.base_url + "/webwxgetcontact?pass_ticket=" + info.pass_ticket + "&skey=" + Uri.EscapeDataString(info.skey) + "&r=" + Time(), null));
				var result = Result(info.Name, contact);
				// JavaScriptSerializer gives JSON arrays as ArrayList. Each member keeps only
				// three keys, and a missing MemberList answers an empty array.
				result["member_list"] = contact.ContainsKey("MemberList")
					? ((ArrayList)contact["MemberList"]).Cast<Dictionary<string, object>>().Select(member => new Dictionary<string, object>
					{
						{ "UserName", member["UserName"] }, { "NickName", member["NickName"] }, { "RemarkName", member["RemarkName"] }
					}).ToArray()
					: new Dictionary<string, object>[0];
				return result;
			});
		}

		/// <summary>
		/// Runs the call on the logged-in session of data's name and answers its result; a name
		/// that is not logged in, or a failed call, answers err_code 1.
		/// </summary>
		private void Session(Form form, string Data, Func<WeChatWebInfo, Dictionary<string, object>, Dictionary<string, object>> call)
		{
			var data = json.Deserialize<Dictionary<string, object>>(Data);
			string name = data["name"].ToString();
			WeChatWebInfo info;
			Dictionary<string, object> result;
			// A login still in progress has self null, so it is treated as not logged in.
			if (!sessions.TryGetValue(name, out info) || info.self == null)
			{
				result = Result(name, 1, "未登录：" + name);
			}
			else
			{
				try
				{
					result = call(info, data);
				}
				catch (Exception er)
				{
					result = Result(name, 1, er.Message);
				}
			}
			// Every path ends here. If the browser is not found, nothing is sent.
			wechatapi.Answer(form, data["return_webbrowser_name"].ToString(), data["return_fun"].ToString(), result);
		}

		private Dictionary<string, object> Result(string name, int err_code, string err_msg)
		{
			return new Dictionary<string, object> { { "name", name }, { "err_code", err_code }, { "err_msg", err_msg } };
		}

		/// <summary>
		/// The service's BaseResponse as err_code (Ret) and err_msg.
		/// </summary>
		private Dictionary<string, object> Result(string name, Dictionary<string, object> answer)
		{
			var baseResponse = (Dictionary<string, object>)answer["BaseResponse"];
			// The cast needs Ret to have been deserialized as an int.
			return Result(name, (int)baseResponse["Ret"], baseResponse.ContainsKey("ErrMsg") ? baseResponse["ErrMsg"].ToString() : "");
		}

		/// <summary>
		/// Posts the body with the session's BaseRequest to base_url + path and reads the JSON answer.
		/// </summary>
		private Dictionary<string, object> Post(WeChatWebInfo info, string path, Dictionary<string, object> body)
		{
			// This overwrites any BaseRequest in the caller's body.
			body["BaseRequest"] = new Dictionary<string, object> { { "Uin", info.wxuin }, { "Sid", info.wxsid }, { "Skey", info.skey }, { "DeviceID", info.deviceId } };
			return json.Deserialize<Dictionary<string, object>>(Request(info, info.base_url + path, json.Serialize(body)));
		}

		/// <summary>
		/// GET, or POST when there is a body, with the session's cookies; the answer's text.
		/// </summary>
		private string Request(WeChatWebInfo info, string url, string body)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			// The shared container carries the login's cookies into each later request of the
			// session.
			request.CookieContainer = info.cookieContainer;
			request.UserAgent = (string)Gecko.GeckoPreferences.User["general.useragent.override"];
			if (body != null)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				request.Method = "POST";
				// Bodies from Post are serialized objects and start with "{"; others are sent as a
				// form.
				request.ContentType = body.StartsWith("{") ? "application/json; charset=UTF-8" : "application/x-www-form-urlencoded";
				using (Stream stream = request.GetRequestStream())
				{
					stream.Write(bytes, 0, bytes.Length);
				}
			}
			using (WebResponse response = request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}

		private static string Time()
		{
			// Milliseconds since the Unix epoch in UTC, used for the "_" and "r" parameters and
			// message ids.
			return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString();
		}
	}
}
