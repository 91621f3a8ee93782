/*
 * Models one battle participant. parseFighter builds it from a parsed JSON dictionary, and
 * initMissingParams attaches it to a BattleSimulator and a team. From then on the simulator drives
 * it through take, which resolves one hit or skill landing on this fighter, and decreaseWaits,
 * which advances one turn. HP, lives, action points, wait, turn and boss-point counters and skill
 * cooldowns live here, while timed stat changes are Buff objects keyed by passive skill id, with
 * area ones also registered in the battle's global buff list. Passive skills fire through
 * tryEnablePassiveSkills on HP thresholds, turn counts, kills and hits, collect in
 * triggered_skills, and are reported in the next client log row, which toShortDataArray helps
 * build.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Tornelia.Questland.Battle.BattleSimulator
{

    public class Fighter
    {
        /****** PARSE HELPER FUNCTIONS ******/
        public static Fighter parseFighter(Dictionary<string, object> json)
        {
            // Stays null unless dmg_array holds an object, and getDamage then adds no boss damage.
            Dictionary<int, long> damageArray = null;
            if (json.ContainsKey("dmg_array"))
            {
                // Keys are turn counts written as strings. A failed parse stores 0 for that key or
                // value, and two keys parsing to the same number make Add throw.
                Dictionary<string, object> bossDamageArray = json["dmg_array"] as Dictionary<string, object>;
                if (bossDamageArray != null)
                {
                    damageArray = new Dictionary<int, long>();
                    // getDamage reads these entries in enumeration order, treating each key as the
                    // end of a turn range.
                    foreach (KeyValuePair<string, object> item in bossDamageArray)
                    {
                        int turns;
                        int.TryParse(item.Key, out turns);
                        long damage;
                        long.TryParse(item.Value.ToString(), out damage);
                        damageArray.Add(turns, damage);
                    }
                }
            }
            // Optional. It stays 0 when absent and is only read back through getTicketMultiplier.
            double ticketMultiplier = 0;
            if (json.ContainsKey("ticket_multiplier"))
            {
                ticketMultiplier = double.Parse(json["ticket_multiplier"].ToString());
            }
            // Every other key is required: a missing one throws KeyNotFoundException and a
            // non-numeric value makes Parse throw. ifa falls back to MinionModifier.none when
            // absent or unparsable, but ifa_param is still read unconditionally.
            return new Fighter
            (
            int.Parse(json["id"].ToString()),
            json["name"].ToString(),
            long.Parse(json["damage"].ToString()),
            long.Parse(json["defence"].ToString()),
            long.Parse(json["hp"].ToString()),
            long.Parse(json["magic"].ToString()),
            int.Parse(json["crit"].ToString()),
            double.Parse(json["crit_val"].ToString()),
            int.Parse(json["dodge"].ToString()),
            FighterAIParser.parse(json["ai"].ToString()),
            int.Parse(json["pos"].ToString()), //pos
            int.Parse(json["w"].ToString()), //wait
            int.Parse(json["ap"].ToString()),
            ActiveSkill.parse((List<object>)json["askills"]),
            PassiveSkill.parse((List<object>)json["pskills"]),
            int.Parse(json["lives"].ToString()), //lives
            json.ContainsKey("ifa") && Enum.TryParse(json["ifa"].ToString(), out MinionModifier ifa) ? ifa : MinionModifier.none,
            int.Parse(json["ifa_param"].ToString()),
            damageArray,
            ticketMultiplier
            );
        }
        /***********************************/

        private int id;
        private readonly string name;
        private readonly FighterAI ai;

        /// <summary>
        /// Keyed by each skill's own id, so a later skill with a duplicate id replaces the earlier
        /// one in the constructor.
        /// </summary>
        private readonly Dictionary<int, ActiveSkill> active_skills = new Dictionary<int, ActiveSkill>();
        private readonly List<PassiveSkill> passive_skills;
        /// <summary>
        /// Keyed by passive skill id, or by a battle-issued free id for addNewBuff. Storing under
        /// an existing key replaces that buff.
        /// </summary>
        private readonly Dictionary<int, Buff> buffs = new Dictionary<int, Buff>();
        /// <summary>
        /// Passive skills fired since the last log row. take reports them and then clears the list.
        /// </summary>
        private readonly List<PassiveSkill> triggered_skills = new List<PassiveSkill>();
        private long hp;
        /// <summary>
        /// At least 1 after the constructor, so getHpp never divides by zero.
        /// </summary>
        private readonly long hp0;
        private readonly long damage;
        private readonly long magic;
        private readonly long defence;
        private readonly int crit_chance;
        private readonly double crit_val;
        private readonly int dodge;
        /// <summary>
        /// increaseAP caps it at 20, while chargeAP subtracts with no lower bound.
        /// </summary>
        private int action_points;
        private readonly int action_points0;
        private readonly int position;
        /// <summary>
        /// Counts down in decreaseWaits and wraps back to wait0 on reaching 0. prolongWait and
        /// prolong_wait hits in take raise it.
        /// </summary>
        private int wait;
        private readonly int wait0;
        private int lives_number;
        private readonly int lives_number0;
        /// <summary>
        /// Extra pairs written into the next toShortDataArray output and then cleared. takeHP
        /// records the remaining lives here.
        /// </summary>
        private readonly Dictionary<string, string> changed_fields = new Dictionary<string, string>();
        private readonly MinionModifier ifalive_minion;
        private readonly int ifalive_minion_param = 0;
        private BattleSimulator battle = null;
        private int team_no;
        private int turnsCnt = 0;   //increased by 1 every turn
        private int bossPoints = 0; //increased by 1 every turn
        /// <summary>
        /// Maps a turn limit to the damage added per turn up to that limit. It is read only for
        /// mob_campaign_boss fighters.
        /// </summary>
        private readonly Dictionary<int, long> bossDamageArray;
        private readonly double ticketMultiplier = 0;

        /// <summary>
        /// Must run before the fighter fights, since the stat getters reach the battle through this
        /// reference. Team 1 gets a positive id and any other team a negative one. A nonzero
        /// ref_passive_skill_id renumbers the passive skills consecutively and is advanced for the
        /// caller: starting at 5 with three skills gives 5, 6 and 7 and leaves 8. Passing 0 keeps
        /// the existing ids, as resetFighter does.
        /// </summary>
        public void initMissingParams(BattleSimulator battle, int team_no, ref int ref_passive_skill_id)
        {
            this.battle = battle;
            this.team_no = team_no;
            // For example, id 7 becomes 7 on team 1 and -7 on team 2. A negative input id is
            // normalized the same way.
            this.id = team_no == 1 ? Math.Abs(this.id) : -Math.Abs(this.id);
            foreach (PassiveSkill pskl in passive_skills)
            {
                if (ref_passive_skill_id != 0)
                {
                    pskl.setId(ref_passive_skill_id);
                    ref_passive_skill_id++;
                }
                pskl.setFighterId(this.id);
                pskl.setWasUsed(false);
                // These triggers start active. takeHP removes an hp_above_n_per buff once HP falls
                // under its threshold, and decreaseWaits removes a before_n_turns buff once
                // turnsCnt reaches its parameter.
                if
                (
                    pskl.getTrigger() == PassiveSkillTrigger.persistent
                    || pskl.getTrigger() == PassiveSkillTrigger.hp_above_n_per
                    || pskl.getTrigger() == PassiveSkillTrigger.before_n_turns
                    )
                {
                    this.putBuff(pskl);
                }
            }
        }

        /// <summary>
        /// Non-positive hp or wait is raised to 1. ifalive_minion_param is kept only when a minion
        /// modifier is given, otherwise it stays 0. battle and team_no stay unset until
        /// initMissingParams runs.
        /// </summary>
        public Fighter(int id, string name, long attack, long defence, long hp, long magic, int crit_chance, double crit_val, int dodge, FighterAI fighter_ai, int position, int wait, int ap, IEnumerable<ActiveSkill> active_skills, List<PassiveSkill> passive_skills, int lives_number = 1, MinionModifier ifalive_minion = MinionModifier.none, int ifalive_minion_param = 0, Dictionary<int, long> bossDamageArray = null, double ticketMultiplier = 0)
        {
            this.id = id;
            this.name = name;
            this.damage = attack;
            this.defence = defence;
            this.magic = magic;
            this.hp = this.hp0 = Math.Max(1, hp);
            this.crit_chance = crit_chance;
            this.crit_val = crit_val;
            this.dodge = dodge;
            this.ai = fighter_ai;
            this.position = position;
            this.action_points = this.action_points0 = ap;
            this.wait = this.wait0 = Math.Max(1, wait);
            foreach (ActiveSkill skl in active_skills)
            {
                this.active_skills[skl.getID()] = skl;
            }

            this.passive_skills = passive_skills;
            this.lives_number = lives_number;
            this.lives_number0 = lives_number;
            if (ifalive_minion != MinionModifier.none)
            {
                this.ifalive_minion = ifalive_minion;
                this.ifalive_minion_param = ifalive_minion_param;
            }
            this.bossDamageArray = bossDamageArray;
            this.ticketMultiplier = ticketMultiplier;
        }

        /// <summary>
        /// Restores HP, wait, AP, the turn and boss-point counters, skill cooldowns and skill
        /// values, and empties buffs and triggered_skills. A soft reset, which takeHP uses when a
        /// life is lost, keeps lives_number and any pending changed_fields. A hard reset also
        /// restores the starting lives and drops the pending fields.
        /// </summary>
        public void resetFighter(bool hard = false)
        {
            this.hp = this.hp0;
            this.wait = this.wait0;
            this.action_points = this.action_points0;
            this.turnsCnt = 0;
            this.bossPoints = 0;
            this.buffs.Clear();
            int ref_passive_skill_id = 0;
            // Passing 0 keeps the passive ids and puts back the start-of-battle buffs that were
            // just cleared.
            this.initMissingParams(this.battle, this.team_no, ref ref_passive_skill_id);
            foreach (KeyValuePair<int, ActiveSkill> idx_skl in this.active_skills)
            {
                idx_skl.Value.resetCooldown();
                idx_skl.Value.resetValue();
            }
            this.triggered_skills.Clear();
            if (hard)
            {
                this.changed_fields.Clear();
                this.lives_number = this.lives_number0;
            }
        }

        /// <summary>
        /// Builds a compact JSON object by hand for the client log, holding id, wait, hp, ap,
        /// optional extra fields, buffs, merged boss challenge buffs and active skill states.
        /// Calling it empties changed_fields, so each recorded change appears only in the next
        /// snapshot.
        /// </summary>
        public string toShortDataArray()
        {
            StringBuilder build = new StringBuilder();
            build.Append("{");
            build.Append("\"id\":" + this.id + ",");
            build.Append("\"w\":" + this.wait + ",");
            build.Append("\"hp\":" + this.getHP() + ",");
            build.Append("\"ap\":" + this.action_points + ",");
            // The bp, damage and blvl fields are written only while simulator flag 2048 is set.
            if (BattleSimulatorParams.isFlag(2048))
            {
                build.Append("\"bp\":" + this.bossPoints + ",");
                build.Append("\"damage\":" + this.getDamage() + ",");
                if (this.getAI() == FighterAI.mob_campaign_boss)
                {
                    // Counts completed damage intervals plus one: with interval 5 and turnsCnt 12
                    // this is 1 + 12/5 = 3. An interval of 0 counts as 1.
                    build.Append("\"blvl\":" + (1 + turnsCnt / Math.Max(1, this.battle.getTurnsDamageIncrementInterval())) + ",");
                }
            }

            // Keys are sorted so that the output order does not depend on the dictionary's order.
            // Values are written as JSON strings.
            if (this.changed_fields.Count > 0)
            {
                List<string> l = new List<string>();
                foreach (KeyValuePair<string, string> i in this.changed_fields)
                {
                    l.Add(i.Key);
                }
                l.Sort();
                foreach (string i in l)
                {
                    build.Append("\"" + i + "\":\"" + this.changed_fields[i] + "\",");
                }
                this.changed_fields.Clear();
            }
            // Modifiers the battle returns for this team number. They are appended after the
            // fighter's own buffs inside buf.
            List<Buff> gBuffs = this.getBattle().getAllGlobalModifiers(this.getTeamNo());
            // boss challenge combo buffs start
            Dictionary<PassiveSkillEffect, Buff> bossChallengeBuffs = new Dictionary<PassiveSkillEffect, Buff>();
            // boss challenge combo buffs end
            build.Append("\"buf\":[");
            // Buffs whose effect is isOtherAoeTarget are left out of this list. Ids are sorted so
            // the order is stable between snapshots.
            if (this.buffs.Count > 0 || gBuffs.Count > 0)
            {
                List<int> passive_ids = new List<int>();
                foreach (KeyValuePair<int, Buff> idx_buff in this.buffs)
                {
                    passive_ids.Add(idx_buff.Key);
                }
                passive_ids.Sort();
                string strBuffs = "";
                foreach (int pskl_id in passive_ids)
                {
                    Buff bf = this.buffs[pskl_id];
                    if (!PassiveSkillEffectComparer.isOtherAoeTarget(bf.getEffect()))
                    {
                        if (bf.isBossChallengeBuf())
                        {
                            // boss challenge combo start
                            if (bossChallengeBuffs.ContainsKey(bf.getEffect()))
                            {
                                Buff bossBuff = bossChallengeBuffs[bf.getEffect()];
                                // Boss challenge buffs with the same effect merge into one entry:
                                // values add and the longer duration wins. For example, damage_per
                                // 10 for 2 turns and damage_per 15 for 3 turns show as 25 for 3
                                // turns. The merged entry keeps the first buff's id.
                                bossChallengeBuffs[bf.getEffect()] = new Buff(bossBuff.getPassiveSkillId(), bf.getEffect(), Math.Max(bf.getDuration(), bossBuff.getDuration()), bf.getValue() + bossBuff.getValue(), 0, 0, true);
                            }
                            else
                            {
                                bossChallengeBuffs[bf.getEffect()] = new Buff(bf.getPassiveSkillId(), bf.getEffect(), bf.getDuration(), bf.getValue(), 0, 0, true);
                            }
                            // boss challenge combo end
                        }
                        else
                        {
                            strBuffs += bf.toDataArray() + ",";
                        }
                    }
                }

                foreach (Buff gBuff in gBuffs)
                {
                    strBuffs += gBuff.toDataArray() + ",";
                }

                // Every entry was followed by a comma, so the last character is cut off. When
                // nothing was collected, buf stays an empty array.
                if (strBuffs.Length > 0)
                {
                    build.Append(strBuffs.Substring(0, strBuffs.Length - 1));
                }
            }
            build.Append("]");
            // boss challenge combo start
            if (bossChallengeBuffs.Count > 0)
            {
                build.Append(",\"buf2\":[");
                bool first = true;
                foreach (KeyValuePair<PassiveSkillEffect, Buff> kv in bossChallengeBuffs)
                {
                    if (!first)
                    {
                        build.Append(",");
                    }
                    first = false;
                    build.Append(kv.Value.toDataArray());
                }
                build.Append("]");
            }
            // boss challenge combo end
            if (this.active_skills.Count > 0)
            {
                build.Append(",\"askl\":[");
                List<int> skl_ids = new List<int>();
                foreach (KeyValuePair<int, ActiveSkill> idx_skl in this.active_skills)
                {
                    skl_ids.Add(idx_skl.Key);
                }
                skl_ids.Sort();
                // One-based position used to put a comma after every entry but the last.
                int z = 1; //index
                foreach (int skl_id in skl_ids)
                {
                    ActiveSkill skl = this.active_skills[skl_id];
                    // Each skill appears as [id, cooldown clamped at 0, current skill value].
                    build.Append("[" + skl.getID() + "," + Math.Max(0, skl.getCooldown()) + "," + skl.getSkillValue(this, ActiveSkillEffect.Enum.none) + "]");
                    if (z != this.active_skills.Count && this.active_skills.Count > 1)
                    {
                        build.Append(",");
                    }
                    z++;
                }
                build.Append("]");
            }
            build.Append("}");
            return build.ToString();
        }

        /******** INTERFACE *********/
        public int getID()
        {
            return this.id;
        }
        public string getName()
        {
            return this.name;
        }
        public int getPosition()
        {
            return this.position;
        }
        public bool isPlayer()
        {
            // Only the four player AI kinds count as players. Every other AI value is treated as
            // non-player.
            return this.ai == FighterAI.player_attacker || this.ai == FighterAI.player_campaign || this.ai == FighterAI.player_defender || this.ai == FighterAI.player_event_boss;
        }
        public bool isWaveBoss()
        {
            return this.ai == FighterAI.mob_campaign_boss;
        }
        public int getAP()
        {
            return this.action_points;
        }

        public int getWait()
        {
            return this.wait;
        }
        public int getWait0()
        {
            return this.wait0;
        }
        public int getTeamNo()
        {
            return this.team_no;
        }
        public BattleSimulator getBattle()
        {
            return this.battle;
        }
        public int getBossPoints()
        {
            return this.bossPoints;
        }
        public FighterAI getAI()
        {
            return this.ai;
        }
        public void increaseAP(int by = 1)
        {
            // The sum is capped at 20. For example, 18 AP plus 5 gives 20.
            this.action_points = Math.Min(20, this.action_points + by);
        }
        public void chargeAP(int ap)
        {
            this.action_points -= ap;
        }
        public void chargeBossPoints(int points)
        {
            this.bossPoints -= points;
        }
        public void prolongWait(int by)
        {
            this.wait += by;
        }
        /// <summary>
        /// Does nothing once HP is zero or below, and never raises HP above hp0. When the heal
        /// lifts the HP percentage from below a skill's trigger parameter to at or above it,
        /// hp_above_n_per skills with that parameter roll again and hp_below_n_per buffs with that
        /// parameter are removed. For example, hp0 200 and hp 50 (25%) healed by 100 reach 150
        /// (75%), crossing a threshold of 50.
        /// </summary>
        public void addHP(long hp)
        {
            if (this.hp <= 0)
            {
                return;
            }
            long inner_hpp = this.getHpp();
            this.hp = Math.Min(this.hp + hp, this.hp0);
            long out_hpp = this.getHpp();
            foreach (PassiveSkill pskl in this.passive_skills)
            {
                int trig_amount = pskl.getTriggerParam();
                if (inner_hpp < trig_amount && out_hpp >= trig_amount)
                {
                    if (pskl.getTrigger() == PassiveSkillTrigger.hp_above_n_per)
                    {
                        tryEnablePassiveSkills(this, null, PassiveSkillTrigger.hp_above_n_per, 0, trig_amount);
                    }
                    if (pskl.getTrigger() == PassiveSkillTrigger.hp_below_n_per)
                    {
                        this.unsetBuffsByTrigger(PassiveSkillTrigger.hp_below_n_per, trig_amount);
                    }
                }
            }
        }
        /// <summary>
        /// Skipped entirely while this fighter has the immune modifier and a living minion. When HP
        /// reaches zero with more than one life left, one life is spent, logged through
        /// changed_fields, and a soft reset refills HP. hp_below_n_per skills fire when the
        /// percentage drops from at or above their parameter to below it, and hp_above_n_per buffs
        /// with that parameter are removed in the same case.
        /// </summary>
        public void takeHP(long hp)
        {
            if (this.ifalive_minion == MinionModifier.immune)
            {
                if (this.hasAliveMinions())
                {
                    return;
                }
            }
            long inner_hpp = this.getHpp();
            // HP may go below zero. A negative amount leaves HP unchanged rather than raising it.
            this.hp = Math.Min(this.hp - hp, this.hp);
            if (this.hp <= 0 && this.lives_number > 1)
            {
                this.lives_number--;
                this.changed_fields["lives"] = this.lives_number.ToString();
                this.resetFighter(false);
            }
            // Read after any life reset, so a lost life reads as 100% and fires no hp_below_n_per
            // skill.
            long out_hpp = this.getHpp();
            foreach (PassiveSkill pskl in this.passive_skills)
            {
                if (pskl.getTrigger() == PassiveSkillTrigger.hp_below_n_per)
                {
                    int trig_amount = pskl.getTriggerParam();
                    if (inner_hpp >= trig_amount && out_hpp < trig_amount)
                    {
                        tryEnablePassiveSkills(this, null, PassiveSkillTrigger.hp_below_n_per, 0, trig_amount);
                    }
                }
            }
            foreach (PassiveSkill pskl in this.passive_skills)
            {
                if (pskl.getTrigger() == PassiveSkillTrigger.hp_above_n_per)
                {
                    int trig_amount = pskl.getTriggerParam();
                    if (inner_hpp >= trig_amount && out_hpp < trig_amount)
                    {
                        this.unsetBuffsByTrigger(PassiveSkillTrigger.hp_above_n_per, trig_amount);
                    }
                }
            }
        }
        public bool hasAliveMinions()
        {
            // Asks the battle about minions of this fighter's own team.
            return this.battle.anyAliveMinion(team_no);
        }
        public bool isAlive()
        {
            return this.hp > 0;
        }
        public bool isDead()
        {
            return this.hp <= 0;
        }
        public long getHpp()
        {
            // Rounded up, so any positive HP gives at least 1: 1 of 1000 gives 0.1, which rounds
            // to 1. HP at or below zero gives 0 or less.
            return GMath.Ceil((double)this.hp / this.hp0 * 100);
        }
        public long getHP()
        {
            return this.hp;
        }
        public double getTicketMultiplier()
        {
            return this.ticketMultiplier;
        }
        /// <summary>
        /// Base damage is scaled by this fighter's damage_per buffs minus the team's
        /// debuff_aoe_damage_per global modifier and then rounded. Wave bosses that have a damage
        /// array also get a bonus that grows with turnsCnt.
        /// </summary>
        public long getDamage()
        {
            int damage_boost = this.getPassiveModifier(PassiveSkillEffect.damage_per) - this.getBattle().getGlobalModifiers(this.getTeamNo(), PassiveSkillEffect.debuff_aoe_damage_per);

            long bossDamage = 0;
            if (this.getAI() == FighterAI.mob_campaign_boss && this.bossDamageArray != null)
            {
                // An interval of 0 counts as 1, as for blvl in toShortDataArray.
                int turnsCntInterval = Math.Max(1, this.battle.getTurnsDamageIncrementInterval());
                int lastTurnsInterval = 0;
                // The bonus counts every turn up to the end of the current interval, and each turn
                // is priced by the first range that covers it. With interval 5 and turnsCnt 7,
                // intervalEnd is 10. With entries {4:100, 20:50}, the first gives 4*100 = 400 and
                // the second (10-4)*50 = 300 and then stops, so the bonus is 700.
                int intervalEnd = (this.turnsCnt / turnsCntInterval) * turnsCntInterval + turnsCntInterval;
                foreach (KeyValuePair<int, long> dr in this.bossDamageArray)
                {
                    int turns = dr.Key;
                    long dmg = dr.Value;
                    bossDamage += ((Math.Min(intervalEnd, turns) - lastTurnsInterval) * dmg);
                    if (intervalEnd < turns)
                    {
                        break;
                    }
                    else
                    {
                        lastTurnsInterval = turns;
                    }
                }
            }
            // For example, damage 100 with a net boost of 25 gives 125, before the boss bonus is
            // added.
            return GMath.Round(this.damage * (1 + damage_boost / 100.0)) + bossDamage;
        }
        public long getDefence()
        {
            // Works like getDamage, using defense_per buffs and the debuff_aoe_defense_per global
            // modifier, with no boss bonus.
            int defence_boost = this.getPassiveModifier(PassiveSkillEffect.defense_per) - this.getBattle().getGlobalModifiers(this.getTeamNo(), PassiveSkillEffect.debuff_aoe_defense_per);
            return GMath.Round(this.defence * (1 + defence_boost / 100.0));
        }
        /// <summary>
        /// With getBase set, no buffs or global debuffs are read and the base magic is returned as
        /// is.
        /// </summary>
        public long getMagic(bool getBase = false)
        {
            int magic_boost = 0;
            if (!getBase)
            {
                magic_boost = this.getPassiveModifier(PassiveSkillEffect.magic_per) - this.getBattle().getGlobalModifiers(this.getTeamNo(), PassiveSkillEffect.debuff_aoe_magic_per);
            }
            return GMath.Round(this.magic * (1 + magic_boost / 100.0));
        }
        public int getDodge()
        {
            // Buffs add flat points here rather than a percentage, and no global debuff applies.
            int dodge_boost = this.getPassiveModifier(PassiveSkillEffect.dodge_per);
            return this.dodge + dodge_boost;
        }
        public int getCritChance()
        {
            return this.crit_chance;
        }
        public int getCritChance_AoE()
        {
            return this.crit_chance;
        }
        public double getCritValue()
        {
            return this.crit_val;
        }
        public bool chancePercent(int percent)
        {
            // The roll comes from the battle, so all fighters share one random source.
            return this.battle.crossRandchancePercent(percent);
        }
        public bool isFullDefence(Fighter att)
        {
            // Sizes one melee hit from att with melee_hit's last argument set to true. The result
            // is true when ten such hits would still leave HP above zero: HP 1000 against 90 per
            // hit gives 1000 - 900 = 100, so true.
            long full_defence = ActiveSkillEffect.melee_hit(att, this, att.getDamage(), true).hp_taken;
            if (this.getHP() - full_defence * 10 > 0)
            {
                return true;
            }
            return false;
        }
        public bool willSkillBeReadyIn(ActiveSkill skl, int turnsMod)
        {
            if (!skl.isEnabled()) return false;
            // turnsMod relaxes both the cooldown check and the AP shortfall check. For example,
            // turnsToReady 2, reqAP 5 and AP 3 with turnsMod 2 give 0 <= 0 on both sides, so the
            // result is true.
            return skl.getTurnsToReady() - turnsMod <= 0 && skl.getReqAP() - this.action_points - turnsMod <= 0;
        }
        /// <summary>
        /// Returns the first hp_below_n_per threshold that the current HP percentage is under once
        /// the tolerance is added: threshold 30 with tolerance 5 matches at 34%. Returns 0 when no
        /// skill matches.
        /// </summary>
        public int getThresholdIfHpBelowPerEffect(int tolerancePercent)
        {
            foreach (PassiveSkill pskl in this.passive_skills)
            {
                if (pskl.getTrigger() == PassiveSkillTrigger.hp_below_n_per)
                {
                    if (this.getHpp() < pskl.getTriggerParam() + tolerancePercent)
                    {
                        return pskl.getTriggerParam();
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Reports the value of the first revive skill not yet used, which take would restore, or 0
        /// when none is left.
        /// </summary>
        public int getUnusedReviveHpp()
        {
            foreach (PassiveSkill pskl in this.passive_skills)
            {
                if (pskl.getEffect() == PassiveSkillEffect.revive_once_with_hp_per && !pskl.getWasUsed())
                {
                    return pskl.getValue();
                }
            }
            return 0;
        }

        public bool isMagicDebuf()
        {
            long base_magic = this.getMagic(true);
            // True when the net modifiers push magic below its base value.
            return this.getMagic(false) < base_magic;
        }

        /// <summary>
        /// Looks one turn ahead using turnsCnt + 1. after_n_turns matches once that count reaches
        /// the parameter. every_n_turns matches when count % param + 1 &gt;= param: with param 3, a
        /// count of 2 gives 3 (true) and a count of 3 gives 1 (false). With param 1 it always
        /// matches.
        /// </summary>
        public bool willHavePassiveSkillInTurns(PassiveSkillEffect effect)
        {
            int turns_in = this.turnsCnt + 1;
            foreach (PassiveSkill pskl in this.passive_skills)
            {
                int parTurns = pskl.getTriggerParam();
                if (parTurns >= 1 && pskl.getEffect() == effect)
                {
                    if (pskl.getTrigger() == PassiveSkillTrigger.every_n_turns)
                    {
                        if ((turns_in) % parTurns + 1 >= parTurns)
                        {
                            return true;
                        }
                    }
                    else if (pskl.getTrigger() == PassiveSkillTrigger.after_n_turns)
                    {
                        if ((turns_in) >= parTurns)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public long getHppForHp(long hp)
        {
            // Uses the same rounding as getHpp, but for an arbitrary HP amount.
            return GMath.Ceil((double)hp / this.hp0 * 100);
        }
        /******** HELPERS *********/

        public void addNewBuff(PassiveSkillEffect effect, int duration, int value)
        {
            if (effect == PassiveSkillEffect.add_ap)
            {
                this.increaseAP(value);
                return;
            }
            else if (effect == PassiveSkillEffect.heal_val)
            {
                this.addHP(value);
                return;
            }
            int id = this.getBattle().getFreePassiveSkillId();
            this.buffs[id] = new Buff
            (
                id,
                effect,
                duration,
                value,
                this.getID(),
                this.getTeamNo(),
                true    // boss challenge combo
            );
        }
        /// <summary>
        /// Unknown ids are ignored, and area buffs are also removed from the battle's global list.
        /// onlyGlobal keeps the local entry, which lets take call this while enumerating buffs.
        /// </summary>
        private void unsetBuff(int passiveSkillId, bool onlyGlobal = false)
        {
            if (!this.buffs.ContainsKey(passiveSkillId))
            {
                return;
            }
            if (PassiveSkillEffectComparer.isOtherAoeTarget(this.buffs[passiveSkillId].getEffect()))
            {
                this.getBattle().removeGlobalBuffByPassiveId(passiveSkillId);
            }
            if (!onlyGlobal)
            { //pokud chceme odebrat globalni passiveSkill, musi se odebrat za kazdeho fightera ve skupine
                buffs.Remove(passiveSkillId);
            }

        }
        /// <summary>
        /// A triggerParam of 0 matches every skill with this trigger. A positive value matches only
        /// skills whose parameter equals it. Buffs are found by the skill's id, so buffs stored
        /// under battle-issued ids are untouched.
        /// </summary>
        private void unsetBuffsByTrigger(PassiveSkillTrigger trigger, int triggerParam = 0)
        {
            foreach (PassiveSkill pskl in this.passive_skills)
            {
                int trParam = triggerParam > 0 ? pskl.getTriggerParam() : 0;
                if (pskl.getTrigger() == trigger && trParam == triggerParam)
                {
                    this.unsetBuff(pskl.getId());
                }
            }
        }
        /// <summary>
        /// Revive skills create no buff, since take handles them, and add_ap simply adds AP. A
        /// prolong_wait skill uses its value as the duration and is dropped when it belongs to this
        /// same fighter. Persistent triggers get a duration of 1000000, and others their duration
        /// plus compensateDuration. The buff replaces any buff with the same id, and area buffs are
        /// also registered globally.
        /// </summary>
        private void putBuff(PassiveSkill pskl, int compensateDuration = 0)
        {
            if (pskl.getEffect() == PassiveSkillEffect.revive_once_with_hp_per)
            {
                return;
            }
            else if (pskl.getEffect() == PassiveSkillEffect.add_ap)
            {
                this.increaseAP(pskl.getValue());
                return;
            }
            int new_duration = pskl.getDuration();
            if (pskl.getEffect() == PassiveSkillEffect.prolong_wait)
            {
                if (pskl.getFighterId() == this.getID())
                {
                    //Prolong itself, not effective!
                    return;
                }
                new_duration = pskl.getValue();
            }
            bool isPersistent = PassiveSkillTriggerComparer.isPersistent(pskl.getTrigger());
            Buff buff = new Buff
            (
                pskl.getId(),
                pskl.getEffect(),
                isPersistent ? 1000000 : new_duration + compensateDuration,
                pskl.getValue(),
                this.getID(),
                this.getTeamNo(),
                false   // boss challenge combo
            );

            this.buffs[pskl.getId()] = buff;
            if (PassiveSkillEffectComparer.isOtherAoeTarget(pskl.getEffect()))
            {
                this.getBattle().putGlobalBuff(buff);
            }
        }
        /// <summary>
        /// Each of the source's skills that matches the trigger rolls its chance once. Parameter
        /// matching follows unsetBuffsByTrigger: 0 ignores skill parameters. Single-target effects
        /// go to target when one is given and get no compensation. Everything else goes to source
        /// with compensateDuration added, which take passes as 1. Every fired skill is added to
        /// source.triggered_skills.
        /// </summary>
        private static void tryEnablePassiveSkills(Fighter source, Fighter target, PassiveSkillTrigger trigger, int compensateDuration = 0, int triggerParam = 0)
        {
            foreach (PassiveSkill pskl in source.passive_skills)
            {
                int pskl_trigger_param = triggerParam > 0 ? pskl.getTriggerParam() : 0;
                if (trigger == pskl.getTrigger()
                    && triggerParam == pskl_trigger_param
                    && source.getBattle().crossRandchancePercent(pskl.getChance()))
                {
                    if (target != null && PassiveSkillEffectComparer.isOtherSingleTarget(pskl.getEffect()))
                    {
                        target.putBuff(pskl);
                    }
                    else
                    {
                        source.putBuff(pskl, compensateDuration);
                    }
                    source.triggered_skills.Add(pskl);
                }
            }
        }

        /******** GETTERS *********/
        public int getPassiveModifier(PassiveSkillEffect effect)
        {
            // Sums the values of every buff with this effect, so stacked buffs add up. Returns 0
            // when none match.
            int sum_value = 0;
            foreach (KeyValuePair<int, Buff> i in this.buffs)
            {
                Buff bf = i.Value;
                if (bf.getEffect() == effect)
                {
                    sum_value += bf.getValue();
                }
            }
            return sum_value;
        }
        public void decreaseBuffsDuration()
        {
            // Ids are collected first because unsetBuff removes entries from buffs, which cannot
            // happen while the dictionary is being enumerated. A buff of duration 1 drops to 0 and
            // is removed.
            List<int> destroy_list = new List<int>();
            foreach (KeyValuePair<int, Buff> i in this.buffs)
            {
                Buff bf = i.Value;
                if (!bf.reduce())
                {
                    destroy_list.Add(bf.getPassiveSkillId());
                }
            }
            foreach (int pskl in destroy_list)
            {
                this.unsetBuff(pskl);
            }
        }

        public bool hasSkillById(int skill_id)
        {
            return this.active_skills.ContainsKey(skill_id);
        }
        public ActiveSkill getSkillById(int skill_id)
        {
            // Throws when the id is unknown, so callers check hasSkillById first.
            return this.active_skills[skill_id];
        }

        public ActiveSkill getAnySkill()
        {
            // Returns the first usable skill in dictionary order, meaning ready, enabled and
            // affordable with the current AP.
            foreach (KeyValuePair<int, ActiveSkill> i in this.active_skills)
            {
                ActiveSkill skl = i.Value;
                if (skl.isReady() && skl.isEnabled() && skl.getReqAP() <= this.action_points)
                {
                    return skl;
                }
            }
            return null;
        }
        public ActiveSkill getAnyDamageSkill(bool considerNotReady = false)
        {
            foreach (KeyValuePair<int, ActiveSkill> i in this.active_skills)
            {
                ActiveSkill skl = i.Value;
                if (skl.getSkillTarget() == BattleTarget.Enum.enemy && skl.isEnabled())
                {
                    // With considerNotReady, the first enabled enemy-target skill is returned
                    // regardless of cooldown or AP.
                    if (considerNotReady)
                    {
                        return skl;
                    }
                    if (skl.isReady() && skl.getReqAP() <= this.action_points)
                    {
                        return skl;
                    }
                }
            }
            return null;
        }
        public ActiveSkill getAnyDamageAllSkill()
        {
            foreach (KeyValuePair<int, ActiveSkill> i in this.active_skills)
            {
                ActiveSkill skl = i.Value;
                if (skl.getSkillTarget() == BattleTarget.Enum.all_enemies && skl.isEnabled() && skl.isReady() && skl.getReqAP() <= this.action_points)
                {
                    return skl;
                }
            }
            return null;
        }
        public ActiveSkill getAnyHealSkill()
        {
            foreach (KeyValuePair<int, ActiveSkill> i in this.active_skills)
            {
                ActiveSkill skl = i.Value;
                if (skl.isHealSkill() && skl.isEnabled() && skl.isReady() && skl.getReqAP() <= this.action_points)
                {
                    return skl;
                }
            }
            return null;
        }

        /******** PUBLIC METHODS *********/

        public void take(Fighter attacker, ActiveSkill skl = null)
        {
            ActiveSkillResult result;
            bool immunity = false;
            bool fireball = false;
            bool mage = false;
            if (skl == null)
            { //melee hit
                if (attacker.ifalive_minion == MinionModifier.fireball_melee && attacker.hasAliveMinions())
                {
                    fireball = true;
                    result = ActiveSkillEffect.magic_hit(attacker, this, attacker.ifalive_minion_param, BattleTarget.Enum.enemy, false);
                }
                else if (attacker.ai == FighterAI.mob_boss_battle_event_mage)
                {
                    result = ActiveSkillEffect.magic_hit(attacker, this, attacker.getDamage(), BattleTarget.Enum.enemy, false);
                    mage = true;
                }
                else
                {
                    result = ActiveSkillEffect.melee_hit(attacker, this, attacker.getDamage(), false);
                }
            }
            else
            {
                result = skl.executeSkill(attacker, this, false);
            }
            // Only marks the log entry. takeHP itself checks the same condition.
            if (this.ifalive_minion == MinionModifier.immune)
            {
                if (this.hasAliveMinions())
                {
                    immunity = true;
                }
            }
            if (this.isDead())
            {
                int can_be_refreshed_by_hpp = 0;
                // Uses the first unused revive skill and marks it used at once. For example, hp0
                // 1000 with value 30 comes back with 300 HP.
                foreach (PassiveSkill pskl in this.passive_skills)
                {
                    if (pskl.getEffect() == PassiveSkillEffect.revive_once_with_hp_per && !pskl.getWasUsed())
                    {
                        can_be_refreshed_by_hpp = pskl.getValue();
                        this.triggered_skills.Add(pskl);
                        pskl.setWasUsed(true);
                        break;
                    }
                }
                if (can_be_refreshed_by_hpp > 0)
                {
                    this.hp = GMath.Round(this.hp0 * can_be_refreshed_by_hpp / 100.0);
                }
                if (this.isDead())
                {
                    // Kill triggers fire on the attacker with this fighter as target and a
                    // duration compensation of 1.
                    tryEnablePassiveSkills(attacker, this, PassiveSkillTrigger.enemy_killed, 1);
                    // With onlyGlobal, area buffs leave the battle's list while the local
                    // dictionary is unchanged, so this enumeration continues undisturbed.
                    foreach (KeyValuePair<int, Buff> idx_buff in this.buffs)
                    {
                        Buff bf = idx_buff.Value;
                        this.unsetBuff(bf.getPassiveSkillId(), true);
                    }
                }
            }
            // A melee hit, or a skill whose target is none of these three, uses hit_melee.
            PassiveSkillTrigger additionalBuffTrigger = PassiveSkillTrigger.hit_melee;
            if (skl != null)
            {
                switch (skl.getSkillTarget())
                {
                    case BattleTarget.Enum.self:
                        additionalBuffTrigger = PassiveSkillTrigger.use_skill_heal;
                        break;
                    case BattleTarget.Enum.enemy:
                        additionalBuffTrigger = PassiveSkillTrigger.use_skill_damage;
                        break;
                    case BattleTarget.Enum.all_enemies:
                        additionalBuffTrigger = PassiveSkillTrigger.use_skill_aoe;
                        break;
                }
            }
            tryEnablePassiveSkills(attacker, this, additionalBuffTrigger, 1);
            // Wait is pushed back by the skill's value. putBuff then skips the buff when the skill
            // belongs to this fighter, as happens when a fighter acts on itself.
            foreach (PassiveSkill pskl in attacker.triggered_skills)
            {
                if (pskl.getEffect() == PassiveSkillEffect.prolong_wait)
                {
                    this.wait += pskl.getValue();
                    this.putBuff(pskl);
                }
            }
            // The first token names the skill used: 0 for a plain hit and 1 for the mage boss hit.
            // Passive tokens carry a minus sign when the effect acts on another fighter.
            List<string> data_list = new List<string>();
            if (mage)
            {
                data_list.Add("+skl=1");
            }
            else
            {
                data_list.Add("+skl=" + (skl != null ? skl.getID().ToString() : "0"));
            }
            if (fireball)
            {
                data_list.Add("+m_melee_fireball");
            }
            if (result.damage > 0)
            {
                data_list.Add("+dmg=" + result.damage);
            }
            if (result.full_defence > 0)
            {
                data_list.Add("-fdef=" + result.full_defence);
            }
            if (result.was_crit)
            {
                data_list.Add("+crit");
            }
            if (result.leach_heal > 0)
            {
                data_list.Add("+leach=" + result.leach_heal);
            }
            if (result.hp_taken > 0)
            {
                data_list.Add("-dmg=" + result.hp_taken);
            }
            if (result.hp_taken < 0)
            {
                data_list.Add("+heal=" + -result.hp_taken);
            }
            if (result.was_dodge)
            {
                data_list.Add("-dodge");
            }
            if (result.was_ressurection)
            {
                data_list.Add("-undead");
            }
            if (result.stunned_on > 0)
            {
                data_list.Add("-stun=" + result.stunned_on);
            }
            if (immunity)
            {
                data_list.Add("-m_immunity");
            }
            foreach (PassiveSkill pskl in attacker.triggered_skills)
            {
                string sign = "+";
                if (pskl.getEffect() == PassiveSkillEffect.prolong_wait || PassiveSkillEffectComparer.isOtherSingleTarget(pskl.getEffect()) || PassiveSkillEffectComparer.isOtherAoeTarget(pskl.getEffect()))
                {
                    sign = "-";
                }
                data_list.Add(sign + "passive=" + pskl.getId() + "," + pskl.getEffect() + "," + pskl.getFighterId() + "," + pskl.getValue() + "," + pskl.getDuration());

            }
            // When a fighter acts on itself, both lists are the same list and would otherwise be
            // logged twice.
            if (this.getID() != attacker.getID())
            {
                foreach (PassiveSkill pskl in this.triggered_skills)
                {
                    data_list.Add("-passive=" + pskl.getId() + "," + pskl.getEffect() + "," + pskl.getFighterId() + "," + pskl.getValue() + "," + pskl.getDuration());
                }
            }

            for (int i = 0; i < data_list.Count; i++)
            {
                // Wraps each token in quotes, prefixes the first with "[" and suffixes the last
                // with "]", so tokens a and b become "[\"a\"" and "\"b\"]". A single token gets
                // both brackets.
                data_list[i] = (i == 0 ? "[" : "") + "\"" + data_list[i] + "\"" + (i == data_list.Count - 1 ? "]" : "");
            }
            List<string> log = new List<string>();
            log.Add("\"A\"");
            // The attacker's snapshot is taken first, and both snapshots empty their own
            // changed_fields.
            log.Add(attacker.toShortDataArray());
            log.Add(this.toShortDataArray());
            log.AddRange(data_list);
            this.battle.addClientLog(log);

            this.triggered_skills.Clear();
            attacker.triggered_skills.Clear();
        }

        /// <summary>
        /// Advances this fighter by one turn and writes a "W" log row. In order, it cycles wait,
        /// ticks cooldowns, counts the turn, applies turn-based passive skills and periodic heals,
        /// and then shortens buffs.
        /// </summary>
        public void decreaseWaits()
        {
            // Wait 1 drops to 0 and wraps back to wait0, so wait never stays at 0 after this call.
            this.wait--;
            if (this.wait == 0)
            {
                this.wait = this.wait0;
            }
            foreach (KeyValuePair<int, ActiveSkill> idx_skl in this.active_skills)
            {
                ActiveSkill skl = idx_skl.Value;
                skl.doCooldown();
            }
            ++this.turnsCnt;

            ++this.bossPoints;
            List<string> logData = new List<string>();
            foreach (PassiveSkill pskl in this.passive_skills) //enable preparative passive skill buffs
            {
                int parTurns = pskl.getTriggerParam();
                if (parTurns >= 1)
                {
                    // A before_n_turns buff is removed once turnsCnt reaches its parameter.
                    if (pskl.getTrigger() == PassiveSkillTrigger.before_n_turns && this.turnsCnt == parTurns)
                    {
                        this.unsetBuffsByTrigger(PassiveSkillTrigger.before_n_turns, parTurns);
                    }
                    // after_n_turns fires only on the turn equal to its parameter, and
                    // every_n_turns on each multiple: parameter 3 fires on turns 3, 6 and 9. The
                    // extra duration of 1 offsets the decreaseBuffsDuration call at the end of
                    // this same tick.
                    if ((pskl.getTrigger() == PassiveSkillTrigger.after_n_turns && this.turnsCnt == parTurns)
                        ||
                        (pskl.getTrigger() == PassiveSkillTrigger.every_n_turns && this.turnsCnt % parTurns == 0))
                    {
                        this.putBuff(pskl, 1);
                        logData.Add("passive=" + pskl.getId() + "," + pskl.getEffect() + "," + pskl.getFighterId() + "," + pskl.getValue() + "," + pskl.getDuration());
                    }
                }
            }

            // Heals a percentage of maximum HP: hp0 1000 with heal_per 5 heals 50. addHP does
            // nothing for a dead fighter.
            int heal_percents = this.getPassiveModifier(PassiveSkillEffect.heal_per);
            if (heal_percents > 0)
            {
                long healed_hp = GMath.Round(this.hp0 * (heal_percents / 100.0));
                this.addHP(healed_hp);
                logData.Add("heal=" + healed_hp);
            }

            int heal_val = this.getPassiveModifier(PassiveSkillEffect.heal_val);
            if (heal_val > 0)
            {
                this.addHP(heal_val);
                logData.Add("heal=" + heal_val);
            }
            if (this.ifalive_minion == MinionModifier.heal_by)
            {
                if (this.hasAliveMinions())
                {
                    int heal_val_minion = this.ifalive_minion_param;
                    this.addHP(heal_val_minion);
                    logData.Add("heal=" + heal_val_minion);
                }
            }

            // Runs after the heals, so a heal buff with one turn left still heals before it
            // expires.
            this.decreaseBuffsDuration();
            List<string> log = new List<string>();
            log.Add("\"W\"");
            log.Add(this.toShortDataArray());
            if (logData.Count > 0)
            {
                for (int i = 0; i < logData.Count; i++)
                {
                    logData[i] = (i == 0 ? "[" : "") + "\"" + logData[i] + "\"" + (i == logData.Count - 1 ? "]" : "");
                }
                log.AddRange(logData);
            }
            this.battle.addClientLog(log);
        }

    }

    /// <summary>
    /// Holds one timed effect on a fighter: its value, the remaining duration in ticks, the id it
    /// is stored under, the source fighter and team, and whether toShortDataArray merges it into
    /// buf2.
    /// </summary>
    public class Buff
    {
        private readonly PassiveSkillEffect effect;
        private readonly int value;
        private int duration;
        private readonly int passiveSkillId;
        private readonly int srcFighterId;
        private readonly int srcFighterTeam;
        private readonly bool b_isBossChallengeBuf;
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
            return this.value;
        }
        public PassiveSkillEffect getEffect()
        {
            return this.effect;
        }
        public int getDuration()
        {
            return this.duration;
        }
        public int getSrcFighterId()
        {
            return this.srcFighterId;
        }
        public bool isFromTeam(int teamNo)
        {
            return this.srcFighterTeam == teamNo;
        }
        public int getPassiveSkillId()
        {
            return this.passiveSkillId;
        }
        public bool isBossChallengeBuf()
        {
            return this.b_isBossChallengeBuf;
        }
        /// <summary>
        /// Shortens the buff by one tick and returns whether any duration is left. A buff created
        /// with duration 0 or less is reported as expired on the first call.
        /// </summary>
        public bool reduce()
        { //vraci true dokud je buf platny
            duration--;
            return duration > 0;
        }
        public string toDataArray()
        {
            // Written as [id,"effect name",value,duration], with the effect enum's name as the
            // string.
            return "[" + this.passiveSkillId + ",\"" + this.effect + "\"," + this.value + "," + this.duration + "]";
        }
    }
}
