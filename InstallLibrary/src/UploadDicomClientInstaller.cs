/*
 * Registers a URL protocol named UploadDicomClient under HKEY_CLASSES_ROOT after installation and
 * removes it after uninstall, so the shell can start UploadDicomClient.exe with a URL as its
 * argument. AfterInstall reads the target directory from the install context and stores it in a
 * field. It then writes the registry keys and writes a matching .reg file beside the program. Msg
 * and Reg both read that stored directory: Msg falls back to a fixed directory when it is empty,
 * while Reg writes nothing. Progress and errors go to a size-rotated log file.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;

namespace InstallLibrary
{
    /// <summary>
    /// RunInstaller(true) lets installer tools such as InstallUtil or setup custom actions find and
    /// run this class.
    /// </summary>
    [RunInstaller(true)]
    public class UploadDicomClientInstaller : Installer
    {
        /// <summary>
        /// Empty until AfterInstall sets it.
        /// </summary>
        string targetdirPath = "";
        private IContainer components = null;
        public UploadDicomClientInstaller()
        {
            InitializeComponent();
            this.AfterInstall += new InstallEventHandler(this.UploadDicomClientInstaller_AfterInstall);//安装
            AfterUninstall += new InstallEventHandler(UploadDicomClientInstaller_AfterUninstall);//卸载
            BeforeInstall += new InstallEventHandler(UploadDicomClientInstaller_BeforeInstall);//开始安装
        }

        private void UploadDicomClientInstaller_BeforeInstall(object sender, InstallEventArgs e)
        {
        }


        /// <summary>
        /// 安装
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UploadDicomClientInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            //创建注册表
            targetdirPath = Context.Parameters["targetdir"];
            // parameters  include trailing backslash -- remove it.
            targetdirPath = targetdirPath.TrimEnd('\\');

            Msg("注册表信息添加开始：");
            Msg("文件路径：" + Path.Combine(targetdirPath, "UploadDicomClient.exe"));
            // An empty icon argument makes RegeditAdd use the executable's own icon. The result is
            // only logged, so a failure does not stop installation.
            bool added = RegeditAdd("UploadDicomClient", Path.Combine(targetdirPath, "UploadDicomClient.exe"), "");
            Msg("注册表修改是否成功：" + added.ToString());
            // Runs even when the registry write failed, so the .reg file exists for manual import.
            Reg("UploadDicomClient", Path.Combine(targetdirPath, "UploadDicomClient.exe"));
        }
        /// <summary>
        /// 卸载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UploadDicomClientInstaller_AfterUninstall(object sender, InstallEventArgs e)
        {
            Msg("注册表信息删除开始：");
            // AfterUninstall never sets targetdirPath, so unless this instance already ran
            // AfterInstall, these messages go to the fallback log directory.
            bool deleted = RegeditDelete("UploadDicomClient");
            Msg("注册表信息删除：" + deleted.ToString());
        }




        /// <summary>
        /// Returns true only when every key and value was written; any exception, such as lacking
        /// rights to write HKEY_CLASSES_ROOT, is logged and gives false.
        /// </summary>
        public bool RegeditAdd(string Root_Key, string file_application_path, string file_application_ico)
        {
            RegistryKey hKey = Registry.ClassesRoot;
            try
            {
                //Root_Key 打开子键Root_Key  
                var oKey = hKey.OpenSubKey(Root_Key, true);
                //如果该项存在  
                if (null != oKey)
                {
                    // The key is closed before DeleteSubKeyTree, and the whole tree is removed so
                    // subkeys from an earlier install do not survive.
                    oKey.Close();
                    //删除该项以及所有子项  
                    hKey.DeleteSubKeyTree(Root_Key);
                }
                //在HKEY_CLASSES_ROOT\下新建名为Root_Key的项  
                RegistryKey nKey = hKey.CreateSubKey(Root_Key);
                nKey.SetValue("", "URL: " + Root_Key + " Protocol Handler");
                //设置URL Protocol
                nKey.SetValue("URL Protocol", file_application_path);
                //在Root_Key下新建DefaultIcon子项  
                RegistryKey RootkeyIcon = nKey.CreateSubKey("DefaultIcon");
                if (!string.IsNullOrEmpty(file_application_ico))
                {
                    RootkeyIcon.SetValue("", file_application_ico);
                }
                else
                {
                    // For C:\App\UploadDicomClient.exe the icon value becomes
                    // "C:\App\UploadDicomClient.exe,1", icon index 1 inside the executable.
                    RootkeyIcon.SetValue("", file_application_path + ",1");
                }
                //在Root_Key下新建shell子项  
                RegistryKey commandKey = nKey.CreateSubKey(@"shell\open\command");
                //在HKEY_CLASSES_ROOT\Root_Key\shell下新建名为open的项  
                //设置(默认)值为file_application_path  
                commandKey.SetValue("", "\"" + file_application_path + "\"" + " \"%1\"");
                // The command value above is "C:\App\UploadDicomClient.exe" "%1"; the shell puts
                // the full URL in place of %1, and the quotes keep paths or URLs with spaces as
                // single arguments.
                commandKey.Close();
                RootkeyIcon.Close();
                nKey.Close();
                return true;
            }
            catch (Exception ex)
            {
                Msg(ex.Message);
                return false;
            }
            finally
            {
                hKey.Close();
            }
        }
        /// <summary>
        /// Returns true only if the key existed and its tree was deleted; a missing key is logged
        /// and gives false, as does any exception.
        /// </summary>
        public bool RegeditDelete(string Root_Key)
        {
            RegistryKey hKey = Registry.ClassesRoot;
            try
            {
                //打开子键  
                RegistryKey root_Key = hKey.OpenSubKey(Root_Key, true);
                if (null != root_Key)
                {
                    root_Key.Close();
                    //删除该项以及所有子项  
                    hKey.DeleteSubKeyTree(Root_Key);
                    return true;
                }
                else
                {
                    Msg("注册表中" + hKey + @"\" + Root_Key + "不存在！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Msg(ex.Message);
                return false;
            }
            finally
            {
                hKey.Close();
            }
        }
        /// <summary>
        /// Appends a timestamp line and then the message to Log\Msg.LOG, creating the directory if
        /// needed. Exceptions propagate, so a logging failure inside an install handler reaches the
        /// installer.
        /// </summary>
        public void Msg(string message)
        {
            string logPath = targetdirPath;
            // Reached whenever AfterInstall has not yet set the field on this instance.
            if (string.IsNullOrEmpty(logPath)) { logPath = @"C:\jalnolix\UploadDicomClient"; }
            try
            {
                string logDirPath = Path.Combine(logPath, "Log");
                if (!Directory.Exists(logDirPath))
                {
                    Directory.CreateDirectory(logDirPath);
                }
                string filePath = Path.Combine(logDirPath, "Msg.LOG");
                if (File.Exists(filePath))
                {
                    FileInfo fileInfo = new FileInfo(filePath);
                    // The limit is 100 * 1024 = 102400 bytes: a 102401-byte log is renamed with a
                    // timestamp down to ten-millionths of a second, and a new Msg.LOG starts,
                    // while a 102400-byte log is kept. The check runs before writing, so a file
                    // can end up slightly over the limit.
                    if (fileInfo.Length > 100 * 1024)
                    {
                        //超过大小进行转储
                        fileInfo.MoveTo(Path.Combine(logDirPath, "Msg." + DateTime.Now.ToString("yyyyMMddHHmmssfffffff") + ".LOG"));
                    }
                }
                using (FileStream fileStream = File.Open(filePath, FileMode.Append, FileAccess.Write))
                {
                    using (StreamWriter streamWriter = new StreamWriter(fileStream))
                    {
                        streamWriter.WriteLine(DateTime.Now.ToString());
                        streamWriter.WriteLine(message);
                        streamWriter.Close();
                    }
                    fileStream.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Writes a registry editor script for the same protocol key, replacing any earlier copy.
        /// </summary>
        public void Reg(string Root_Key, string file_application_path)
        {
            string logPath = targetdirPath;
            if (string.IsNullOrEmpty(logPath)) { return; }
            try
            {
                string regDirPath = Path.Combine(logPath, "Reg");
                if (!Directory.Exists(regDirPath))
                {
                    Directory.CreateDirectory(regDirPath);
                }
                string filePath = Path.Combine(regDirPath, "UploadDicomClient.reg");
                if (File.Exists(filePath))
                {
                    // Deleting first means the Append mode below always starts an empty file.
                    File.Delete(filePath);
                }
                using (FileStream fileStream = File.Open(filePath, FileMode.Append, FileAccess.Write))
                {
                    using (StreamWriter streamWriter = new StreamWriter(fileStream))
                    {
                        streamWriter.WriteLine("Windows Registry Editor Version 5.00");
                        streamWriter.WriteLine("[HKEY_CLASSES_ROOT\\" + Root_Key + "]");
                        streamWriter.WriteLine("@=\"URL: " + Root_Key + " Protocol Handler\"");
                        // Backslashes are doubled because .reg string values use backslash as an
                        // escape: C:\App\UploadDicomClient.exe is written as
                        // C:\\App\\UploadDicomClient.exe.
                        streamWriter.WriteLine("\"URL Protocol\"=\"" + file_application_path.Replace("\\", "\\\\") + " \\\"%1\\\"\"");
                        streamWriter.WriteLine("[HKEY_CLASSES_ROOT\\" + Root_Key + "\\shell]");
                        streamWriter.WriteLine("[HKEY_CLASSES_ROOT\\" + Root_Key + "\\shell\\open]");
                        streamWriter.WriteLine("[HKEY_CLASSES_ROOT\\" + Root_Key + "\\shell\\open\\command]");
                        // Embedded quotes are written as \" so that importing the script gives the
                        // same quoted command line that RegeditAdd stores; no DefaultIcon key is
                        // written.
                        streamWriter.WriteLine("@= \"\\\"" + file_application_path.Replace("\\", "\\\\") + "\\\" \\\"%1\\\"\"");
                        streamWriter.Close();
                    }
                    fileStream.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Frees the container created by InitializeComponent before the base installer cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
