/*
 * Installs the packed .appx from the app directory through two PowerShell calls, first loading the
 * appx module, then adding the package.
 */
using System;
using Installer.Abstraction;
using Installer.Common;

namespace Installer
{
  public class AddPackageCommand : ICommand
  {
    private readonly string appDirectory;

    private readonly string appName;

    public AddPackageCommand (string appDirectory, string appName)
    {
      this.appDirectory = appDirectory;
      this.appName      = appName;
    }

    public void Execute ()
    {
      // Single quotes keep a path with spaces as one PowerShell string; appDirectory must end with
      // a separator.
      string appPath  = String.Format ("'{0}{1}.appx'", this.appDirectory, this.appName);

      Shell.Execute ("powershell", "import-module", "appx");
      Shell.Execute ("powershell", "add-appxpackage", appPath);
    }
  }
}
