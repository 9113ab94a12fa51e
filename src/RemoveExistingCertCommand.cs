/*
 * Deletes the named certificate from the given store with certutil; Program queues it before the
 * certificate is added again.
 */
using Installer.Abstraction;
using Installer.Common;

namespace Installer
{
  public class RemoveExistingCertCommand : ICommand
  {
    private string store;

    private string cert;

    public RemoveExistingCertCommand (string store, string cert)
    {
      this.store  = store;
      this.cert   = cert;
    }

    public void Execute ()
    {
      Shell.Execute ("certutil", "-delstore", this.store, this.cert);
    }
  }
}
