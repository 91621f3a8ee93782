using System;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    /// <summary>
    /// Rounding to whole stat values; halves round away from zero.
    /// </summary>
    public static class GMath
    {
        public static int Round(double value)
        {
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }

        public static int Floor(double value)
        {
            return (int)Math.Floor(value);
        }

        public static int Ceil(double value)
        {
            return (int)Math.Ceiling(value);
        }
    }
}
