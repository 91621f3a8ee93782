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

    /// <summary>
    /// Settings that a caller sets before a battle.
    /// </summary>
    public static class BattleSimulatorParams
    {
        public static int percent_magic_reduction = 0;
        public static int flags = 0;

        public static bool isFlag(int flag)
        {
            return (flags & flag) != 0;
        }
    }
}
