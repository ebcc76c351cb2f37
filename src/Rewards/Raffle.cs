using System.Collections.Generic;

namespace QuameVio.ExampleProject
{
	/// <summary>
	/// Weighted draw: each entry wins with a chance of its weight over the total weight.
	/// </summary>
	public class Raffle<T>
	{
		private readonly List<KeyValuePair<T, int>> m_entries = new List<KeyValuePair<T, int>>();

		/// <summary>
		/// Adds the entry, or replaces its weight when it is already in. A weight of 0 or less never wins.
		/// </summary>
		public void SetWeight(T entry, int weight)
		{
			for (int i = 0; i < m_entries.Count; i++)
			{
				if (EqualityComparer<T>.Default.Equals(m_entries[i].Key, entry))
				{
					m_entries[i] = new KeyValuePair<T, int>(entry, weight);
					return;
				}
			}
			m_entries.Add(new KeyValuePair<T, int>(entry, weight));
		}

		/// <summary>
		/// Returns default(T) when no entry has a positive weight.
		/// </summary>
		public T PickWinner()
		{
			int total = 0;
			foreach (KeyValuePair<T, int> entry in m_entries)
			{
				if (entry.Value > 0)
				{
					total += entry.Value;
				}
			}

			if (total <= 0)
			{
				return default(T);
			}

			int ticket = UnityEngine.Random.Range(0, total);
			foreach (KeyValuePair<T, int> entry in m_entries)
			{
				if (entry.Value <= 0)
				{
					continue;
				}
				if (ticket < entry.Value)
				{
					return entry.Key;
				}
				ticket -= entry.Value;
			}
			return default(T);
		}
	}
}
