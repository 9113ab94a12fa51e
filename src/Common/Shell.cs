using System;
using System.Diagnostics;
using System.IO;

using log4net;

namespace Installer.Common
{
  /// <summary>
  /// Starts the tools that the commands call, found through PATH, and waits for them.
  /// </summary>
  public static class Shell
  {
    private static readonly ILog logger = LogManager.GetLogger (typeof (Shell));

    public static void IncludePath (string directory)
    {
      string path = Environment.GetEnvironmentVariable ("PATH");

      Environment.SetEnvironmentVariable ("PATH", String.Format ("{0}{1}{2}", path, Path.PathSeparator, directory));
    }

    public static void Execute (string program, params string[] arguments)
    {
      // The arguments are joined as given; the callers quote their paths themselves.
      var info             = new ProcessStartInfo (program, String.Join (" ", arguments));
      info.UseShellExecute = false;

      logger.Info (String.Format ("{0} {1}", info.FileName, info.Arguments));

      using (var process = Process.Start (info))
      {
        process.WaitForExit ();

        // A failed step is logged, not thrown: certutil -delstore fails when there is nothing to delete.
        if (process.ExitCode != 0)
        {
          logger.Error (String.Format ("{0} exited with code {1}", program, process.ExitCode));
        }
      }
    }
  }
}
