using System;
using System.Windows;

namespace TELNETRA.Display.Windows.WPFDisplay
{
    /// <summary>
    /// The program's start: the first argument, if any, is the project file the Shell opens.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static int Main(string[] args)
        {
            App app = new App();
            if (args.Length > 0)
            {
                app.Properties["StartFile"] = args[0];
            }
            return app.Run(new Shell());
        }
    }
}
