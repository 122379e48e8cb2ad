// Stand-in for InstallUtil / the setup's custom action, which can't run an installer here: Mono's
// System.Configuration.Install leaves Installer.Install and Uninstall empty (they raise no events)
// and its InstallContext keeps the leading '/' in the names of "/name=value" arguments.
// It does the host's part and no more: it loads the assembly, creates each public Installer type
// marked [RunInstaller(true)], gives it an InstallContext with the "name=value" arguments, and
// raises what Install raises on .NET Framework (BeforeInstall, then AfterInstall) or, with /u,
// what Uninstall raises (BeforeUninstall, then AfterUninstall).
//
//   mono InstallUtil.exe [/u] /targetdir=<dir> <assembly>
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

namespace InstallUtil
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string[] uninstallFlags = { "/u", "-u", "/uninstall", "-uninstall" };
            bool uninstall = args.Any(a => uninstallFlags.Contains(a, StringComparer.OrdinalIgnoreCase));
            // An absolute path on Linux starts with '/' too, so an option is a flag above or a
            // "/name=value" pair; the one other argument is the assembly.
            string[] parameters = args.Where(a => (a.StartsWith("/") || a.StartsWith("-")) && a.Contains("=")).ToArray();
            string assemblyPath = args.Except(parameters).LastOrDefault(a => !uninstallFlags.Contains(a, StringComparer.OrdinalIgnoreCase));
            if (assemblyPath == null)
            {
                Console.Error.WriteLine("usage: InstallUtil.exe [/u] [/name=value ...] <assembly>");
                return 2;
            }

            InstallContext context = new InstallContext();
            foreach (string parameter in parameters)
            {
                int split = parameter.IndexOf('=');
                context.Parameters[parameter.Substring(0, split).TrimStart('/', '-')] = parameter.Substring(split + 1);
            }

            try
            {
                Assembly assembly = Assembly.LoadFrom(assemblyPath);
                foreach (Type type in assembly.GetExportedTypes().Where(IsRunInstaller))
                {
                    Installer installer = (Installer)Activator.CreateInstance(type);
                    installer.Context = context;
                    IDictionary savedState = new Hashtable();
                    Console.WriteLine((uninstall ? "Uninstalling " : "Installing ") + type.FullName);
                    if (uninstall)
                    {
                        Raise(installer, "OnBeforeUninstall", savedState);
                        Raise(installer, "OnAfterUninstall", savedState);
                    }
                    else
                    {
                        Raise(installer, "OnBeforeInstall", savedState);
                        Raise(installer, "OnAfterInstall", savedState);
                    }
                    Console.WriteLine("Done: " + type.FullName);
                }
                return 0;
            }
            catch (Exception ex)
            {
                Exception cause = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Console.Error.WriteLine("Failed: " + cause);
                return 1;
            }
        }

        static bool IsRunInstaller(Type type)
        {
            RunInstallerAttribute attribute = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
            return typeof(Installer).IsAssignableFrom(type) && !type.IsAbstract && attribute != null && attribute.RunInstaller;
        }

        // The On... methods are protected; they raise the installer's events.
        static void Raise(Installer installer, string method, IDictionary savedState)
        {
            typeof(Installer).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(installer, new object[] { savedState });
        }
    }
}
