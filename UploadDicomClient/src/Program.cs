/*
 * Starts the upload client from a registered link. It strips the scheme prefix and slashes, stops
 * when FileHandler.AppUpdate returns "1", and otherwise opens HttpUploadClientForm with the
 * remaining "accessToken,telemedicineId" text.
 */
using System;
using System.Windows.Forms;

namespace UploadDicomClient
{
    static class Program
    {
        /// <summary>
        /// 程序入口：参数为注册的链接 UploadDicomClient:accessToken,telemedicineId
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string paraStr = args.Length > 0 ? args[0] : string.Empty;
            if (paraStr.StartsWith("UploadDicomClient:", StringComparison.OrdinalIgnoreCase))
            {
                paraStr = paraStr.Substring("UploadDicomClient:".Length);
            }
            paraStr = paraStr.Trim('/');
            //有新版本时已打开下载地址，程序结束
            if (FileHandler.AppUpdate() == "1")
            {
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new HttpUploadClientForm(paraStr));
        }
    }
}
