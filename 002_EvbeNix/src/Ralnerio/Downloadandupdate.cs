/*
 * Checks remote version manifests and refreshes local files, or the whole application, when a
 * version differs. DownAuto and DownSoftLib fetch a manifest whose entries each give a version
 * URL, a local version file, a payload URL, a target file and a diy mode. Mode "2" goes to
 * SoftUpdate, which installs a full package, and any other mode goes to downYes, which replaces a
 * single file. Both compare the remote version JSON with the first line of a local JSON version
 * file read through Read. Progress events rebuild lblStatus from lblStatus_filename, which each
 * download path sets first, and the remaining methods fetch fixed extra files into fixed places.
 */
using HttpProc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace Ralnerio
{
    class Downloadandupdate
    {
        /// <summary>
        /// Rebuilt on every progress event from the item prefix, the megabytes received over the
        /// total, and the speed.
        /// </summary>
        public String lblStatus = "";
        /// <summary>
        /// Prefix for lblStatus; SoftUpdate and downYes set it before starting a download so the
        /// progress text names the item.
        /// </summary>
        public String lblStatus_filename = "";
        public String splash_img="";

        /// <summary>
        /// 读取版本清单并逐项检查更新
        /// </summary>
        public void DownAuto(string www)
        {
            // Only IOException is caught here; a malformed manifest or a missing key raises other
            // exception types, which pass on to the caller.
            try
            {
                WebClient clientA = new WebClient();
                Console.WriteLine(clientA);
                clientA.Encoding = System.Text.Encoding.UTF8;
                String manifestJson = clientA.OpenRead(www);
                JavaScriptSerializer serializerA = new JavaScriptSerializer();
                // The manifest's top-level keys are ignored; each value must carry versionurl,
                // version, fileurl, file and diy, or the indexer throws.
                Dictionary<string, dynamic> dicJsonV = serializerA.Deserialize<Dictionary<string, dynamic>>(manifestJson);
                String down_versionurl = "";
                String down_version = "";
                String fileurl = "";
                String file = "";
                String diy = "";
                foreach (KeyValuePair<string, dynamic> kv in dicJsonV)
                {
                    Console.WriteLine("{0}:{1}", kv.Key, kv.Value);
                    down_versionurl = kv.Value["versionurl"].ToString();
                    down_version = kv.Value["version"].ToString();
                    fileurl = kv.Value["fileurl"].ToString();
                    file = kv.Value["file"].ToString();
                    diy = kv.Value["diy"].ToString();
                    // diy "2" marks a whole-application package; any other value, including empty
                    // and "3", is a single file, and downYes reads diy again to choose the base
                    // folder.
                    if (diy == "2")
                    {
                        SoftUpdate(down_versionurl, down_version, fileurl);
                    }
                    else
                    {
                        downYes(down_versionurl, down_version, fileurl, file, diy);
                    }
                }
            }
            catch (System.IO.IOException er)
            {
                System.Windows.Forms.MessageBox.Show("请先连接网络！" + er.ToString());
                return;
            }
        }


        /// <summary>
        /// 以系统默认编码读取版本清单并逐项检查更新
        /// </summary>
        public void DownSoftLib(string www)
        {
            try
            {
                WebClient clientA = new WebClient();
                Console.WriteLine(clientA);
                // Same flow as DownAuto, except that the manifest text is decoded with the system
                // default code page instead of UTF-8.
                clientA.Encoding = System.Text.Encoding.Default;
                String manifestJson = clientA.OpenRead(www);
                JavaScriptSerializer serializerA = new JavaScriptSerializer();
                Dictionary<string, dynamic> dicJsonV = serializerA.Deserialize<Dictionary<string, dynamic>>(manifestJson);
                String down_versionurl = "";
                String down_version = "";
                String fileurl = "";
                String file = "";
                String diy = "";
                foreach (KeyValuePair<string, dynamic> kv in dicJsonV)
                {
                    Console.WriteLine("{0}:{1}", kv.Key, kv.Value);
                    down_versionurl = kv.Value["versionurl"].ToString();
                    down_version = kv.Value["version"].ToString();
                    fileurl = kv.Value["fileurl"].ToString();
                    file = kv.Value["file"].ToString();
                    diy = kv.Value["diy"].ToString();
                    if (diy == "2")
                    {
                        SoftUpdate(down_versionurl, down_version, fileurl);
                    }
                    else
                    {
                        downYes(down_versionurl, down_version, fileurl, file, diy);
                    }
                }
            }
            catch (System.IO.IOException er)
            {
                System.Windows.Forms.MessageBox.Show("请先连接网络！" + er.ToString());
                return;
            }
        }


        /// <summary>
        /// 整包更新下载
        /// </summary>
        public void SoftUpdate(String down_versionurl, String down_version, String fileurl)
        {
            String filepath = Directory.GetCurrentDirectory();
            // The local version path is joined to the working directory by plain concatenation, so
            // the manifest value must begin with a separator; for example "\\ver.json" gives
            // "C:\\App\\ver.json".
            down_version = filepath + down_version;
            WebClient clientD = new WebClient();
            clientD.DownloadProgressChanged += new WebClientDownloadEvent(DownloadProgressChanged);
            clientD.Encoding = System.Text.Encoding.UTF8;
            // These reads sit outside the try, so a failed fetch or unparsable remote JSON leaves
            // this method with an exception.
            String versionJson = clientD.OpenRead(down_versionurl);
            JavaScriptSerializer serializerD = new JavaScriptSerializer();
            Dictionary<string, dynamic> dicJson = serializerD.Deserialize<Dictionary<string, dynamic>>(versionJson);
            dynamic jsonV = Read(down_version);
            // Any mismatch counts as an update, not only a newer version; when the local file is
            // absent, Read yields an empty version, which differs from any non-empty remote one.
            if (jsonV["version"].ToString() != dicJson["version"].ToString())
            {
                try {
                    DialogResult dialogResult = MessageBox.Show("请下载"+ dicJson["name"].ToString() + "最新版本" + dicJson["version"].ToString() + "\n升级说明："+ dicJson["explain"].ToString(), "升级提示！", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                    // The process exits whether OK or Cancel is chosen, so on a mismatch this
                    // method returns only when the download or the start fails.
                    if (dialogResult == DialogResult.OK)
                    {
                        lblStatus_filename= "正在下载:" + dicJson["name"].ToString() + "最新版本" + " V" + dicJson["version"].ToString();
                        String tmpPath = Directory.GetCurrentDirectory()+"\\tmp\\";
                        String fullPath = tmpPath + "Ralnerio_setup.exe";
                        // The tmp folder under the working directory is created before the
                        // installer is written into it.
                        Directory.CreateDirectory(tmpPath);
                        clientD.DownloadFile(fileurl, fullPath);
                        Process.Start(fullPath);
                        Environment.Exit(0);
                    }
                    else
                    {
                        MessageBox.Show("未升级将无法正常使用！");
                        Environment.Exit(0);
                    }
                }
                catch(Exception ex)
                {
                    // After a failed download the error is shown and control returns to the
                    // caller, which moves on to the next manifest entry.
                    MessageBox.Show("下载失败！" + ex.ToString());
                }
            }
        }

        private void DownloadProgressChanged(object sender, DownloadEventArgs e)
        {
            // Speed is divided by 1024 and rounded, and sizes are divided by 1048576; for example,
            // a speed of 2048 shows as 2 kb/s and 3,145,728 bytes show as 3.
            double receive = Math.Round((double)e.receiveSpeed / 1024);
            String TotalSize = string.Format("{0} ", e.totalBytes / 1048576);
            String ThisFileSize = string.Format("{0} ", e.bytesReceived / 1048576);
            lblStatus = lblStatus_filename + " " + ThisFileSize + "/" + TotalSize + "M (" + receive + "kb/s)";
        }

        /// <summary>
        /// 本地更新
        /// </summary>
        public void downYes(String down_versionurl, String down_version, String fileurl, String file, String diy)
        {
            String filepath = Directory.GetCurrentDirectory();
            string AppFolderName = "www";
            string AppPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            AppPath = Path.Combine(AppPath, "Ralnerio", AppFolderName);
            // The folder is created on every call, whatever diy is.
            if (!Directory.Exists(AppPath)) Directory.CreateDirectory(AppPath);
            // Empty diy resolves both paths against the working directory and "3" resolves them
            // against Ralnerio\\www under local application data. Other values leave the paths as
            // given, so the manifest must then hold full paths; relative values need a leading
            // separator because joining is plain concatenation.
            if(diy==""){
                file = filepath + file;
                down_version = filepath + down_version;
            }
            if (diy == "3")
            {
                file = AppPath + file;
                down_version = AppPath + down_version;
            }
            WebClient clientD = new WebClient();
            clientD.Encoding = System.Text.Encoding.UTF8;
            clientD.DownloadProgressChanged += new WebClientDownloadEvent(DownloadProgressChanged);
            // As in SoftUpdate, the fetch, the parse and Read run outside the try, so their
            // failures reach the caller.
            String versionJson = clientD.OpenRead(down_versionurl);
            JavaScriptSerializer serializerD = new JavaScriptSerializer();
            Dictionary<string, dynamic> dicJson = serializerD.Deserialize<Dictionary<string, dynamic>>(versionJson);
            dynamic jsonV = Read(down_version);
            if (jsonV["version"].ToString() != dicJson["version"].ToString())
            {
                try
                {
                    lblStatus_filename = "正在更新:" + dicJson["name"].ToString() + " V"+ dicJson["version"].ToString();
                    clientD.Encoding = System.Text.Encoding.UTF8;
                    // The payload is written before the version file; if it throws, the version
                    // file is not replaced, so the next run still sees a mismatch and tries again.
                    clientD.DownloadFile(fileurl, file);
                    clientD.DownloadFile(down_versionurl, down_version);
                }
                catch(Exception ex)
                {
                    MessageBox.Show("下载失败！" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// 下载微信服务
        /// </summary>
        public void downAutoWechat()
        {
            // The jar is fetched on every call with no version check, and any failure is caught
            // without notice.
            try
            {
                WebClient clientD = new WebClient();
                clientD.Encoding = System.Text.Encoding.UTF8;
                clientD.DownloadFile("http://dev.updates.example/web/ralnerio/jar/AutoWechat.jar", "C:\\Windows\\Temp\\AutoWechat.jar");
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 下载微信
        /// </summary>
        public void downWechat()
        {
            String filepath = Directory.GetCurrentDirectory();
            dynamic wechatJson = Read(filepath + "\\apk\\wechat.json");
            // The local version is compared with a fixed value; a missing wechat.json makes Read
            // return an empty version, so the package is downloaded.
            if (wechatJson["version"].ToString() != "45")
            {
                try
                {
                    WebClient clientD = new WebClient();
                    clientD.Encoding = System.Text.Encoding.UTF8;
                    clientD.DownloadFile("http://dev.updates.example/web/ralnerio/apk/wechat.apk", filepath + "\\apk\\wechat.apk");
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// 下载中文输入法
        /// </summary>
        public void downPcimeApk()
        {
            String filepath = Directory.GetCurrentDirectory();
            // The package is downloaded on every call without a version check, and any failure is
            // caught without notice.
            try
            {
                WebClient clientD = new WebClient();
                clientD.Encoding = System.Text.Encoding.UTF8;
                clientD.DownloadFile("http://dev.updates.example/web/ralnerio/apk/pcime.apk", filepath + "\\apk\\pcime.apk");
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 读取json文件第一行数据
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public dynamic Read(String path)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // Default text used when the file cannot be read: both data and version are empty
            // strings, so callers comparing versions treat a missing file as out of date.
            var json = serializer.Serialize(new { data = "", version = "" });
            Dictionary<string, dynamic> dicJson;
            try
            {
                // The file is read with the system default encoding, unlike the UTF-8 remote
                // fetches.
                StreamReader reader = new StreamReader(path, System.Text.Encoding.Default);
                // Only the first line is parsed, so the whole JSON object must sit on one line,
                // and later lines are ignored.
                json = reader.ReadLine();
                reader.Close();
                reader.Dispose();
            }
            catch (Exception)
            {

            }
            // Deserialization is outside the try, so a first line that is not valid JSON throws to
            // the caller.
            dicJson = serializer.Deserialize<Dictionary<string, dynamic>>(json);
            return dicJson;
        }
    }
}
