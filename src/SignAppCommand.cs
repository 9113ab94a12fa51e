/*
 * Signs the packed .appx with the .pfx from the Cert folder under the base directory, using
 * SHA-256 as the file digest.
 */
using System;
using Installer.Abstraction;
using Installer.Common;

namespace Installer
{
  public class SignAppCommand : ICommand
  {
    private readonly string appDirectory;

    private readonly string appName;

    public SignAppCommand (string appDirectory, string appName)
    {
      this.appDirectory = appDirectory;
      this.appName      = appName;
    }

    public void Execute ()
    {

      string appPath  = String.Format ("{0}{1}.appx", this.appDirectory, this.appName);
      string certPath = String.Format ("\"{0}Cert\\telerik.pfx\"", AppDomain.CurrentDomain.BaseDirectory);

      // Queued after MakeAppCommand because the package file must already exist; both paths are
      // quoted for spaces.
      Shell.Execute ("signtool", "sign", String.Format ("/f {0} /v /fd sha256", certPath), String.Format ("\"{0}\"", appPath));
    }
  }
}
