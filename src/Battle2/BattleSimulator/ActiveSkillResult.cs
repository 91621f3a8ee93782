/*
 * Carries what one skill use did, as built by the ActiveSkillEffect methods; every field except
 * leach_heal is set once in the constructor.
 */
namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public class ActiveSkillResult
    {
        /// <summary>
        /// hp_taken is negative for a heal, and damage may exceed hp_taken by the defence that
        /// absorbed it.
        /// </summary>
        public readonly long damage, hp_taken, full_defence;
        public readonly bool was_crit, was_dodge;
        public readonly int stunned_on;
        public readonly bool was_ressurection;
        public long leach_heal;

        public ActiveSkillResult(long damage, long full_defence, long hp_taken, bool was_crit, bool was_dodge, int stunned_on, bool was_ressurection, long leach_heal)
        {
            this.damage = damage;
            this.full_defence = full_defence;
            this.hp_taken = hp_taken;
            this.was_crit = was_crit;
            this.was_dodge = was_dodge;
            this.stunned_on = stunned_on;
            this.was_ressurection = was_ressurection;
            this.leach_heal = leach_heal;
        }
    }
}
