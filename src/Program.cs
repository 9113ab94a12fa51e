/*
 * Runs the installer: it clears old packages from the Content folder, stamps a fixed publisher
 * into AppxManifest.xml, and takes the package name from the manifest's display name. The
 * arguments choose which commands are queued on MetroApplication, and Deploy runs them in order:
 * certificate replacement, then pack and sign, then install. Side-loading policy is written to the
 * registry at once, during queuing, so it precedes every queued command.
 */
using System;
using System.IO;

using Installer.Common;

using Microsoft.Win32;

using log4net;

namespace Installer
{
  class Program
  {
    private static readonly ILog logger;

    static Program()
    {
      // The logger is created first, then log4net loads its settings from the application's
      // configuration file.
      logger = LogManager.GetLogger(typeof(Program));

      log4net.Config.XmlConfigurator.Configure ();
    }

    static void Main(string[] args)
    {
      Shell.IncludePath (@"C:\Program Files (x86)\Windows Kits\8.0\bin\x86");
      Shell.IncludePath (@"C:\Windows\System32\WindowsPowerShell\v1.0");
      Shell.IncludePath (@"C:\Windows\System32");

      try
      {
        // Only "/register" alone selects registration; "/make install" packs, signs and adds the
        // package, while "/make" with any other second word or a third argument skips the install.
        bool register  = args.Length == 1 && args[0] == "/register";
        bool make      = args.Length > 0 && args[0] == "/make";
        bool install   = false;

        if (make && args.Length == 2)
        {
          install = args[1] == "install";
        }

        var     appDir      = String.Format ("{0}Content\\", AppDomain.CurrentDomain.BaseDirectory);
        // Every .appx in Content is deleted on each run, whatever the arguments.
        var     oldFiles    = new DirectoryInfo (appDir).GetFiles ("*.appx");
        
        foreach (var oldfile in oldFiles)
        {
          oldfile.Delete();
        }

        var     location    = CheckManifestExists (appDir);
        var     manifest    = new ApplicationManifest(location);

        UpdateIdentityInManifest (manifest);

        // A missing element makes this throw and ends in the catch below; spaces become
        // underscores, so "My App" gives My_App.appx.
        var     appName      = manifest.GetElement ("//ns:Package/ns:Properties/ns:DisplayName").InnerXml;

        if (!string.IsNullOrEmpty(appName))
          appName = appName.Replace (' ', '_');

        if (register)
        {
          MetroApplication.Register (new RemoveExistingCertCommand("root", "telerik.com"));
          MetroApplication.Register (new AddNewCertCommand ("root"));
          InitSideLoading ();
        }

        if (make)
        {
          MetroApplication.Register ( new MakeAppCommand(appDir, appName));
          MetroApplication.Register (new SignAppCommand (appDir, appName));
        }

        if (install)
          MetroApplication.Register (new AddPackageCommand (appDir, appName));

        MetroApplication.Deploy ();
      }
      catch (Exception ex)
      {
        // Any failure stops the remaining commands, is logged and makes the exit code non-zero.
        logger.Error (ex);
        Environment.ExitCode = 1;
      }
    }

    private static void InitSideLoading()
    {
      var subkey = @"Software\Policies\Microsoft\Windows\Appx";

      // Opened writable under HKLM, so the process needs rights to write there.
      var policyKey   = Registry.LocalMachine.OpenSubKey (subkey, true);

      // The key is created when it is missing; the values are set either way.
      if (policyKey == null)
      {
        policyKey = Registry.LocalMachine.CreateSubKey (subkey);
      }

      policyKey.SetValue ("AllowAllTrustedApps", 1);
      policyKey.SetValue ("AllowDeploymentInSpecialProfiles", 1);
      policyKey.Close ();
    }

    private static void UpdateIdentityInManifest (ApplicationManifest applicationManifest)
    {
      var element  = applicationManifest.GetElement ("//ns:Package/ns:Identity");
      var name     = "telerik.com";

      var identity = string.Format("CN={0}", name);

      element.Attributes["Publisher"].Value = identity;

      element = applicationManifest.GetElement ("//ns:Package/ns:Properties/ns:PublisherDisplayName");
      element.InnerXml = name;

      applicationManifest.Save ();
    }
    
    /// <summary>
    /// The file name is appended directly, so a non-empty directory must end with a separator, as
    /// appDir does.
    /// </summary>
    private static string CheckManifestExists (string directory)
    {
      if (string.IsNullOrEmpty (directory))
        directory = AppDomain.CurrentDomain.BaseDirectory;
        
      string location = String.Format ("{0}AppxManifest.xml", directory);
      if (!File.Exists (location))
        throw new Exception ("No manifest defined");

      return location;
    }
  }
}
