// Stand-in for InstallUtil's uninstall, because Mono's installutil calls Install where
// /uninstall asks for Uninstall. It does InstallUtil's part for "/uninstall ASSEMBLY" and no more.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;

namespace InstallUtil
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || args[0] != "/uninstall")
            {
                Console.Error.WriteLine("Usage: InstallUtil.exe /uninstall ASSEMBLY");
                return 1;
            }

            var assembly = Assembly.LoadFrom(Path.GetFullPath(args[1]));
            foreach (var type in assembly.GetTypes())
            {
                var runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (typeof(Installer).IsAssignableFrom(type) && !type.IsAbstract
                    && runInstaller != null && runInstaller.RunInstaller)
                {
                    Console.WriteLine("Uninstalling " + type.FullName);
                    using (var installer = (Installer)Activator.CreateInstance(type))
                    {
                        // InstallUtil hands Uninstall the state it saved in the .InstallState file
                        // at install time; this stub always passes an empty Hashtable.
                        installer.Uninstall(new Hashtable());
                    }
                }
            }
            return 0;
        }
    }
}
