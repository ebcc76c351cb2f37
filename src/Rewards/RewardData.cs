using System;
using System.Collections.Generic;

namespace QuameVio.ExampleProject
{
	/// <summary>
	/// One row of the reward database: the boosters a reward gives, the pool (chest) it belongs to,
	/// its weight in the raffle and the level it needs.
	/// </summary>
	[Serializable]
	public class RewardData
	{
		public string cohort;
		public int pool;
		public int weight;
		public int requiredLevel;
		public List<BoosterTouple> boosters = new List<BoosterTouple>();

		public RewardData()
		{
		}

		/// <summary>
		/// Copies the row and each of its boosters, so rolling the copy leaves the original as it was.
		/// </summary>
		public RewardData(RewardData other)
		{
			cohort = other.cohort;
			pool = other.pool;
			weight = other.weight;
			requiredLevel = other.requiredLevel;
			boosters = new List<BoosterTouple>(other.boosters.Count);
			foreach (BoosterTouple booster in other.boosters)
			{
				boosters.Add(booster == null ? null : booster.Copy());
			}
		}

		public int GetRequiredLevel()
		{
			return requiredLevel;
		}

		/// <summary>
		/// Fixes the quantity of every random booster.
		/// </summary>
		public void Roll()
		{
			foreach (BoosterTouple booster in boosters)
			{
				if (booster != null)
				{
					booster.GetRolledQuantity();
				}
			}
		}
	}
}
