// The host's start program: starts the host (see OzHostRunner), then delivers each line typed on
// standard input, "<connection> <text>", as a message to that connection, until the input ends.

namespace Ozeki
{
    /// <summary>
    /// Entry point of the host's start.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts the host, wires standard input and output to it, and stops it at the end of input.
        /// </summary>
        public static void Main(string[] args)
        {
            OzHostRunner host = new OzHostRunner(Console.Out);
            host.Start();
            Console.WriteLine("Type '<connection> <text>' to send a message (for example: Scheduler schedule 'name' 'text' 2030.1.2 8:05). End the input to stop.");
            Console.WriteLine("Devices: 'attach <EmulatorClass> [name] [port]', 'board' (a bare board; then '<port> <line>'), '<device> <text>', '<device> .<Method> [args]'.");
            Console.WriteLine("GUI: '.page <app>/<page>', '.menus <app>', '.list <Type>', '.new <Type> key=value&...', '.form <Type or connection>', '.click <n>', '.set <n> <value>', '.show',");
            Console.WriteLine("     '.install <Type> [args]', '.rename <connection> <name>', '.remove <connection>', '.routes', '.url <url> [body]', '.licence <text>', '.queue <connection>'.");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                host.Deliver(line);
            }

            host.Stop();
        }
    }
}
