/*
 * Keeps one concurrent FIFO of integers per registered channel index. SetChannels must run first:
 * Add drops values for unregistered indexes, and GetCount and Remove report 0 or false for them.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace MotionStudio.OscilloScope
{
	public class ChannelCache
	{
		private readonly IDictionary<int, ConcurrentQueue<int>> _cache = new Dictionary<int, ConcurrentQueue<int>>();

		public void SetChannels(IEnumerable<int> indexArray)
		{
			// Drains the old queues before the dictionary drops them.
			this.Clear();
			this._cache.Clear();
			foreach (int index in indexArray)
			{
				this._cache[index] = new ConcurrentQueue<int>();
			}
		}

		public void Add(int index, int value)
		{
			if (this._cache.ContainsKey(index))
			{
				this._cache[index].Enqueue(value);
			}
		}

		public int GetCount(int index)
		{
			if (this._cache.ContainsKey(index))
			{
				return this._cache[index].Count;
			}
			return 0;
		}

		public bool Remove(int index, out int value)
		{
			value = 0;
			// Short-circuit keeps an unknown index from throwing; value stays 0 whenever false is
			// returned.
			return this._cache.ContainsKey(index) && this._cache[index].TryDequeue(out value);
		}

		public void Clear()
		{
			foreach (var queue in this._cache.Values)
			{
				int value;
				while (queue.TryDequeue(out value))
				{ }
			}
		}
	}
}
