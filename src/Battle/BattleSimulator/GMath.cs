using System;

namespace Tornelia.Questland.Battle.BattleSimulator
{
    /// <summary>
    /// Rounding to whole stat values; halves round away from zero.
    /// </summary>
    public static class GMath
    {
        public static long Round(double value)
        {
            return (long)Math.Round(value, MidpointRounding.AwayFromZero);
        }

        public static long Floor(double value)
        {
            return (long)Math.Floor(value);
        }

        public static long Ceil(double value)
        {
            return (long)Math.Ceiling(value);
        }
    }
}
