using System;

namespace QuameVio.ExampleProject
{
	/// <summary>
	/// One booster of a reward: a fixed quantity, or a random one in [minQuantity, maxQuantity]
	/// that is rolled once and then kept.
	/// </summary>
	[Serializable]
	public class BoosterTouple
	{
		public BoosterType booster;
		public int quantity;
		public bool isQuantityRandom;
		public int minQuantity;
		public int maxQuantity;
		public string NPCID;

		private bool m_isRolled;
		private int m_rolledQuantity;

		public BoosterTouple()
		{
		}

		public BoosterTouple(BoosterType booster, int quantity, string npcId)
		{
			this.booster = booster;
			this.quantity = quantity;
			NPCID = npcId;
		}

		public int GetRolledQuantity()
		{
			if (!isQuantityRandom)
			{
				return quantity;
			}

			if (!m_isRolled)
			{
				m_rolledQuantity = UnityEngine.Random.Range(minQuantity, maxQuantity + 1);
				m_isRolled = true;
			}
			return m_rolledQuantity;
		}

		/// <summary>
		/// A copy with the same ranges, and the same rolled value if this one was rolled.
		/// </summary>
		internal BoosterTouple Copy()
		{
			return (BoosterTouple)MemberwiseClone();
		}
	}
}
