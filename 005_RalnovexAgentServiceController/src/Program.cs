/*
 * Turns on visual styles, passes the command-line arguments to SingleInstanceController.Run and
 * disposes that controller once Run returns.
 */
using System;
using System.Windows.Forms;

namespace Ralnovex.Agent.Service.Controller
{
  internal static class Program
  {
    [STAThread]
    // The main entry point for the application.
    static void Main(string[] args)
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      using (SingleInstanceController controller = new SingleInstanceController())
        controller.Run(args);
    }
  }
}
