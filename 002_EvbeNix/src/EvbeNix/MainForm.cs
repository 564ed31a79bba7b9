using System;
using System.IO;
using System.Net;
using System.Web;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.Script.Serialization;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Net.Security;
using System.Timers;


using Ralnerio;
using WeChat;

namespace EvbeNix
{
	public class MainForm : System.Windows.Forms.Form 
	{
		
	    
	    [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();
	    [DllImport("user32.dll")]
        private static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
 
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF010;
        public const int HTCAPTION = 0x0002;
      
        
	       

		private Gecko.GeckoWebBrowser WebBrowser = new Gecko.GeckoWebBrowser();
		private Gecko.GeckoWebBrowser geckoWebBrowser1=new Gecko.GeckoWebBrowser();
        private Gecko.GeckoWebBrowser CBSMessage_geckoWebBrowser=new Gecko.GeckoWebBrowser();
        	private string CBSMessage_s = "";
		
		
        private static List<TaskTimer> taskTimers = new List<TaskTimer>();
		
		private Form HomeForm = new Form();
		private WeChatApi wechatapi = new WeChatApi();
		private WechatWebService wechatweb = new WechatWebService();
		
		
		
		bool debugmsgIf = false;
		
		private HttpSever httpSever = new HttpSever();
		private string wb_cookie = "";
		private System.ComponentModel.IContainer components = null;
		

        public MainForm(string DefaultUrl, string FormText)
		{			
			httpSever.openSever();
			
			InitializeComponent();
			HomeForm=this;
			Downloadandupdate downloadandupdate = new Downloadandupdate();
			dynamic EvbeNix_ini= downloadandupdate.Read("evbenix.json");
			
			this.Text=("聚客微信多开助手v"+EvbeNix_ini["version"].ToString());
			 
			
			this.StartPosition = FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.Width =1024;
			this.Height =800;
			
			
			
		    string profileName =System.DateTime.Now.ToString("yyyyMMddHHmmss");
			string profilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			                                            System.IO.Path.Combine("Geckofx", profileName));
			if (!System.IO.Directory.Exists(profilePath))
				System.IO.Directory.CreateDirectory(profilePath);
			
			Gecko.Xpcom.ProfileDirectory = profilePath;
			Console.WriteLine(Gecko.Xpcom.ProfileDirectory);
			
			geckoWebBrowser1.Parent = this;
			geckoWebBrowser1.Dock = DockStyle.Fill;
			String wow64="";
			if(Environment.Is64BitOperatingSystem){
				
				wow64=" WOW64;";
			}
			String winVer=Environment.OSVersion.Version.Major.ToString()+"."+ Environment.OSVersion.Version.Minor.ToString();
			string IP=WeChatApi.GetAddressIP();
			Gecko.GeckoPreferences.User["general.useragent.override"] ="Mozilla/5.0 (Windows NT "+winVer+";"+wow64+" rv:29.0) Gecko/20100101 Firefox/45.0 EvbeNix/2017022201 IP:"+IP;
			Gecko.GeckoPreferences.User["intl.accept_languages"] ="cn-zh";
			Gecko.GeckoPreferences.User["gfx.font_rendering.graphite.enabled"] =true;
			
			
			
			
			Console.WriteLine(DefaultUrl);
	        geckoWebBrowser1.Navigate(DefaultUrl);
			geckoWebBrowser1.Name = "Home";
			
		    geckoWebBrowser1.Text = "Home";
		    
		    
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gPanelTitleBack_MouseDown);
			
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None; 
			
			this.TopLevel = true;
			this.Load +=new System.EventHandler (this.MainForm_Load);
			this.SizeChanged +=new EventHandler(this.MainForm_SizeChanged);
			
			WebBrowser=geckoWebBrowser1;
			
