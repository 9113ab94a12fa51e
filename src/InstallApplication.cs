/*
 * Declares an empty internal class in the installer namespace, with no members.
 */
namespace Installer
{
  class InstallApplication
  {
  }
}
