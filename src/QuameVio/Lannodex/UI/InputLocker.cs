using System.Collections.Generic;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Inputs that some flow (a tutorial, an animation) has switched off for a while.
    /// </summary>
    public static class InputLocker
    {
        public enum Inputs
        {
            DECORATIONPURCHASE
        }

        private static readonly HashSet<Inputs> s_lockedInputs = new HashSet<Inputs>();

        public static bool IsLocked(Inputs input)
        {
            return s_lockedInputs.Contains(input);
        }

        public static void Lock(Inputs input)
        {
            s_lockedInputs.Add(input);
        }

        public static void Unlock(Inputs input)
        {
            s_lockedInputs.Remove(input);
        }
    }
}