			ProgressBar geckoWebBrowserProgressBar = new System.Windows.Forms.ProgressBar();
			geckoWebBrowserProgressBar.Name="geckoWebBrowserProgressBar";
			geckoWebBrowserProgressBar.Width=geckoWebBrowser1.Width;
			geckoWebBrowserProgressBar.Height=1;
			this.Controls.Add(geckoWebBrowserProgressBar);
			geckoWebBrowser1.ProgressChanged += (sender, e) => webBrowser1_ProgressChanged(geckoWebBrowserProgressBar,geckoWebBrowser1, sender, e);
			geckoWebBrowser1.DocumentCompleted += (sender, e) => WebBrowser_document(this, geckoWebBrowserProgressBar, geckoWebBrowser1, sender, e);
		}

		
		
		
       
        
		
		
		void WebBrowser_document(Form form,ProgressBar progressBar,Gecko.GeckoWebBrowser wB, object sender, EventArgs e)
		{
			
			HomeForm=form;
			
			
			HomeForm.Controls.Add(wB);
			HomeForm.Controls.Remove(progressBar);
			wB.BringToFront();
			wB.AddMessageEventListener("CBSMessage",s=>{ if(wB.Url.GetLeftPart(UriPartial.Authority)==geckoWebBrowser1.Url.GetLeftPart(UriPartial.Authority)) CBSMessage( wB, s); });
			
			wb_cookie = wB.Document.Cookie;
			
		}
		
		

        private void CBSMessage(Gecko.GeckoWebBrowser geckoWebBrowser, string s)
        {
            if (debugmsgIf)
            {
           
                DebugMsg(s);
            }
            
            
            String Fwb_name =geckoWebBrowser.Name;
            var json = new JavaScriptSerializer();
            var data = json.Deserialize<Dictionary<string, object>>(s);
            

            String Fname = data["Fname"].ToString();
            String Fdata = data["Fdata"].ToString();
            using (var bw = new BackgroundWorker())
            {
                bw.RunWorkerCompleted += CBSMessage_RunWorkerCompleted;
                bw.DoWork +=  CBSMessage_DoWork;
                string[] arg={Fwb_name,Fname,Fdata};


                bw.RunWorkerAsync(arg);
            }

        }
		
