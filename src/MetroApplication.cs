/*
 * Holds one process-wide command list; Register appends, and Deploy runs the commands in order,
 * stopping at the first exception.
 */
using System.Collections.Generic;

using Installer.Abstraction;


namespace Installer
{
  public class MetroApplication
  {
    private static IList<ICommand> commands;

    static MetroApplication()
    {
      commands = new List<ICommand>();
    }

    public static void Register(ICommand command)
    {
      commands.Add(command);
    }

    public static void Deploy()
    {
      foreach (ICommand command in commands)
      {
        command.Execute();
      }
    }
  }
}
