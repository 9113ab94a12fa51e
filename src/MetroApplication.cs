using System.Collections.Generic;

using Installer.Abstraction;


namespace Installer
{
  /// <summary>
  /// Commands run in the order they are registered; the list is static, so it is shared by the
  /// whole process.
  /// </summary>
  public class MetroApplication
  {
    private static IList<ICommand> processes;

    static MetroApplication()
    {
      processes = new List<ICommand>();
    }

    public static void Register(ICommand process)
    {
      processes.Add(process);
    }

    public static void Deploy()
    {
      foreach (ICommand command in processes)
      {
        command.Execute();
      }
    }
  }
}