        void CBSMessage_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            
            e.Result = e.Argument;

        }

		
		
        void CBSMessage_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
            string[] str = (string[])e.Result;
            string wbName = str[0];
            string Fname=str[1];
            string Fdata=str[2];
            
            switch (Fname)
            {
                case "show_message":
                    showMessage(Fdata);
                    break;
                case "install_apk":
                    wechatapi.install_apk(this,wbName,Fdata);
                    break;
                case "uninstall_apk":
                    wechatapi.uninstall_apk(this,wbName,Fdata);
                    break;
                case "install_wechat":
                    wechatapi.install_wechat(Fdata);
                    break;
                case "set_phone_msg":
                    wechatapi.set_phone_msg(this,wbName,Fdata);
                    break;
                case "cleaned_phone_file":
                    wechatapi.cleaned_phone_file(this,wbName,Fdata);
                    break;
                case "set_phone_operation":
                    wechatapi.set_phone_operation(this,wbName,Fdata);
                    break;
                case "set_phone_ui_operation":
                    wechatapi.set_phone_ui_operation(this,wbName,Fdata);
                    break;
                case "install_pcime":
                    wechatapi.install_pcime(Fdata);
                    break;
                case "setup_pcime":
                    wechatapi.setup_pcime(Fdata);
                    break;
                case "new_window":
                    wechatapi.new_window(Fdata);
                    break;
                case "close_window":
                    wechatapi.close_window(this,Fdata);
                    break;
                case "new_mobileformbox":
                    new_mobileformbox(this,Fdata);
                    break;
                case "del_mobileformbox":
                    del_mobileformbox();
                    break;
                case "minimize":
                    HideCtiServer();
                    break;
                case "download_file":
                    wechatapi.download_file(Fdata);
                    break;
                    
                case "new_webbrowser":
                    new_webbrowser(wbName,Fdata);
                    break;
                case "del_webbrowser":
                    del_webbrowser(this,Fdata);
                    break;
                case "set_webbrowser":
                    set_webbrowser(this,wbName,Fdata);
                    break;
                case "new_phone_screen_view":
                    wechatapi.new_phone_screen_view(this,wbName,Fdata);
                    break;
                case "set_phone_screen_view":
                    wechatapi.set_phone_screen_view(this,wbName,Fdata);
                    break;
                    
                case "open_app":
                    wechatapi.open_app(this,wbName,Fdata);
                    break;
                case "stop_app":
                    wechatapi.stop_app(this,wbName,Fdata);
                    break;
                case "reboot":
                    wechatapi.reboot(this,wbName,Fdata);
                    break;
                case "open_devicemanager_execute":
                    wechatapi.open_DeviceManager_Execute();
                    break;
                case "over_adb":
                    wechatapi.over_adb();
                    break;
                case "send_commands_":
                    wechatapi.send_commands_(this,Fdata);
                    break;
                case "new_tasktimer":
                    
                    new_tasktimer(this,Fdata);
                    break;
                case "del_tasktimer":
                    del_tasktimer(Fdata);
                    break;
                case "query_tasktimer":
                    query_tasktimer(this, Fdata);
                    break;
                case "new_wechatbox":
                    new_wechatbox(this,Fdata);
                    break;
                case "set_wechatbox":
                    set_wechatbox(this,Fdata);
                    break;
                case "del_wechatbox":
                    del_wechatbox(this,Fdata);
                    break;
                    
                case "new_wechatlogin":
                    wechatweb.new_wechatlogin(this,Fdata);
                    break;
                case "del_wechatlogin":
                    wechatweb.del_wechatlogin(this,Fdata);
                    break;
                case "set_webwxsendmsg":
                    wechatweb.set_webwxsendmsg(this,Fdata);
                    break;
                case "get_memberlist":
                    
                    
                    wechatweb.get_memberlist(this,Fdata);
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
		

        
        


        public delegate void AppendTextCallback(string text); //代理
        public void new_tasktimer(Form form, string Data)
        {
           
            
            var json = new JavaScriptSerializer();
            var data = json.Deserialize<Dictionary<string, object>>(Data);
            string WB_name = data["wb_name"].ToString();
            string Fun = data["fun"].ToString();
            
            string Name = data["name"].ToString();
            string start_time=data["start_time"].ToString();
			string end_time=data["end_time"].ToString();
			string trigger_type=data["trigger_type"].ToString();
			string trigger_time=data["trigger_time"].ToString();
			string isreset = data["isreset"].ToString();
			
            TaskTimer currentTaskTimer = taskTimers.Find(x => x.name == Name);
            if(currentTaskTimer==null){
            	if(trigger_time!=""&&trigger_time!="0"){
            		TaskTimer taskTimer=new TaskTimer(form, WB_name,  Fun, Name,  start_time,  end_time,  trigger_type,  trigger_time, isreset);
            		taskTimers.Add(taskTimer);
            	}else{
           			MessageBox.Show("执行时间不能为空，定时器名称："+Name);
            	}
            }else{
            	MessageBox.Show("不能重复创建同一任务定时器名称："+Name);
            }
			
			


        }
		
		
		public void theout(Object source, ElapsedEventArgs e)
		{
			  MessageBox.Show("OK!");
		}
		
		
        public void query_tasktimer(Form form, string Data)
        {
        
            
            var json = new JavaScriptSerializer();
            var data = json.Deserialize<Dictionary<string, object>>(Data);
            
            
            
            string Name = data["name"].ToString();
            string ReturnFun = data["return_fun"].ToString();
            
            string WB_name = data["wb_name"].ToString();
           
            Dictionary<string,object> returnjson=new Dictionary<string,object>();
	        
            if(Name!=""){
	            TaskTimer currentTaskTimer = taskTimers.Find(x => x.name == Name);
	            
	            
	            if(currentTaskTimer!=null){
	            	returnjson["0"]= json.Serialize(new{
	            	                                       	 	name=currentTaskTimer.name,
	            	                                       		 fun=currentTaskTimer.fun,
	            	                                       		 wb_name=currentTaskTimer.WB_name,
	            	                                       		 start_time=currentTaskTimer.start_time.ToString(),
	            	                                       		 end_time=currentTaskTimer.end_time.ToString(),
	            	                                       		 trigger_time=currentTaskTimer.trigger_time,
																 trigger_type=currentTaskTimer.trigger_type.ToString(),
																 isreset=currentTaskTimer.isreset.ToString(),
																 isstart=currentTaskTimer.isstart.ToString(),
																 interval=currentTaskTimer.interval.ToString()
	            	                                       });
	            }
            }else{
            	for(int i=0,Len=taskTimers.Count;i<Len;i++){
	        		returnjson[i.ToString()]= json.Serialize(new{
	            	                                       	 	name=taskTimers[i].name,
	            	                                       		fun=taskTimers[i].fun,
	            	                                       		wb_name=taskTimers[i].WB_name,
	            	                                       		start_time=taskTimers[i].start_time.ToString(),
	            	                                       		end_time=taskTimers[i].end_time.ToString(),
	            	                                       		trigger_time=taskTimers[i].trigger_time,
																trigger_type=taskTimers[i].trigger_type.ToString(),
																isreset=taskTimers[i].isreset.ToString(),
															 	isstart=taskTimers[i].isstart.ToString(),
															 	interval=taskTimers[i].interval.ToString()
	            	                                       	 });
            	}
            }
            
            
            Control[] controls = form.Controls.Find(WB_name,false);
            if(controls.Count()>0){
	            
	            Gecko.GeckoWebBrowser geckoWebBrowser=(Gecko.GeckoWebBrowser)controls[0];
	        
	            
		        wechatapi.ExecuteScript(geckoWebBrowser,ReturnFun, returnjson);
            }else{
            	MessageBox.Show("查询任务:"+Name+"失败啦！");
            }
        }
		
		
		public void del_tasktimer(string Data)
        {
            var json = new JavaScriptSerializer();
            var data = json.Deserialize<Dictionary<string, object>>(Data);
            
            
            String name=data["name"].ToString();
            
            TaskTimer currentTaskTimer = taskTimers.Find(x => x.name == name);
            if(currentTaskTimer!=null){
            	currentTaskTimer.stop();
            	taskTimers.Remove(currentTaskTimer);
            }
        }
        public void DebugMsg(string text)
        {
            if (Debugform == null || Debugform.IsDisposed)
            {
                Debugform = new Form();
                Debugform.Text = "JS交互消息窗口";
                Debugform.Name = "Debugform";

                if (DebugformtextBox == null || DebugformtextBox.IsDisposed) { DebugformtextBox = new TextBox(); }
                Debugform.Controls.Add(DebugformtextBox);


                Debugform.Icon = this.FindForm().Icon;
                Debugform.ClientSize = this.ClientSize;
                Debugform.StartPosition = FormStartPosition.CenterParent;
                Debugform.Show();

                DebugformtextBox.Width = 600;
                DebugformtextBox.Height = 400;
                DebugformtextBox.Multiline = true;
                DebugformtextBox.ScrollBars = ScrollBars.Both;
                Debugform.Width = DebugformtextBox.Width + 15;
                Debugform.Height = DebugformtextBox.Height + 15;

                DebugformtextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom
                    | AnchorStyles.Left
                    | AnchorStyles.Right;

            }
            

            if (DebugformtextBox.InvokeRequired)
            {
                AppendTextCallback d = new AppendTextCallback(AppendText);
                DebugformtextBox.Invoke(d, new object[] { "________start________________________Time:"+System.DateTime.Now.ToString()+"\r\n\r\n"+text+"\r\n\r\n________end________________________\r\n" });
            }
            else
            {
                DebugformtextBox.AppendText("________start________________________Time:" + System.DateTime.Now.ToString() + "\r\n\r\n" + text + "\r\n\r\n________end________________________\r\n");
            }

        }

        Form Debugform=null;
        TextBox DebugformtextBox = null;
        public void AppendText(string text)
        {
			try{
        		geckoWebBrowser1.Navigate("javascript:void(real_time_messages("+text+"))");
			}catch(Exception Error){
				
			}
        }
		
		
		 
		
		
		 
		private void webBrowser1_ProgressChanged(ProgressBar progressBar ,Gecko.GeckoWebBrowser wB, object sender, Gecko.GeckoProgressEventArgs e)
		{
			
			
			
			progressBar.Visible=true;
			
			if (e.CurrentProgress > 0 && e.MaximumProgress > 0)
			{
				
				progressBar.Maximum = Convert.ToInt32(e.MaximumProgress);
				progressBar.Step = Convert.ToInt32(e.CurrentProgress) - progressBar.Value;
				progressBar.PerformStep();
			}
			
			
		} 
		
		

		 
		private void MainForm_SizeChanged(object sender, EventArgs e)
		{ 
			if (this.WindowState == FormWindowState.Minimized)
			{
				this.ShowInTaskbar=false; 
			}
		} 
		
		 
		
		private void MainForm_Load(object sender, EventArgs e)
		{
			
			
			this.TopMost = false;
		}

		
		 
		private void Form_movement_MouseDown()
		{
			
			ReleaseCapture();
			SendMessage(HomeForm.Handle, WM_SYSCOMMAND, SC_MOVE + HTCAPTION, 0);
		}
		 
		void gPanelTitleBack_MouseDown(object sender, MouseEventArgs e)
		{
			
			ReleaseCapture();
			SendMessage(HomeForm.Handle, WM_SYSCOMMAND, SC_MOVE + HTCAPTION, 0);
			
		}
		
		
		
		private void NoDefaultContextMenu() {
			WebBrowser.NoDefaultContextMenu=false;
		}

		private void new_webbrowser(String wbName,String Data)  {  
			var json = new JavaScriptSerializer();
            var data = json.Deserialize<Dictionary<string, object>>(Data);
            int x =int.Parse((data["x"].ToString()));
            int y =int.Parse((data["y"].ToString()));
            int w =int.Parse((data["w"].ToString()));
            int h =int.Parse((data["h"].ToString()));
            String url=(data["url"].ToString());
            String text=(data["text"].ToString());
            
            
            string profileName =System.DateTime.Now.ToString("yyyyMMddHHmmss");
			string profilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			                                            System.IO.Path.Combine("Geckofx", profileName));
			if (!System.IO.Directory.Exists(profilePath))
				System.IO.Directory.CreateDirectory(profilePath);
			
			Gecko.Xpcom.ProfileDirectory = profilePath;
			Console.WriteLine(Gecko.Xpcom.ProfileDirectory);
            Gecko.GeckoWebBrowser geckoWebBrowser=new Gecko.GeckoWebBrowser();
            
			geckoWebBrowser.Width=w;
			geckoWebBrowser.Height=h;
			
			geckoWebBrowser.Text=text;
			geckoWebBrowser.Name=text;
			geckoWebBrowser.Location = new Point(x, y);
			HomeForm.Controls.Add(geckoWebBrowser);
			
			
            geckoWebBrowser.NoDefaultContextMenu=true;
			geckoWebBrowser.Navigate(url);
			
			WebBrowser=geckoWebBrowser;
			
			ProgressBar geckoWebBrowserProgressBar = new System.Windows.Forms.ProgressBar();
			geckoWebBrowserProgressBar.Name="geckoWebBrowserProgressBar"+text;
			geckoWebBrowserProgressBar.Width=geckoWebBrowser.Width;
			geckoWebBrowserProgressBar.Height=1;
			geckoWebBrowserProgressBar.Location = new Point(x, y);
			HomeForm.Controls.Add(geckoWebBrowserProgressBar);
			geckoWebBrowserProgressBar.BringToFront();
			
			geckoWebBrowser.ProgressChanged += (sender, e) => webBrowser1_ProgressChanged(geckoWebBrowserProgressBar,geckoWebBrowser, sender, e);
			geckoWebBrowser.DocumentCompleted += (sender, e) => WebBrowser_document(HomeForm, geckoWebBrowserProgressBar, geckoWebBrowser, sender, e);
			
			string return_fun=data["return_fun"].ToString();
			
			//使用JS将JS类型的对象，序列化为JSON字符串 
			string jsonObject = json.Serialize(new { 
			   	 	              //这是使用了匿名类型，等同于js中的{},省略了类名.事实上这应该
			   	 	              //使用类来完成
							      	webbrowser_name = text,
							      	err_code = 0, 
							      	err_msg="ok"});
			Dictionary<string,Object> jsonResult = json.Deserialize<Dictionary<string, object>>(jsonObject);
			
            
			wechatapi.Answer(HomeForm,wbName,(return_fun), jsonResult);
			
		}
		
		
		
		private void set_webbrowser(Form form,String wbName,String Data) {
            
			var json = new JavaScriptSerializer();
            var data = json.Deserialize<Dictionary<string, object>>(Data);
            int w = int.Parse((data["w"].ToString()));
            int h = int.Parse((data["h"].ToString()));
            int x = int.Parse((data["x"].ToString()));
            int y = int.Parse((data["y"].ToString()));
            String text=(data["text"].ToString());
            String url=(data["url"].ToString()); 
            String BTF=(data["btf"].ToString()); 
            
            
            String return_fun=data["return_fun"].ToString();
            
			string jsonObject = json.Serialize(new { 
							      	webbrowser_name = text,
							      	err_code = 0, 
							      	err_msg="ok"});
			Dictionary<string,Object> jsonResult = json.Deserialize<Dictionary<string, object>>(jsonObject);
			
			
			Control[] controls = this.Controls.Find(text,false);
			
			if(controls.Count()>0){
            
				Gecko.GeckoWebBrowser geckoWebBrowser=(Gecko.GeckoWebBrowser)controls[0];
           		
				geckoWebBrowser.Width=w;
				geckoWebBrowser.Height=h;
				geckoWebBrowser.Text=text;
				geckoWebBrowser.Location = new Point(x, y);
				if(BTF!=""){
					geckoWebBrowser.BringToFront();
				}
				
				WebBrowser=geckoWebBrowser;
				
		        
				wechatapi.ExecuteScript(geckoWebBrowser,(return_fun), jsonResult);
			}
			
		}
		
		private void del_webbrowser(Form form,String Data) {
			
			var json = new JavaScriptSerializer();
            var data = json.Deserialize<Dictionary<string, object>>(Data);
            
            String text=(data["text"].ToString());
            String return_webbrowser_name="";
            try{
            	return_webbrowser_name=(data["return_webbrowser_name"].ToString());
            }catch(Exception er){
            	return_webbrowser_name="";
            }
            Control[] controls = this.Controls.Find(text,false);
            
            if(controls.Count()>0){
            
	            Gecko.GeckoWebBrowser geckoWebBrowser=(Gecko.GeckoWebBrowser)controls[0];
	            
				this.Controls.Remove(geckoWebBrowser);
				geckoWebBrowser.Dispose();
            }
            
            String return_fun=(data["return_fun"].ToString());
            
            
            
			string jsonObject = json.Serialize(new { 
			   	 	              	webbrowser_name = text,
			   	 	              	err_code = 0, 
							      	err_msg="ok"});
			Dictionary<string,Object> jsonResult = json.Deserialize<Dictionary<string, object>>(jsonObject);
            
            
            if(return_webbrowser_name!=""){
            	Control[] controls2 = form.Controls.Find(return_webbrowser_name,false);
            	if(controls2.Count()>0){
        			Gecko.GeckoWebBrowser geckoWebBrowser=(Gecko.GeckoWebBrowser)controls2[0];
        			wechatapi.ExecuteScript(geckoWebBrowser,(return_fun), jsonResult);
            	}
            
            }
		}
		
		
		public void del_mobileformbox()  {
			
			Control[] controls = this.Controls.Find("MobileFormBox",false);
			if(controls.Count()>0){
				foreach (WeChat.TransparentPanel control in controls)
				{
					this.Controls.Remove(control);
					control.Dispose();
				}
			}
			Control[] controlswb = this.Controls.Find("MobileFormBoxWB",false);
			if(controlswb.Count()>0){
				foreach (Gecko.GeckoWebBrowser control in controlswb)
				{
					this.Controls.Remove(control);
					control.Dispose();
				}
			}
		}
		
		public void new_mobileformbox(Form form,String Data) {
			var json = new JavaScriptSerializer();
            var data = json.Deserialize<Dictionary<string, object>>(Data);
            
            int w=int.Parse((data["w"].ToString()));
            int h=int.Parse((data["h"].ToString()));
            
            int x=int.Parse((data["x"].ToString()));
            int y=int.Parse((data["y"].ToString()));
            
            string url=data["url"].ToString();
			
			if(url!=""){
				Gecko.GeckoWebBrowser geckoWebBrowser=new Gecko.GeckoWebBrowser();
				geckoWebBrowser.Width=w;
				geckoWebBrowser.Height=h;
				geckoWebBrowser.Text="MobileFormBoxWB";
				geckoWebBrowser.Name="MobileFormBoxWB";
				geckoWebBrowser.Location = new Point(x, y);
				
				
				form.Controls.Add(geckoWebBrowser);
				geckoWebBrowser.BringToFront();
				
				geckoWebBrowser.Navigate(url);
				
				
			}
			
			NewMobileFormBox(form,x,y,w,h);
			
		}
		
		
		public  void NewMobileFormBox(Form form,int x,int y,int w,int h)
		{
			
			
			WeChat.TransparentPanel tPanel =new WeChat.TransparentPanel();
			tPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
					| System.Windows.Forms.AnchorStyles.Left
					| System.Windows.Forms.AnchorStyles.Right;
				
			tPanel.Location = new System.Drawing.Point(x, y);
			tPanel.Name = "MobileFormBox";
			tPanel.Size = new System.Drawing.Size(w, h);
			tPanel.Text ="MobileFormBox";
			
			form.Controls.Add(tPanel);
			Control[] controls = form.Controls.Find("MobileFormBox",false);
			
			if(controls.Count()>0){
				WeChat.TransparentPanel tPanel2 =(WeChat.TransparentPanel)controls[controls.Count()-1];
				tPanel2.BringToFront();
				
				
				tPanel2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gPanelTitleBack_MouseDown);
			}
		}
		
		void HideCtiServer()
		{
				this.Hide();
		}
		
		
		private void new_wechatbox(Form form,String Data) {
			var json = new JavaScriptSerializer();
            var data = json.Deserialize<Dictionary<string, object>>(Data);
            
            int w=int.Parse((data["w"].ToString()));
            int h=int.Parse((data["h"].ToString()));
            
            int x=int.Parse((data["x"].ToString()));
            int y=int.Parse((data["y"].ToString()));
            
            string return_webbrowser_name=data["return_webbrowser_name"].ToString();
            string name=data["text"].ToString();
            
            SmileWei.EmbeddedApp.AppContainer appContainer =new SmileWei.EmbeddedApp.AppContainer(false);
			
            
			appContainer.Width=w;
			appContainer.Height=h;
			appContainer.Text=name;
			appContainer.Name=name;
			appContainer.Location = new System.Drawing.Point(x, y);
			
			
			HomeForm.Controls.Add(appContainer);
			
			appContainer.AppFilename ="MiteRen.exe";
			appContainer.Arguments="wx.qq.com "+name+"";
			appContainer.AppProcess =null;
			
			appContainer.BringToFront();
			
			string return_fun=data["return_fun"].ToString();
			
			
			
			string jsonObject = json.Serialize(new { 
							      	wechatbox_name = name,
							      	err_code = 0, err_msg="ok"});
			Dictionary<string,Object> jsonResult = json.Deserialize<Dictionary<string, object>>(jsonObject);
			
			
			appContainer.Start();
			if (!appContainer.IsStarted)
			{
				jsonResult["err_code"]=1;
				jsonResult["err_msg"]="失败";
			}
			Control[] controls = form.Controls.Find(return_webbrowser_name,false);
			if(controls.Count()>0){
            	
	            Gecko.GeckoWebBrowser geckoWebBrowser=(Gecko.GeckoWebBrowser)controls[0];
	            
	            
		     	wechatapi.ExecuteScript(geckoWebBrowser,(return_fun), jsonResult);
			}
			
		}
		
		private void set_wechatbox(Form form,String Data) {
            
			var json = new JavaScriptSerializer();
            var data = json.Deserialize<Dictionary<string, object>>(Data);
            int w = int.Parse((data["w"].ToString()));
            int h = int.Parse((data["h"].ToString()));
            int x = int.Parse((data["x"].ToString()));
            int y = int.Parse((data["y"].ToString()));
            String text=(data["text"].ToString());
         
            String BTF=(data["btf"].ToString()); 
            
            
            String return_fun=data["return_fun"].ToString();
            String return_webbrowser_name=data["return_webbrowser_name"].ToString();
            
			
			string jsonObject = json.Serialize(new { 
			   	 	              //这是使用了匿名类型，等同于js中的{},省略了类名.事实上这应该
			   	 	              //使用类来完成
							      	wechatbox_name = text,
							      	err_code = 0, 
							      	err_msg="ok"});
			Dictionary<string,Object> jsonResult = json.Deserialize<Dictionary<string, object>>(jsonObject);
            
            

			Control[] controls = this.Controls.Find(text,false);
			if(controls.Count()>0){
				
				SmileWei.EmbeddedApp.AppContainer appContainer=(SmileWei.EmbeddedApp.AppContainer)controls[0];
           		
				appContainer.Width=w;
				appContainer.Height=h;
				appContainer.Text=text;
				appContainer.Location = new Point(x, y);
				if(BTF!=""){
					appContainer.BringToFront();
				}
				
				jsonResult["err_msg"]=appContainer.AppFilenameText_;
				
				Control[] controls2 = form.Controls.Find(return_webbrowser_name,false);
				if(controls2.Count()>0){
					Gecko.GeckoWebBrowser geckoWebBrowser=(Gecko.GeckoWebBrowser)controls2[0];
					wechatapi.ExecuteScript(geckoWebBrowser,(return_fun), jsonResult);
				}
       		
			}
			
		}
		
		
		private void del_wechatbox(Form form,String Data) {
			
			var json = new JavaScriptSerializer();
            var data = json.Deserialize<Dictionary<string, object>>(Data);
            
            String text=(data["text"].ToString());
            String return_webbrowser_name="";
            try{
            	return_webbrowser_name=(data["return_webbrowser_name"].ToString());
            }catch(Exception er){
            	return_webbrowser_name="";
            }
            
			Control[] controls = this.Controls.Find(text,false);
			if(controls.Count()>0){
				
           		
				SmileWei.EmbeddedApp.AppContainer appContainer=(SmileWei.EmbeddedApp.AppContainer)controls[0];
				
				appContainer.Stop();
				
				this.Controls.Remove(appContainer);
				
			}
			
			
            String return_fun=(data["return_fun"].ToString());
            
            
            
			string jsonObject = json.Serialize(new { 
			   	 	              	wechatbox_name = text,
			   	 	              	err_code = 0, 
							      	err_msg="ok"});
			Dictionary<string,Object> jsonResult = json.Deserialize<Dictionary<string, object>>(jsonObject);
            
            
            if(return_webbrowser_name!=""){
            	Control[] controls2 = form.Controls.Find(return_webbrowser_name,false);
            	if(controls2.Count()>0){
        			Gecko.GeckoWebBrowser geckoWebBrowser=(Gecko.GeckoWebBrowser)controls2[0];
        			wechatapi.ExecuteScript(geckoWebBrowser,(return_fun), jsonResult);
            	}
            
            }
		}
		
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1497, 1033);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MainForm";
			this.Text = "MainForm";
			this.ResumeLayout(false);
		}
		
		
	}
	
	
}
