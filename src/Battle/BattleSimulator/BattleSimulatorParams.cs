namespace Tornelia.Questland.Battle.BattleSimulator
{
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
