using System.Globalization;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Price overrides for the store's A/B test: the constant "DECORATION_PRICE_AB_" + id holds the
    /// price a decoration sells for in the player's group.
    /// </summary>
    public class NpcItemPriceABTesting
    {
        private const string PRICE_KEY_PREFIX = "DECORATION_PRICE_AB_";

        private static NpcItemPriceABTesting s_instance;

        public static NpcItemPriceABTesting Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new NpcItemPriceABTesting();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Null when there is no override, or when it is not a whole number.
        /// </summary>
        public int? GetNpcPrice(string npcId)
        {
            if (string.IsNullOrEmpty(npcId))
            {
                return null;
            }

            string value;
            if (!GameConstants.TryGetString(PRICE_KEY_PREFIX + npcId, out value))
            {
                return null;
            }

            int price;
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out price))
            {
                return price;
            }

            return null;
        }
    }
}
