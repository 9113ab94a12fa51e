/*
 * Packs the app directory into <name>.appx inside that same directory with makeappx, deleting an
 * earlier package of that name first so it is not packed into the new one.
 */
using System;
using System.IO;

using Installer.Abstraction;
using Installer.Common;

namespace Installer
{
  public class MakeAppCommand : ICommand
  {
    private string appDirectory;

    private readonly string appName;

    public MakeAppCommand (string appDirectory, string appName)
    {
      this.appDirectory = appDirectory;
      this.appName      = appName;
    }

    public void Execute ()
    {
      string path = String.Format ("{0}{1}.appx", this.appDirectory, this.appName);

      if (File.Exists (path))
      {
        File.Delete (path);
      }
      
      // Trimmed only after the output path is built, because a backslash just before the closing
      // quote would escape that quote.
      this.appDirectory = this.appDirectory.TrimEnd ('\\');

      Shell.Execute ("makeappx", "pack", String.Format ("/d \"{0}\" /p \"{1}\"", this.appDirectory, path));
    }
  }
}
