/*
 * Accumulates byte counts passed to Add. Each time Set is called, which the bandwidth monitor does
 * once a second, it raises Elapsed with the rate for the interval and the running average in
 * kilobits, then clears the per-interval count while keeping the total.
 */
using System;

namespace Ozeki.Network
{
	public class ByteCounterEventArgs : EventArgs
	{
		public double KBitsPerSec { get; set; }
		public double AverageKBitsPerSec { get; set; }
	}

	public class DataCounter
	{
		private object _sync;
		private int _resetCount;
		private int _bytesCount;
		private long _totalBytesCount;

		public event EventHandler<ByteCounterEventArgs>? Elapsed;

		public DataCounter()
		{
			_sync = new object();
			_bytesCount = 0;
			_resetCount = 0;
		}

		public void Add(int dataLength)
		{
			lock (_sync)
			{
				_bytesCount += dataLength;
				_totalBytesCount += dataLength;
			}
		}

		public void Set()
		{
			lock (_sync)
			{
				_resetCount++;
				OnElapsed();
				_bytesCount = 0;
			}
		}

		/// <summary>
		/// The average divides the total by the number of Set calls, so 4000 bytes over two
		/// intervals gives 32 kbit / 2 = 16. An interval with no bytes raises no event but still
		/// counts toward the average.
		/// </summary>
		private void OnElapsed()
		{
			double averageKBits = GetAverageKBits();
			double kBitsCount = GetKBitsCount();
			if (_bytesCount == 0)
			{
				return;
			}
			var e = Elapsed;
			if (e != null)
			{
				e(this, new ByteCounterEventArgs() { AverageKBitsPerSec = averageKBits, KBitsPerSec = kBitsCount });
			}
		}

		private double GetKBitsCount()
		{
			return ConvertToKBitPerSec(_bytesCount);
		}

		private double GetAverageKBits()
		{
			return ConvertToKBitPerSec(_totalBytesCount) / _resetCount;
		}

		private double ConvertToKBitPerSec(long byteCount)
		{
			// The total is a long, so a long session does not overflow it, and byteCount * 8 is
			// computed in double. For example, 2000 bytes gives 16 kbit.
			return ((byteCount * 8.0d) / 1000.0d);
		}
	}
}
