/*
 * Names two actions, deploy and register, as string constants.
 */
namespace Installer
{
  public class Constants
  {
    public const string Deploy = "deploy";

    public const string Register = "register";
  }
}
