/*
 * Holds one buff made from a passive skill: its effect and value, the turns left, and the skill,
 * fighter and team it came from. The simulator stores team-wide buffs keyed by passive skill id,
 * so a second buff with the same id replaces the first. It uses isFromTeam to leave out the asking
 * team's own buffs.
 */
namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public class Buff
    {
        readonly PassiveSkillEffect effect;
        readonly int value;
        /// <summary>
        /// The only mutable field; reduce counts it down.
        /// </summary>
        int duration;
        readonly int passiveSkillId;
        readonly int srcFighterId;
        readonly int srcFighterTeam;
        readonly bool b_isBossChallengeBuf;

        public Buff(int passive_skill_id, PassiveSkillEffect effect, int duration, int value, int srcFighterId, int srcFighterTeam, bool isBossChallengeBuf)
        {
            this.passiveSkillId = passive_skill_id;
            this.effect = effect;
            this.duration = duration;
            this.value = value;
            this.srcFighterId = srcFighterId;
            this.srcFighterTeam = srcFighterTeam;
            this.b_isBossChallengeBuf = isBossChallengeBuf;
        }

        public int getValue()
        {
            return value;
        }

        public PassiveSkillEffect getEffect()
        {
            return effect;
        }

        public int getDuration()
        {
            return duration;
        }

        public int getSrcFighterId()
        {
            return srcFighterId;
        }

        public bool isFromTeam(int teamNo)
        {
            return srcFighterTeam == teamNo;
        }

        public int getPassiveSkillId()
        {
            return passiveSkillId;
        }

        public bool isBossChallengeBuf()
        {
            return b_isBossChallengeBuf;
        }

        /// <summary>
        /// Returns true while the buff lasts; one with duration 1 expires on the first reduce.
        /// </summary>
        public bool reduce()
        {
            // With duration 3 the calls return true, true, then false; a buff built with 0 returns
            // false on its first call.
            duration--;
            return duration > 0;
        }

        /// <summary>
        /// Builds a JSON array for the client log with the effect written by its enum name: id 7,
        /// damage_per, value 20 and 2 turns left give [7,"damage_per",20,2].
        /// </summary>
        public string toDataArray()
        {
            return "[" + passiveSkillId + ",\"" + effect + "\"," + value + "," + duration + "]";
        }
    }
}
