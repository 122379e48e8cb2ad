using System;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace UploadDicomClient
{
    public static class FileHandler
    {
        private static readonly string _directory = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string urlVersion = ConfigurationManager.AppSettings["UrlVersion"];
        private static readonly string urlApp = ConfigurationManager.AppSettings["UrlApp"];

        /// <summary>读取App的版本号
        /// 
        /// </summary>
        /// <returns>版本号信息</returns>
        public static string ReadAppVersion()
        {
            string version = "";
            try
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(_directory + "UploadDicomClient.exe");
                version = info.FileVersion;
            }
            catch (Exception)
            {
                // A failed read yields an empty string, so any non-empty server version then
                // counts as new.
                return version;
            }

            return version;
        }

        /// <summary>读取新App的版本号
        /// 
        /// </summary>
        /// <param name="url">App版本文件地址</param>
        /// <returns>版本号信息</returns>
        public static string GetUpoadVersion(string url)
        {
            string version = "";
            WebClient webClientNeedUpdate = new WebClient();

            try
            {
                byte[] pageData = webClientNeedUpdate.DownloadData(url);
                // Non-ASCII bytes decode as '?', so the file should hold plain ASCII. Surrounding
                // whitespace, such as a trailing newline, is dropped.
                version = Encoding.ASCII.GetString(pageData).Trim();
            }
            catch (Exception)
            {
                return version;
            }

            return version;
        }
        /// <summary>更新App
        /// 
        /// </summary> 
        public static string AppUpdate()
        {
            //返回结果
            //1  二进制文件更新
            //2  不需要更新
            string resultUpdate = "2";
            //读取服务器配置版本
            string version = GetUpoadVersion(urlVersion);
            // Empty means the download failed or the file was empty; either way no update is
            // offered.
            if (version == "")
            {
                return resultUpdate;
            }
            // Where both parse as versions, only a newer server version prompts an update.
            // Otherwise any difference does.
            string appVersionText = ReadAppVersion();
            if (Version.TryParse(version, out Version serverVersion) && Version.TryParse(appVersionText, out Version appVersion)
                ? serverVersion > appVersion : version != appVersionText)
            {
                MessageBox.Show("上传客户端有新版本，请更新！", "提示");
                // Process.Start hands the address to the shell's default handler.
                Process.Start(urlApp);//传下载地址
                resultUpdate = "1";

            }
            return resultUpdate;
        } 
    }
}
