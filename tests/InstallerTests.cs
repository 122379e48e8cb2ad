/*
 * Loads the installer library through InstallUtil.Program.Main and checks what install and
 * uninstall leave behind: the link keys under HKEY_CLASSES_ROOT, the Msg.LOG text and the .reg
 * file. Each action is run twice, showing that a repeat still exits 0. Every test uses a new temp
 * folder, so the log and reg files start out absent.
 */
using System;
using System.IO;
using System.Linq;
using InstallLibrary;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// UploadDicomClientInstaller as the InstallUtil stand-in drives it. Mono keeps
    /// HKEY_CLASSES_ROOT in files under MONO_REGISTRY_PATH, a temporary folder in tests/run.
    /// </summary>
    public class InstallerTests
    {
        /// <summary>
        /// Path of the library assembly, which Main loads and scans for installer types.
        /// </summary>
        static readonly string Library = typeof(UploadDicomClientInstaller).Assembly.Location;

        [Fact]
        public void Install_registers_the_link_and_writes_the_log_and_reg_file()
        {
            // A backslash in the folder's name, as in a Windows path, is doubled in the .reg file.
            string targetdir = Directory.CreateDirectory(Path.Combine(NewDir(), @"Program Files\UploadDicomClient")).FullName;
            // The installer is expected to build this path without the trailing backslash that the
            // arguments add.
            string exe = Path.Combine(targetdir, "UploadDicomClient.exe");

            // The setup passes targetdir with a trailing backslash.
            Assert.Equal(0, InstallUtil.Program.Main(new[] { "/targetdir=" + targetdir + "\\", Library }));
            // Installing twice must still leave exactly one key, matched case-insensitively.
            Assert.Equal(0, InstallUtil.Program.Main(new[] { "/targetdir=" + targetdir + "\\", Library }));

            Assert.Single(Registry.ClassesRoot.GetSubKeyNames(), n => n.Equals("UploadDicomClient", StringComparison.OrdinalIgnoreCase));
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("UploadDicomClient"))
            {
                Assert.Equal("URL: UploadDicomClient Protocol Handler", key.GetValue(""));
                Assert.Equal(exe, key.GetValue("URL Protocol"));
                // The icon value is the exe path followed by ",1".
                Assert.Equal(exe + ",1", key.OpenSubKey("DefaultIcon").GetValue(""));
                // The command quotes both the exe path and %1.
                Assert.Equal("\"" + exe + "\" \"%1\"", key.OpenSubKey(@"shell\open\command").GetValue(""));
            }
            Assert.Contains("注册表修改是否成功：True", File.ReadAllText(Path.Combine(targetdir, "Log", "Msg.LOG")));
            // Exactly one .reg file is expected in the Reg folder, even after two installs.
            string reg = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(targetdir, "Reg"))));
            // In the .reg text, backslashes and quotes are escaped. A folder part
            // "Files\UploadDicomClient" appears as "Files\\UploadDicomClient", and the command is
            // written as @= "\"<exe>\" \"%1\"".
            Assert.Contains("@= \"\\\"" + exe.Replace("\\", "\\\\") + "\\\" \\\"%1\\\"\"", reg);
        }

        [Fact]
        public void Uninstall_removes_the_link_and_a_second_one_finds_none()
        {
            string targetdir = NewDir();
            Assert.Equal(0, InstallUtil.Program.Main(new[] { "/targetdir=" + targetdir, Library }));
            string workdir = Environment.CurrentDirectory;
            // Uninstall has no targetdir, so it logs to the fixed fallback folder, relative here.
            Environment.CurrentDirectory = targetdir;
            try
            {
                // Uninstall gets no targetdir, so it logs to its fallback folder, which here
                // resolves relative to targetdir.
                Assert.Equal(0, InstallUtil.Program.Main(new[] { "/u", Library }));
                Assert.Null(Registry.ClassesRoot.OpenSubKey("UploadDicomClient"));
                // A second uninstall still exits 0, and logs that the key is missing and that the
                // delete returned False.
                Assert.Equal(0, InstallUtil.Program.Main(new[] { "/u", Library }));
            }
            finally
            {
                Environment.CurrentDirectory = workdir;
            }
            // On Linux, "C:\jalnolix\UploadDicomClient" is not rooted, so Path.Combine treats it
            // as one folder name under targetdir: the folder the uninstalls wrote to.
            string log = File.ReadAllText(Path.Combine(targetdir, @"C:\jalnolix\UploadDicomClient", "Log", "Msg.LOG"));
            Assert.Contains("注册表信息删除：True", log);
            Assert.Contains(@"\UploadDicomClient不存在！", log);
            Assert.Contains("注册表信息删除：False", log);
        }

        static string NewDir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "UploadDicomClientTests", Guid.NewGuid().ToString("N"))).FullName;
        }
    }
}
