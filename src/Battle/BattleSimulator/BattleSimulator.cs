using System.Collections.Generic;
using System.Linq;

namespace Tornelia.Questland.Battle.BattleSimulator
{
    /// <summary>
    /// One battle between two teams: it joins the fighters, holds the seeded random sequence, the
    /// team-wide buffs and the client log, and runs the turns.
    /// </summary>
    public class BattleSimulator
    {
        private readonly List<Fighter> team1;
        private readonly List<Fighter> team2;
        private readonly int turnsDamageIncrementInterval;
        private readonly Dictionary<int, Buff> globalBuffs = new Dictionary<int, Buff>();
        private readonly List<string> clientLog = new List<string>();
        private int freePassiveSkillId;
        // The whole state of the random generator is this one number, so storeSeed can save it.
        private ulong seed;
        private ulong storedSeed;

        public BattleSimulator(List<Fighter> team1, List<Fighter> team2, int seed, int turnsDamageIncrementInterval)
        {
            this.team1 = team1;
            this.team2 = team2;
            this.seed = (ulong)seed;
            this.turnsDamageIncrementInterval = turnsDamageIncrementInterval;
            int passiveSkillId = 1;
            foreach (Fighter f in team1)
            {
                f.initMissingParams(this, 1, ref passiveSkillId);
            }
            foreach (Fighter f in team2)
            {
                f.initMissingParams(this, 2, ref passiveSkillId);
            }
            this.freePassiveSkillId = passiveSkillId;
        }

        /// <summary>
        /// Runs up to maxTurns turns and returns the winning team, or 0 when both teams are still
        /// alive after them.
        /// </summary>
        public int simulate(int maxTurns)
        {
            for (int turn = 0; turn < maxTurns; turn++)
            {
                this.playTeam(this.team1, this.team2);
                this.playTeam(this.team2, this.team1);
                if (!anyAlive(this.team2))
                {
                    return 1;
                }
                if (!anyAlive(this.team1))
                {
                    return 2;
                }
                foreach (Fighter f in this.team1.Concat(this.team2))
                {
                    if (f.isAlive())
                    {
                        f.decreaseWaits();
                        f.increaseAP();
                    }
                }
            }
            return 0;
        }

        private void playTeam(List<Fighter> team, List<Fighter> enemies)
        {
            foreach (Fighter f in team)
            {
                if (!anyAlive(enemies))
                {
                    return;
                }
                if (f.isAlive() && f.getWait() == 1)
                {
                    this.act(f, team, enemies);
                }
            }
        }

        private void act(Fighter f, List<Fighter> team, List<Fighter> enemies)
        {
            int skillId;
            int targetPos = 0;
            switch (f.getAI())
            {
                case FighterAI.player_campaign:
                    PlayerMobsWaveAI.getTarget(f, enemies, out skillId, out targetPos);
                    break;
                case FighterAI.player_attacker:
                case FighterAI.player_defender:
                    PvpAI.getTarget(f, enemies, out skillId, out targetPos);
                    break;
                case FighterAI.player_event_boss:
                    PlayerEventBossAI.getTarget(f, enemies, out skillId, out targetPos);
                    break;
                default:
                    ActiveSkill any = f.getAnySkill();
                    skillId = any != null ? any.getID() : 0;
                    break;
            }
            if (skillId == 0)
            {
                foreach (Fighter target in BattleTarget.getTargets(BattleTarget.Enum.enemy, f, team, enemies, true, targetPos))
                {
                    target.take(f);
                }
                return;
            }
            ActiveSkill skl = f.getSkillById(skillId);
            f.chargeAP(skl.getReqAP());
            skl.startCooldown();
            foreach (Fighter target in BattleTarget.getTargets(skl.getSkillTarget(), f, team, enemies, skl.worksOnAlive(), targetPos))
            {
                target.take(f, skl);
            }
        }

        private static bool anyAlive(List<Fighter> team)
        {
            return team.Exists(f => f.isAlive());
        }

        public void storeSeed()
        {
            this.storedSeed = this.seed;
        }

        public void restoreSeed()
        {
            this.seed = this.storedSeed;
        }

        /// <summary>
        /// Draws a number from 0 to 99 and says whether it is below percent.
        /// </summary>
        public bool crossRandchancePercent(int percent)
        {
            // A 64-bit linear congruential step; the high bits are the best mixed.
            this.seed = unchecked(this.seed * 6364136223846793005UL + 1442695040888963407UL);
            return (int)((this.seed >> 33) % 100) < percent;
        }

        public void addClientLog(List<string> entry)
        {
            // Each part is already JSON text, so the entry is the array of its parts.
            this.clientLog.Add("[" + string.Join(",", entry) + "]");
        }

        public string getClientLog()
        {
            return "[" + string.Join(",", this.clientLog) + "]";
        }

        /// <summary>
        /// A team-wide buff acts on the team other than the one of the fighter that put it.
        /// </summary>
        public void putGlobalBuff(Buff buff)
        {
            this.globalBuffs[buff.getPassiveSkillId()] = buff;
        }

        public void removeGlobalBuffByPassiveId(int passiveSkillId)
        {
            this.globalBuffs.Remove(passiveSkillId);
        }

        public List<Buff> getAllGlobalModifiers(int team)
        {
            List<Buff> list = new List<Buff>();
            foreach (KeyValuePair<int, Buff> i in this.globalBuffs)
            {
                if (!i.Value.isFromTeam(team))
                {
                    list.Add(i.Value);
                }
            }
            return list;
        }

        public int getGlobalModifiers(int team, PassiveSkillEffect effect)
        {
            int sum_value = 0;
            foreach (Buff bf in this.getAllGlobalModifiers(team))
            {
                if (bf.getEffect() == effect)
                {
                    sum_value += bf.getValue();
                }
            }
            return sum_value;
        }

        public int getFreePassiveSkillId()
        {
            return this.freePassiveSkillId++;
        }

        /// <summary>
        /// Position 1 is the boss slot; every other position holds a minion.
        /// </summary>
        public bool anyAliveMinion(int team)
        {
            return (team == 1 ? this.team1 : this.team2).Exists(f => f.getPosition() != 1 && f.isAlive());
        }

        public int getTurnsDamageIncrementInterval()
        {
            return this.turnsDamageIncrementInterval;
        }
    }
}
