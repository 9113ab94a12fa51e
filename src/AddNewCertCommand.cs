/*
 * Adds the .cer file from the Cert folder under the application's base directory to the given
 * certificate store with certutil, quoting the path for spaces.
 */
using System;
using Installer.Abstraction;
using Installer.Common;

namespace Installer
{
  public class AddNewCertCommand : ICommand
  {
    private string store;

    private string location;

    public AddNewCertCommand (string store)
    {
      this.store = store;
    }

    public void Execute ()
    {
      string location  = String.Format ("\"{0}Cert\\telerik.cer\"", AppDomain.CurrentDomain.BaseDirectory);

      Shell.Execute ("certutil", "-addstore", this.store, location);
    }
  }
}
