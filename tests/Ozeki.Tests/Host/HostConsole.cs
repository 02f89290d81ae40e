using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Ozeki.Tests.Host
{
    /// <summary>
    /// The host start's console: lines typed to its runner and the lines it printed.
    /// </summary>
    public sealed class HostConsole : TextWriter
    {
        private readonly List<string> _lines = new List<string>();
        private readonly List<int> _threads = new List<int>();

        public HostConsole()
        {
            Runner = new OzHostRunner(this);
        }

        /// <summary>The host start.</summary>
        public OzHostRunner Runner { get; }

        public override Encoding Encoding => Encoding.UTF8;

        /// <summary>Everything printed so far.</summary>
        public string Text
        {
            get { lock (_lines) { return string.Join("\n", _lines); } }
        }

        public override void WriteLine(string value)
        {
            lock (_lines)
            {
                _lines.Add(value);
                _threads.Add(Environment.CurrentManagedThreadId);
                Monitor.PulseAll(_lines);
            }
        }

        /// <summary>
        /// Types a line and returns the lines printed while it was taken (on the typing thread: not
        /// the lines a port or timer printed meanwhile).
        /// </summary>
        public List<string> Type(string line)
        {
            int from;
            lock (_lines)
            {
                from = _lines.Count;
            }
            Runner.Deliver(line);
            lock (_lines)
            {
                int thread = Environment.CurrentManagedThreadId;
                return _lines.Where((l, i) => i >= from && _threads[i] == thread).ToList();
            }
        }

        /// <summary>Attaches a bare board, types the welcome lines as the board and returns its port.</summary>
        public string BareBoard(params string[] welcomes)
        {
            string port = Type("board").Single().Substring("Bare board on ".Length).Split(':')[0];
            foreach (string welcome in welcomes)
            {
                Type(port + " " + welcome);
            }
            return port;
        }

        /// <summary>Waits until a printed line contains the text and returns that line.</summary>
        public string WaitFor(string text)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(3);
            lock (_lines)
            {
                while (true)
                {
                    string found = _lines.FirstOrDefault(l => l.Contains(text));
                    if (found != null)
                    {
                        return found;
                    }
                    TimeSpan left = end - DateTime.UtcNow;
                    Assert.True(left > TimeSpan.Zero, "Not printed: " + text);
                    Monitor.Wait(_lines, left);
                }
            }
        }

        /// <summary>The number of the control "[n] what" on the printed line that contains the row text.</summary>
        public static int Control(List<string> printed, string row, string what)
        {
            string line = printed.Last(l => l.Contains(row));
            return int.Parse(Regex.Match(line, @"\[(\d+)\] " + Regex.Escape(what)).Groups[1].Value);
        }
    }
}
