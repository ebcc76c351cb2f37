using System;

namespace QuameVio.Lannodex
{
    public enum QuestEventType
    {
        DECORATION_PLACED
    }

    /// <summary>
    /// Passes quest progress (an event type, a value and the id it concerns) to whoever listens.
    /// </summary>
    public static class QuestEventBus
    {
        public static event Action<int, int, string> EventPublished;

        public static void Publish(int type, int value, string id)
        {
            if (EventPublished != null)
            {
                EventPublished(type, value, id);
            }
        }
    }
}
