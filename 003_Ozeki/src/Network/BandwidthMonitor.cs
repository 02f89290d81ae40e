/*
 * Runs one process-wide monitor, created by the static constructor, that ticks every second and
 * calls Set on each registered DataCounter, so each counter reports the bytes it gathered in that
 * second. Adding a counter starts the timer, and removing the last one stops it. List changes,
 * timer calls and the tick loop all run under one lock, so a counter cannot be added or removed
 * while a tick is walking the list.
 */
using System.Collections.Generic;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Ozeki.Network
{
	public class BandwidthMonitor
	{
		private Timer? _timer;
		private List<DataCounter>? _list;
		private object? _sync;
		private static BandwidthMonitor? _instance;

		public static BandwidthMonitor? Instance
        {
			get { return _instance; }
		}

		static BandwidthMonitor()
        {
			_instance = new BandwidthMonitor();
        }

        private BandwidthMonitor()
		{
			_list = new List<DataCounter>();
			_sync = new object();
			_timer = new Timer(1000);
			_timer.Elapsed += Timer_Elapsed;
		}

		public void AddDataCounter(DataCounter counter)
		{
			lock (_sync)
			{
				_list.Add(counter);
				_timer.Start();
			}
		}

		public void RemoveDataCounter(DataCounter counter)
		{
			lock (_sync)
			{
				_list.Remove(counter);
				if (_list.Count == 0)
				{
					_timer.Stop();
				}
			}
		}

		private void Timer_Elapsed(object? sender, ElapsedEventArgs e)
		{
			lock (_sync)
			{
				foreach (DataCounter counter in _list)
				{
					counter.Set();
				}
			}
		}

		public void Close()
		{
			lock (_sync)
			{
				_timer.Stop();
				_timer.Dispose();
			}
		}
	}
}
