/*
 * Starts the main window, optionally passing it a file name taken from the command line.
 */
namespace ComputerVisionDemo
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // All arguments are joined with no separator, so args "a" and "b" give "ab". Without
            // arguments the form gets an empty string.
            if (args.Length != 0)
            {
                var fileToRead = string.Empty;
                foreach (var arg in args)
                {
                    fileToRead += arg;
                }
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm(fileToRead));
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm(""));
            }
        }
    }
}
