using System;
using Installer.Abstraction;
using Installer.Common;

namespace Installer
{
  public class RegisterServiceCommand : ICommand
  {
    private readonly string serviceName;

    private readonly string binPath;

    public RegisterServiceCommand (string serviceName, string binPath)
    {
      this.serviceName = serviceName;
      this.binPath     = binPath;
    }

    public void Execute ()
    {
      // The service binary is Gateway.exe under binPath, so binPath must end with a backslash; sc
      // takes each option's value after a space, as in "binPath= <path>".
      Shell.Execute ("sc", "create", this.serviceName, String.Format ("binPath= \"{0}Gateway.exe\"", this.binPath), "start= auto");
      Shell.Execute ("sc", "start", this.serviceName);
    }
  }
}
