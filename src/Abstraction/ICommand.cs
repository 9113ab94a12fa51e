/*
 * Defines one parameterless Execute action, implemented by the installer's step classes.
 */
namespace Installer.Abstraction
{
  public interface ICommand
  {
    void Execute ();
  }
}
