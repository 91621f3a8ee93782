/*
 * Models one combatant in a turn-based battle simulation. It tracks the fighter's stats and
 * runtime state: HP, wait counter, action points, extra lives, active skills by id, passive
 * skills, and buffs keyed by passive-skill id. A fighter is built by parseFighter or the
 * constructor, then initMissingParams binds it to a BattleSimulator and a team before any
 * battle-dependent call. During play, take resolves one hit or skill against this fighter, handles
 * revival and passive triggers, and logs an "A" entry. decreaseWaits advances one turn and logs a
 * "W" entry. Both entries embed toShortDataArray snapshots, which also flush pending
 * changed_fields.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
	/// <summary>
	/// Mutable fields are restored by resetFighter from their readonly counterparts suffixed with
	/// 0, which keep the starting values.
	/// </summary>
	public class Fighter
	{
		/// <summary>
		/// The sign is rewritten by initMissingParams: positive for team 1, negative for any other
		/// team.
		/// </summary>
		private int id;
		private readonly string name;
		private readonly FighterAI ai;

		private long hp;
		/// <summary>
		/// The constructor makes hp0 at least 1, so the hp/hp0 divisions in getHpp and getHppForHp
		/// never divide by zero.
		/// </summary>
		private readonly long hp0;
		private readonly long damage;
		private readonly long magic;
		private readonly long defence;
		private readonly int crit_chance;
		private readonly double crit_val;
		private readonly int dodge;

		/// <summary>
		/// Raised only through increaseAP, which caps the value at 20; chargeAP subtracts directly.
		/// </summary>
		private int action_points;
		private readonly int action_points0;

		private readonly int position;
		/// <summary>
		/// Counts down in decreaseWaits and wraps back to wait0 on reaching exactly 0; wait0 is at
		/// least 1.
		/// </summary>
		private int wait;
		private readonly int wait0;

		/// <summary>
		/// takeHP spends one extra life per lethal hit by resetting the fighter; only a hard reset
		/// restores the starting count.
		/// </summary>
		private int lives_number;
		private readonly int lives_number0;

		/// <summary>
		/// Checked only while the battle reports an alive minion on this team: immune blocks
		/// takeHP, fireball_melee turns a plain attack into a magic hit of strength
		/// ifalive_minion_param, and heal_by heals that param every turn.
		/// </summary>
		private readonly MinionModifier ifalive_minion;
		private readonly int ifalive_minion_param;

		private BattleSimulator battle;
		private int team_no;

		/// <summary>
		/// turnsCnt counts decreaseWaits calls since the last reset and drives turn-based passives
		/// and boss damage growth; bossPoints grows by one per turn and is lowered by
		/// chargeBossPoints.
		/// </summary>
		private int turnsCnt = 0;
		private int bossPoints = 0;

		private readonly List<PassiveSkill> passive_skills;
		/// <summary>
		/// Keyed by skill id; in the constructor a later skill with a duplicate id overwrites the
		/// earlier one.
		/// </summary>
		private readonly Dictionary<int, ActiveSkill> active_skills = new Dictionary<int, ActiveSkill> ();
		/// <summary>
		/// Keyed by passive-skill id, or by a battle-issued id for addNewBuff, so putting the same
		/// skill again replaces its buff instead of stacking it.
		/// </summary>
		private readonly Dictionary<int, Buff> buffs = new Dictionary<int, Buff>();

		/// <summary>
		/// Passives fired during the current action; take writes them into the log and then clears
		/// this list on both fighters.
		/// </summary>
		private readonly List<PassiveSkill> triggered_skills = new List<PassiveSkill> ();
		/// <summary>
		/// Extra key/value pairs that toShortDataArray emits once and then discards.
		/// </summary>
		private readonly Dictionary<string, string> changed_fields = new Dictionary<string, string> ();

		/// <summary>
		/// Maps a turn limit to a per-turn damage bonus; read only by getDamage for the mob_boss
		/// AI.
		/// </summary>
		private readonly Dictionary<int, int> bossDamageArray;

		/// <summary>
		/// Для тестов.
		/// </summary>
		public Hacks Hacks;

		private readonly double ticketMultiplier;

		/// <summary>
		/// Must run before anything that calls getBattle. A nonzero ref_passive_skill_id renumbers
		/// the passives sequentially and leaves the counter at the next free id for the caller.
		/// Zero, as resetFighter passes, keeps the existing ids. Every passive is re-owned by the
		/// signed id and marked unused. Persistent, hp_above_n_per and before_n_turns passives get
		/// their buffs at once, since they apply from the start until some event removes them.
		/// </summary>
		public void initMissingParams (BattleSimulator battle, int team_no, ref int ref_passive_skill_id)
		{
			this.battle = battle;
			this.team_no = team_no;

			// For example, id 7 or -7 becomes 7 on team 1 and -7 on team 2.
			id = team_no == 1 ? Math.Abs (id) : -Math.Abs (id);

			foreach (var skl in passive_skills) {

				if (ref_passive_skill_id != 0) {
					skl.setId (ref_passive_skill_id);
					++ref_passive_skill_id;
				}

				skl.setFighterId (id);
				skl.setWasUsed (false);

				if (skl.getTrigger () == PassiveSkillTrigger.persistent ||
					skl.getTrigger () == PassiveSkillTrigger.hp_above_n_per ||
					skl.getTrigger () == PassiveSkillTrigger.before_n_turns) {
					// putBuff keys the buff by the skill's id, so it has to follow setId above.
					putBuff (skl);
				}

			}
		}

		/// <summary>
		/// hp and wait are clamped to at least 1, and ap becomes both the current and the starting
		/// action points. When ifalive_minion is none, the two minion fields keep their type
		/// defaults.
		/// </summary>
		public Fighter (int id, string name, int attack, int defence, int hp, int magic, int crit_chance, double crit_val, int dodge, FighterAI fighter_ai, int position, int wait, int ap, IEnumerable<ActiveSkill> active_skills, List<PassiveSkill> passive_skills, int lives_number = 1, MinionModifier ifalive_minion = MinionModifier.none, int ifalive_minion_param = 0, Dictionary<int,int> bossDamageArray = null, double ticketMultiplier = 0)
		{
			this.id = id;
			this.name = name;
			damage = attack;
			this.defence = defence;
			this.hp = hp0 = Math.Max (1, hp);
			this.magic = magic;
			this.crit_chance = crit_chance;
			this.crit_val = crit_val;
			this.dodge = dodge;
			ai = fighter_ai;
			this.position = position;
			this.wait = wait0 = Math.Max (1, wait);
			action_points = action_points0 = ap;

			foreach (ActiveSkill skl in active_skills) {
				this.active_skills[skl.getID()] = skl;
			}

			this.passive_skills = passive_skills;
			this.lives_number = lives_number;
			lives_number0 = lives_number;

			if (ifalive_minion != MinionModifier.none) {
				this.ifalive_minion = ifalive_minion;
				this.ifalive_minion_param = ifalive_minion_param;
			}

			this.bossDamageArray = bossDamageArray;
            this.ticketMultiplier = ticketMultiplier;
		}

		/// <summary>
		/// Soft reset, used by takeHP when a life is spent, restores HP, wait, AP and counters. It
		/// rebuilds the initial passive buffs with the skill ids unchanged and resets active
		/// cooldowns and values. It keeps lives_number and changed_fields so the "lives" change
		/// still reaches the next snapshot. A hard reset also drops pending fields and restores the
		/// lives.
		/// </summary>
		public void resetFighter (bool hard = false)
		{
			hp = hp0;
			wait = wait0;
			action_points = action_points0;

			turnsCnt = 0;
			bossPoints = 0;

			buffs.Clear ();

			int passive_skill_id = 0;

			initMissingParams (battle, team_no, ref passive_skill_id);

			foreach(var kvp in active_skills) {
				kvp.Value.resetCooldown ();
				kvp.Value.resetValue ();
			}

			triggered_skills.Clear ();

			if (hard) {
				changed_fields.Clear ();
				lives_number = lives_number0;
			}
		}

		/// <summary>
		/// Builds a JSON object string with id, w, hp and ap. When battle flag 2048 is set, bp and
		/// current damage are added, plus blvl for the mob_boss AI. Changed fields follow as string
		/// values sorted by name, then a buf array, an optional buf2 array of merged boss-challenge
		/// buffs, and an optional askl array. Calling it clears changed_fields, so it has a side
		/// effect and is not a pure read.
		/// </summary>
		public string toShortDataArray ()
		{

			StringBuilder sb = new StringBuilder();


			sb.Append("{");

                sb.Append("\"id\":" + id + ",");

                sb.Append("\"w\":" + wait + ",");

                sb.Append("\"hp\":" + getHP() + ",");

                sb.Append("\"ap\":" + action_points + ",");

                if (BattleSimulatorParams.isFlag(2048))
                {
                    sb.Append("\"bp\":" + bossPoints + ",");
                    sb.Append("\"damage\":" + getDamage() + ",");
                    if (ai == FighterAI.mob_boss)
                    {
                        // blvl is 1 plus completed intervals; for example, turnsCnt 7 and interval
                        // 3 give 1 + 2 = 3.
                        sb.Append(
                            "\"blvl\":" +
                            (1 +
                             turnsCnt / Math.Max(1, battle.getTurnsDamageIncrementInterval())) + ",");
                    }
                }

                if (changed_fields.Count != 0)
                {
                    List<string> fields_names = new List<string>();
                    foreach (var kvp in changed_fields)
                    {
                        fields_names.Add(kvp.Key);
                    }

                    fields_names.Sort();
                    foreach (var field_name in fields_names)
                    {
                        sb.Append("\"" + field_name + "\":\"" + changed_fields[field_name] + "\",");
                    }
                    // After this, each changed field appears only in the first snapshot taken
                    // after it was set.
                    changed_fields.Clear();
                }

                // получаем все  аоешные баффы (отрицательные и положительные) ...
                var globalModificatorBuffs = getBattle().getAllGlobalModifiers(getTeamNo());
                // ... и группируем их в "баффы на группу бойцов"
                var buf2 = new Dictionary<PassiveSkillEffect, Buff>();

                sb.Append("\"buf\":[");
                if (buffs.Count != 0 || globalModificatorBuffs.Count != 0)
                {
                    List<int> buffs_ids = new List<int>();
                    foreach (var kvp in buffs)
                    {
                        buffs_ids.Add(kvp.Key);
                    }
                    buffs_ids.Sort();
                    var sb_buffs = "";

                    foreach (var buffs_id in buffs_ids)
                    {
                        Buff buff = buffs[buffs_id];

                        // Skipped here; buffs of this kind are also registered with the battle by
                        // putBuff.
                        if (PassiveSkillEffectComparer.isOtherAoeTarget(buff.getEffect()))
                            continue;


                        if (buff.isBossChallengeBuf())
                        {
                            // Boss-challenge buffs with the same effect collapse into one entry
                            // with the longest duration and the summed value. For example, values
                            // 5 (duration 2) and 10 (duration 3) become value 15, duration 3, with
                            // the first buff's id kept.
                            if (buf2.ContainsKey(buff.getEffect()))
                                buf2[buff.getEffect()] = new Buff(buf2[buff.getEffect()].getPassiveSkillId(), buff.getEffect(),
                                    Math.Max(buff.getDuration(), buf2[buff.getEffect()].getDuration()),
                                    buff.getValue() + buf2[buff.getEffect()].getValue(),
                                    0, 0, isBossChallengeBuf: true);
                            else
                                buf2[buff.getEffect()] = new Buff(buff.getPassiveSkillId(), buff.getEffect(), buff.getDuration(),
                                    buff.getValue(), 0, 0, isBossChallengeBuf: true);

                            continue;
                        }

                        sb_buffs += (buff.toDataArray() + ",");
                    }
                    foreach (var aoeBuff in globalModificatorBuffs)
                    {
                        sb_buffs += (aoeBuff.toDataArray() + ",");
                    }

                    // Drops the trailing comma; if every buff was skipped, buf stays an empty
                    // array.
                    if(sb_buffs.Length > 0)
                        sb.Append(sb_buffs.Substring(0, sb_buffs.Length-1));

                }
                sb.Append("]");
                if (buf2.Count > 0)
                {
                    sb.Append(",\"buf2\":[");
                    bool first = true;
                    foreach (var b in buf2)
                    {
                        if (!first)
                            sb.Append(",");

                        first = false;
                        sb.Append(b.Value.toDataArray());
                    }
                    sb.Append("]");
                }

                if (active_skills.Count != 0)
                {
                    sb.Append(",\"askl\":[");
                    List<int> skills_ids = new List<int>();
                    foreach (var kvp in active_skills)
                    {
                        skills_ids.Add(kvp.Key);
                    }
                    skills_ids.Sort();
                    int i = 1;
                    foreach (var skill_id in skills_ids)
                    {
                        var skl = active_skills[skill_id];
                        sb.Append("[" + skl.getID() + "," + Math.Max(0, skl.getCooldown()) + "," + skl.getSkillValue(this) + "]");

                        // i runs from 1 to Count, so every skill except the last is followed by a
                        // comma.
                        if (i != active_skills.Count && active_skills.Count > 1)
                        {
                            sb.Append(",");
                        }

                        i += 1;
                    }
                    sb.Append("]");
                }
                sb.Append("}");

			return sb.ToString();
		}

		/// <summary>
		/// Required keys are read with indexers and int.Parse, so a missing key or a malformed
		/// number throws. dmg_array entries whose key or value fails TryParse become 0, and two
		/// such keys collide in Add. The running sum in getDamage expects the limits in ascending
		/// enumeration order. "ifa" is optional and falls back to none if unparseable, while
		/// "ifa_param" and "lives" are required. ticket_multiplier defaults to 0.
		/// </summary>
		public static Fighter parseFighter (Dictionary<string,object> json)
		{

			Dictionary<int,int> bossDamageArray = null;

			if (json.ContainsKey("dmg_array"))
			{
				var arr = json["dmg_array"] as Dictionary<string,object>;
				if (arr != null)
				{
					bossDamageArray = new Dictionary<int, int>();

					foreach (var item in arr)
					{
						int key;
						int.TryParse(item.Key, out key);
						int val;
						int.TryParse(item.Value.ToString(), out val);

						bossDamageArray.Add(key, val);
					}
				}
			}

            double ticketMultiplier = 0;
            if (json.ContainsKey("ticket_multiplier"))
            {
                ticketMultiplier = double.Parse( json["ticket_multiplier"].ToString() );
            }

			return new Fighter ( int.Parse ( json ["id"].ToString () ),
			                     json ["name"].ToString (),
			                     int.Parse ( json ["damage"].ToString () ),
			                     int.Parse ( json ["defence"].ToString () ),
			                     int.Parse ( json ["hp"].ToString () ),
			                     int.Parse ( json ["magic"].ToString () ),
			                     int.Parse ( json ["crit"].ToString () ),
			                     double.Parse ( json ["crit_val"].ToString () ),
			                     int.Parse ( json ["dodge"].ToString () ),
			                     FighterAIParser.parse ( json ["ai"].ToString () ),
			                     int.Parse ( json ["pos"].ToString () ),
			                     int.Parse ( json ["w"].ToString () ),
			                     int.Parse ( json ["ap"].ToString () ),
			                     ActiveSkill.parse ( ( List<object> )json ["askills"] ),
			                     PassiveSkill.parse ( ( List<object> )json["pskills"] ),
			                     int.Parse ( json ["lives"].ToString () ),
			                     json.ContainsKey ( "ifa" ) && Enum.TryParse ( json ["ifa"].ToString (), out MinionModifier ifa ) ? ifa : MinionModifier.none,
			                     int.Parse ( json ["ifa_param"].ToString() ),
				                 bossDamageArray,
                                 ticketMultiplier
			                   );
		}

		public int getID ()
		{
			return id;
		}

		public string getName ()
		{
			return name;
		}

		public int getPosition ()
		{
			return position;
		}

		/// <summary>
		/// True only for the three player AI kinds.
		/// </summary>
		public bool isPlayer ()
		{
			return ai == FighterAI.player_attacker || ai == FighterAI.player_campaign || ai == FighterAI.player_defender;
		}

		public bool isWaveBoss ()
		{
			return ai == FighterAI.mob_campaign_boss;
		}

		public int getAP ()
		{
			return action_points;
		}

		public int getWait ()
		{
			return wait;
		}

		public int getWait0()
		{
			return wait0;
		}

		public int getTeamNo ()
		{
			return team_no;
		}

		public BattleSimulator getBattle ()
		{
			return battle;
		}

		public int getBossPoints ()
		{
			return bossPoints;
		}

		/// <summary>
		/// Default step is 1; the result never exceeds 20.
		/// </summary>
		public void increaseAP (int by = 1)
		{
			action_points = Math.Min (20, action_points + by);
		}

		public void chargeAP (int ap)
		{
			action_points -= ap;
		}

		public void chargeBossPoints (int points)
		{
			bossPoints -= points;
		}

		public void prolongWait (int by)
		{
			wait = wait + by;
		}

		/// <summary>
		/// Does nothing for a fighter at 0 HP or less, so healing cannot revive. HP is capped at
		/// hp0. For every passive whose trigger percent is crossed upward (before below it, after
		/// at or above it), hp_above_n_per skills are tried and hp_below_n_per buffs with that
		/// param are removed. For example, hp0 1000 healed from 450 to 550 crosses a 50% threshold.
		/// </summary>
		public void addHP (long hp)
		{
			if (this.hp <= 0) {
				return;
			}
			int before_hpp = getHpp ();
			this.hp = Math.Min (this.hp + hp, hp0);
			int after_hpp = getHpp ();

			foreach (var p_skill in this.passive_skills) {
				int trigger_param = p_skill.getTriggerParam ();

				if (before_hpp < trigger_param && after_hpp >= trigger_param) {
					if (p_skill.getTrigger () == PassiveSkillTrigger.hp_above_n_per) {
						tryEnablePassiveSkills (this, null, PassiveSkillTrigger.hp_above_n_per, 0, trigger_param);
					}
					if (p_skill.getTrigger () == PassiveSkillTrigger.hp_below_n_per) {
						unsetBuffsByTrigger (PassiveSkillTrigger.hp_below_n_per, trigger_param);
					}
				}
			}


		}

		/// <summary>
		/// Lowers HP and handles a lethal hit while extra lives remain. It then fires
		/// hp_below_n_per skills and removes hp_above_n_per buffs for every threshold crossed
		/// downward.
		/// </summary>
		public void takeHP (long hp)
		{
			if (ifalive_minion == MinionModifier.immune && hasAliveMinions ()) {
				return; // призрак, неуязвим, пока есть живые миньоны
			}
			int before_hpp = getHpp ();
			// The Min keeps a negative amount from raising HP: hp 100 and amount -20 give min(120,
			// 100) = 100.
			this.hp = Math.Min (this.hp - hp, this.hp);

			// The reset refills HP, so after_hpp becomes 100 and no downward threshold is crossed
			// by this hit.
			if(this.hp <= 0 && this.lives_number > 1){
				// пока у персонажа есть жизни, ресетим его после смерти. В этом случае без запуска триггеров PassiveSkillTrigger.card_killed
				--lives_number;
				changed_fields["lives"] = lives_number.ToString();
				this.resetFighter ();
			}

			int after_hpp = getHpp ();

			foreach (var p_skill in this.passive_skills) {
				if (p_skill.getTrigger () == PassiveSkillTrigger.hp_below_n_per) {
					int trigger_param = p_skill.getTriggerParam ();

					if (before_hpp >= trigger_param && after_hpp < trigger_param) {
						tryEnablePassiveSkills (this, null, PassiveSkillTrigger.hp_below_n_per, 0, trigger_param);
					}
				}
			}

			foreach (var p_skill in this.passive_skills) {
				if (p_skill.getTrigger () == PassiveSkillTrigger.hp_above_n_per) {
					int trigger_param = p_skill.getTriggerParam ();

					if (before_hpp >= trigger_param && after_hpp < trigger_param) {
						unsetBuffsByTrigger (PassiveSkillTrigger.hp_above_n_per, trigger_param);
					}
				}
			}
		}

		/// <summary>
		/// Asks the battle about this fighter's own team.
		/// </summary>
		public bool hasAliveMinions()
		{
			return battle.anyAliveMinion (team_no);
		}

		public bool isAlive ()
		{
			return hp > 0;
		}

		public bool isDead ()
		{
			return hp <= 0;
		}

		/// <summary>
		/// Rounds up, so any positive HP shows at least 1%; for example, 1 of 1000 HP gives
		/// ceil(0.1) = 1.
		/// </summary>
		public int getHpp ()
		{
			return GMath.Ceil ( (double)hp / hp0 * 100 );
		}


		public long getHP () {
			return hp;
		}

		public double getTicketMultiplier ()
		{
			return ticketMultiplier;
		}

		/// <summary>
		/// The percent bonus is this fighter's damage_per buffs minus the team's
		/// debuff_aoe_damage_per. For example, attack 200 with +30 and -10 gives 200 * 1.2 = 240. A
		/// mob_boss with a damage array adds a flat bonus on top.
		/// </summary>
		public long getDamage ()
		{
			int damage_per = getPassiveModifier(PassiveSkillEffect.damage_per) -  getBattle().getGlobalModifiers(getTeamNo(), PassiveSkillEffect.debuff_aoe_damage_per);
			int boss_damage = 0;

			if (ai == FighterAI.mob_boss && bossDamageArray != null)
			{
				// An interval of 0 counts as 1, as for blvl in toShortDataArray.
				int incrementInterval = Math.Max(1, battle.getTurnsDamageIncrementInterval());
				int incrementStep = 0;
				// The next multiple of the interval strictly above turnsCnt; for example, interval
				// 5 and turnsCnt 7 give 5 + 5 = 10.
				int turnToProcess = ( turnsCnt / incrementInterval * incrementInterval ) + incrementInterval;

				foreach (var item in bossDamageArray)
				{
					int turnLimit = item.Key;
					int damageBonus = item.Value;

					// Each entry pays its bonus for the turns between the previous limit and
					// min(turnToProcess, limit). For example, with {4:10, 20:3} at turnToProcess
					// 10, the sum is 4*10 + (10-4)*3 = 58.
					boss_damage += ( Math.Min( turnToProcess, turnLimit) - incrementStep ) * damageBonus;

					// Stop after the segment that contains turnToProcess; later limits add nothing
					// yet.
					if (turnToProcess < turnLimit)
					{
						break;
					}

					incrementStep = turnLimit;
				}
			}

			return GMath.Round( damage * (1+((double)damage_per/100)) ) + boss_damage;
		}

		/// <summary>
		/// Same percent scheme as getDamage, using defense_per and debuff_aoe_defense_per.
		/// </summary>
		public long getDefence ()
		{
			int defense_per = getPassiveModifier(PassiveSkillEffect.defense_per) -  getBattle().getGlobalModifiers(getTeamNo(), PassiveSkillEffect.debuff_aoe_defense_per);
			return GMath.Round( defence * (1+((double)defense_per/100)) );
		}

		/// <summary>
		/// getBase skips all modifiers and returns the rounded raw magic; isMagicDebuf compares the
		/// two.
		/// </summary>
		public long getMagic (bool getBase = false)
		{
			int magic_per = 0;
			if (!getBase) {
				magic_per = getPassiveModifier(PassiveSkillEffect.magic_per) -  getBattle().getGlobalModifiers(getTeamNo(), PassiveSkillEffect.debuff_aoe_magic_per);
			}

			return GMath.Round( magic * (1+((double)magic_per/100)) );
		}

		/// <summary>
		/// Adds the summed dodge_per buffs as flat points; no team-wide debuff applies here.
		/// </summary>
		public int getDodge ()
		{
			int dodge_per = getPassiveModifier(PassiveSkillEffect.dodge_per);
			return dodge + dodge_per;
		}

		public int getCritChance ()
		{
			return crit_chance;
		}

	    public int getCritChance_AoE()
	    {
            return getCritChance();
	    }

		public double getCritValue ()
		{
			return crit_val;
		}

		/// <summary>
		/// Uses the battle's random source, so outcomes follow the battle's sequence.
		/// </summary>
		public bool chancePercent (int percent)
		{
			return battle.crossRandchancePercent (percent);
		}

		/// <summary>
		/// Runs a melee_hit from att against this fighter with true as the last argument and reads
		/// hp_taken. It is true when current HP exceeds ten such hits; for example, 500 HP against
		/// a 40 hit gives 500 - 400 &gt; 0.
		/// </summary>
		public bool isFullDefence (Fighter att)
		{
			long dmg_diff = ActiveSkillEffect.melee_hit (att, this, att.getDamage(), true).hp_taken;

			if (getHP() - dmg_diff * 10 > 0) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Example: turnsToReady 2, reqAP 5, ap 3, turnsMod 2 gives 0 &lt;= 0 and 5 - 3 - 2 = 0,
		/// which is not above 0, so true. turnsMod is subtracted from both the turn count and the
		/// AP shortfall.
		/// </summary>
		public bool willSkillBeReadyIn(ActiveSkill skl, int turnsMod)
		{
			if (!skl.isEnabled ()) {
				return false;
			}
			return skl.getTurnsToReady () - turnsMod <= 0 && !(skl.getReqAP () - action_points - turnsMod > 0);
		}

		/// <summary>
		/// Returns the param of the first hp_below_n_per passive whose param plus tolerance is
		/// above the current HP percent, or 0 if none. For example, 32% against param 30 with
		/// tolerance 5 returns 30.
		/// </summary>
		public int getThresholdIfHpBelowPerEffect(int tolerancePercent)
		{
			foreach (var p_skill in passive_skills) {

				if (p_skill.getTrigger () == PassiveSkillTrigger.hp_below_n_per &&
					getHpp() < p_skill.getTriggerParam() + tolerancePercent) {
					return p_skill.getTriggerParam ();
				}
			}

			return 0;
		}

		/// <summary>
		/// Returns the percent of the first unused revive passive, or 0 when none is left.
		/// </summary>
		public int getUnusedReviveHpp()
		{
			foreach (var p_skill in passive_skills) {
				if (p_skill.getEffect() == PassiveSkillEffect.revive_once_with_hp_per && !p_skill.getWasUsed()) {
					return p_skill.getValue ();
				}
			}
			return 0;
		}

		public bool isMagicDebuf()
		{
			long magic0 = getMagic (true);
			return getMagic () < magic0;
		}

		/// <summary>
		/// Checks the next turn, turnsCnt + 1. For every_n_turns the test is turns % p == p - 1;
		/// for example, p 3 and turns 5 give 2 + 1 &gt;= 3. Params below 1 are skipped.
		/// </summary>
		public bool willHavePassiveSkillInTurns(PassiveSkillEffect effect)
		{
			int turns = turnsCnt + 1;
			foreach (var p_skill in passive_skills) {
				int trigger_param = p_skill.getTriggerParam ();
				if (trigger_param < 1 || p_skill.getEffect () != effect) {
					continue;
				}
				if (p_skill.getTrigger () == PassiveSkillTrigger.every_n_turns && (turns % trigger_param + 1) >= trigger_param) {
					return true;
				}
				if (p_skill.getTrigger () == PassiveSkillTrigger.after_n_turns && turns >= trigger_param) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same rounding as getHpp, for an arbitrary HP value.
		/// </summary>
		public int getHppForHp(long hp)
		{
			return GMath.Ceil ( (double)hp / hp0 * 100 );
		}

		/// <summary>
		/// add_ap and heal_val take effect immediately and store nothing. Any other effect becomes
		/// a buff under a fresh id from the battle, with true as the last Buff argument, where
		/// putBuff passes false.
		/// </summary>
		public void addNewBuff (PassiveSkillEffect effect, int duration, int value)
		{
			switch (effect) {
			case PassiveSkillEffect.add_ap:
				{
					increaseAP (value);
					return;
				}
			case PassiveSkillEffect.heal_val:
				{
					addHP (value);
					return;
				}
			default:
				{
					int new_id = getBattle ().getFreePassiveSkillId ();
					buffs [new_id] = new Buff (new_id, effect, duration, value, getID(), getTeamNo(), true);
					return;
				}
			}


		}


		/// <summary>
		/// An unknown id is a no-op. Other-AoE buffs are also withdrawn from the battle. With
		/// onlyGlobal, the local entry stays and buffs is never modified, which lets take call this
		/// while enumerating buffs.
		/// </summary>
		private void unsetBuff (int passiveSkillId, bool onlyGlobal = false)
		{
			if (!buffs.ContainsKey (passiveSkillId)) {
				return;
			}

			if (PassiveSkillEffectComparer.isOtherAoeTarget (buffs [passiveSkillId].getEffect ()) ) {
				getBattle ().removeGlobalBuffByPassiveId (passiveSkillId);
			}
			if (!onlyGlobal) {
				buffs.Remove (passiveSkillId);
			}

		}

		/// <summary>
		/// A triggerParam of 0 compares every skill's param as 0, so it matches all skills with
		/// that trigger. A positive value matches only skills with exactly that param.
		/// </summary>
		private void unsetBuffsByTrigger (PassiveSkillTrigger trigger, int triggerParam = 0)
		{
			foreach (PassiveSkill p_skill in passive_skills) {
				int skill_trigger_param = triggerParam > 0 ? p_skill.getTriggerParam () : 0;
				if (p_skill.getTrigger () == trigger && skill_trigger_param == triggerParam) {
					unsetBuff (p_skill.getId ());
				}
			}
		}


		/// <summary>
		/// Revive passives are not buffs; take handles them. add_ap is applied at once. A
		/// prolong_wait is ignored when the skill belongs to this fighter, and otherwise lasts its
		/// value in turns. Persistent triggers get a duration of 1000000, and other buffs get their
		/// skill duration plus compensateDuration. Other-AoE effects are also mirrored into the
		/// battle's global list.
		/// </summary>
		private void putBuff (PassiveSkill pskl, int compensateDuration = 0)
		{
			if (pskl.getEffect () == PassiveSkillEffect.revive_once_with_hp_per) {
				return;
			}

			if (pskl.getEffect () == PassiveSkillEffect.add_ap) {
				increaseAP (pskl.getValue ());
				return;
			}

			int duration = pskl.getDuration ();
			if (pskl.getEffect () == PassiveSkillEffect.prolong_wait) {
				if (pskl.getFighterId () == getID ()) {
					return; // no self prolong_wait
				}
				duration = pskl.getValue ();
			}

			bool isPersistent = PassiveSkillTriggerComparer.isPersistent (pskl.getTrigger ());

			var buff = new Buff (pskl.getId (), pskl.getEffect (), isPersistent ? 1000000 : duration + compensateDuration, pskl.getValue (),
				                 getID (), getTeamNo (), false);
			buffs [pskl.getId ()] = buff;

			if (PassiveSkillEffectComparer.isOtherAoeTarget (pskl.getEffect ()) ) {
				getBattle ().putGlobalBuff (buff);
			}

		}


		/// <summary>
		/// Each skill of the source matching the trigger and param rule (0 matches any param) rolls
		/// its own chance. Effects aimed at another single fighter land on target when one is
		/// given, without the compensation. Everything else lands on source. Fired skills are
		/// recorded on source for take's log.
		/// </summary>
		private static void tryEnablePassiveSkills (Fighter source, Fighter target, PassiveSkillTrigger trigger, int compensateDuration = 0, int triggerParam = 0)
		{
			foreach (PassiveSkill p_skill in source.passive_skills) {

				int skill_trigger_param = triggerParam > 0 ? p_skill.getTriggerParam () : 0;

				if (trigger == p_skill.getTrigger () &&
					triggerParam == skill_trigger_param &&
					source.getBattle ().crossRandchancePercent (p_skill.getChance ()) ) {
					if (target != null && PassiveSkillEffectComparer.isOtherSingleTarget (p_skill.getEffect ()) ) {
						target.putBuff (p_skill);
					} else {
						source.putBuff (p_skill, compensateDuration);
					}
					source.triggered_skills.Add (p_skill);
				}
			}
		}

		/// <summary>
		/// Sums the values of every buff with this effect; 0 when there is none.
		/// </summary>
		public int getPassiveModifier (PassiveSkillEffect effect)
		{
			int sum_value = 0;
			foreach (var kvp in buffs)
			{
				var buff = kvp.Value;
				if (buff.getEffect().Equals(effect)) {
					sum_value += buff.getValue();
				}
			}
			return sum_value;
		}

		/// <summary>
		/// Ids are collected first because unsetBuff removes entries, and the dictionary cannot
		/// change during enumeration. Buffs whose reduce() returns false are removed.
		/// </summary>
		public void decreaseBuffsDuration()
		{
			var buf_ids_to_remove = new List<int> ();
			foreach (var kvp in buffs) {
				Buff buff = kvp.Value;

				if (!buff.reduce()) {
					buf_ids_to_remove.Add(buff.getPassiveSkillId());
				}
			}

			foreach (var buf_id in buf_ids_to_remove) {
				unsetBuff (buf_id);
			}

		}

		public bool hasSkillById(int skill_id)
		{
			return active_skills.ContainsKey(skill_id);
		}

		/// <summary>
		/// The indexer throws for an unknown id; check with hasSkillById first.
		/// </summary>
		public ActiveSkill getSkillById(int skill_id)
		{
			return active_skills[skill_id];
		}

		/// <summary>
		/// Returns the first skill in dictionary order that is ready, enabled and affordable with
		/// current AP, or null.
		/// </summary>
		public ActiveSkill getAnySkill ()
		{
			foreach (var kvp in active_skills) {
				ActiveSkill skl = kvp.Value;
				if (skl.isReady () && skl.isEnabled () && skl.getReqAP () <= action_points) {
					return skl;
				}
			}
			return null;
		}
		/// <summary>
		/// With considerNotReady, the first enabled single-enemy skill is returned regardless of
		/// cooldown or AP.
		/// </summary>
		public ActiveSkill getAnyDamageSkill (bool considerNotReady = false)
		{
			foreach (var kvp in active_skills) {
				ActiveSkill skl = kvp.Value;
				if (skl.getSkillTarget () != BattleTarget.Enum.enemy || !skl.isEnabled ()) {
					continue;
				}

				if (considerNotReady) {
					return skl;
				}

				if (skl.isReady () && skl.getReqAP () <= action_points) {
					return skl;
				}
			}
			return null;
		}

		public ActiveSkill getAnyDamageAllSkill ()
		{
			foreach (var kvp in active_skills) {
				ActiveSkill skl = kvp.Value;
				if (skl.getSkillTarget () != BattleTarget.Enum.all_enemies || !skl.isEnabled () || !skl.isReady () || skl.getReqAP () > action_points) {
					continue;
				}
				return skl;
			}
			return null;
		}

		public ActiveSkill getAnyHealSkill ()
		{
			foreach (var kvp in active_skills) {
				ActiveSkill skl = kvp.Value;
				if (!skl.isHealSkill () || !skl.isEnabled () || !skl.isReady () || skl.getReqAP () > action_points) {
					continue;
				}
				return skl;
			}
			return null;
		}


        // ат: через скиллы, если null - без скиллов.
        public void take(Fighter attacker, ActiveSkill skl = null)
		{
			// Resolves one action by attacker on this fighter. Order matters: the hit is applied,
			// then revival and death effects, then trigger-based passives. The prolong_wait
			// results follow, then the log entry built from post-action snapshots. The triggered
			// lists are cleared last.
			ActiveSkillResult skl_result;

			bool was_immunity = false;
			bool was_melee_to_fireball = false;
			bool was_melee_to_magic = false;

			// A plain attack becomes a magic hit of strength ifalive_minion_param for a
			// fireball_melee attacker with alive minions, or a magic hit with the attacker's
			// damage for the mage boss AI.
			if (skl == null) {
				if (attacker.ifalive_minion == MinionModifier.fireball_melee && attacker.hasAliveMinions()) {
					was_melee_to_fireball = true;
					skl_result = ActiveSkillEffect.magic_hit(attacker, this, attacker.ifalive_minion_param, BattleTarget.Enum.enemy);
				}
				else if(attacker.ai == FighterAI.mob_boss_battle_event_mage)
				{
					skl_result = ActiveSkillEffect.magic_hit(attacker, this, attacker.getDamage(), BattleTarget.Enum.enemy);
					was_melee_to_magic = true;
				}else {
					skl_result = ActiveSkillEffect.melee_hit (attacker, this, attacker.getDamage ());
				}
			} else {
				skl_result = skl.executeSkill (attacker, this);
			}

			// Used only for the log; takeHP has already blocked the damage.
			if (ifalive_minion == MinionModifier.immune && hasAliveMinions ()) {
				was_immunity = true;
			}

			// Revival uses the first unused revive passive. For example, hp0 1000 at 30% gives 300
			// HP. It marks the passive used, so it fires once until initMissingParams resets it.
			if (isDead ()) {
				int revival = 0;
				//первый триграл, который попался
				foreach (PassiveSkill p_skill in passive_skills) {
					if (p_skill.getEffect () == PassiveSkillEffect.revive_once_with_hp_per && !p_skill.getWasUsed ()) {
						revival = p_skill.getValue ();
						triggered_skills.Add (p_skill);
						p_skill.setWasUsed (true);
						break; // максимум один раз
					}
				}

				if (revival > 0) {
					hp = GMath.Round (hp0 * revival / 100.0);
				}

				if (isDead ()) {
					// Runs only if revival did not save the fighter; the attacker's enemy_killed
					// passives fire, and this fighter's team-wide buffs are withdrawn while its
					// own list stays.
					tryEnablePassiveSkills (attacker, this, PassiveSkillTrigger.enemy_killed, 1);

					foreach (var kvp in buffs) {
						Buff buf = kvp.Value;
						unsetBuff (buf.getPassiveSkillId (), true);
					}
				}
			}

			// Self-target skills map to use_skill_heal, enemy to use_skill_damage and all_enemies
			// to use_skill_aoe; any other target, or no skill, keeps hit_melee.
			PassiveSkillTrigger trigger = PassiveSkillTrigger.hit_melee;

			if (skl != null) {
				switch (skl.getSkillTarget ()){
					case BattleTarget.Enum.self:
						trigger = PassiveSkillTrigger.use_skill_heal;
						break;
					case BattleTarget.Enum.enemy:
						trigger = PassiveSkillTrigger.use_skill_damage;
						break;
					case BattleTarget.Enum.all_enemies:
						trigger = PassiveSkillTrigger.use_skill_aoe;
						break;
				}
			}

			tryEnablePassiveSkills (attacker, this, trigger, 1);

			// Each prolong_wait the attacker fired, for any trigger, extends this fighter's wait
			// by its value and records the buff.
			foreach (var p_skill in attacker.triggered_skills) {
				if (p_skill.getEffect() == PassiveSkillEffect.prolong_wait) {
					wait += p_skill.getValue ();
					putBuff (p_skill);
				}
			}

			List<string> actionData = new List<string>();
			actionData.Add("\"A\"");
			actionData.Add(attacker.toShortDataArray());
			actionData.Add(this.toShortDataArray());

			var eventLog = new List<string>();

			// Mage-boss plain attacks are logged as skill 1.
			if (was_melee_to_magic) {
				// хак для привязки к событию боссфайта.
				eventLog.Add ("+skl=1");
			} else {
				eventLog.Add ("+skl=" + (skl == null ? 0 : skl.getID ()) );
			}

			if (was_melee_to_fireball) {
				eventLog.Add ("+m_melee_fireball");
			}


			if (skl_result.damage > 0) {
				eventLog.Add ("+dmg=" + skl_result.damage);
			}
			if (skl_result.full_defence > 0) {
				eventLog.Add ("-fdef=" + skl_result.full_defence);
			}
			if (skl_result.was_crit) {
				eventLog.Add ("+crit");
			}

			if (skl_result.leach_heal > 0) {
				eventLog.Add ("+leach=" + skl_result.leach_heal);
			}

			if (skl_result.hp_taken > 0) {
				eventLog.Add ("-dmg=" + skl_result.hp_taken);
			}
			// A negative hp_taken means the action healed this fighter.
			if (skl_result.hp_taken < 0) {
				eventLog.Add ("+heal=" + Math.Abs(skl_result.hp_taken));
			}

			if (skl_result.was_dodge) {
				eventLog.Add ("-dodge");
			}

			if (skl_result.was_ressurection) {
				eventLog.Add ("-undead");
			}
			if (skl_result.stunned_on > 0) {
				eventLog.Add ("-stun=" + skl_result.stunned_on);
			}
			if (was_immunity) {
				eventLog.Add ("-m_immunity");
			}


			// Effects that land on the other side are signed "-"; the rest are signed "+".
			foreach (PassiveSkill p_skill in attacker.triggered_skills) {
				string sign = "+";

				if (p_skill.getEffect () == PassiveSkillEffect.prolong_wait ||
					PassiveSkillEffectComparer.isOtherSingleTarget (p_skill.getEffect ()) ||
					PassiveSkillEffectComparer.isOtherAoeTarget (p_skill.getEffect ())) {
					sign = "-";
				}

				eventLog.Add (sign + 
					"passive=" + p_skill.getId () + "," +
					p_skill.getEffect () + "," + p_skill.getFighterId () + "," +
					p_skill.getValue () + "," + p_skill.getDuration ());
			}

			// On a self-action both lists are the same, so this check avoids logging them twice.
			if (this.getID () != attacker.getID ()) {
				foreach (PassiveSkill p_skill in triggered_skills) {

					eventLog.Add ("-" +
						"passive=" + p_skill.getId () + "," +
						p_skill.getEffect () + "," + p_skill.getFighterId () + "," +
						p_skill.getValue () + "," + p_skill.getDuration ());
				}
			}

			// Quotes each event and opens the first with "[" and closes the last with "]". For
			// example, two events become "[\"+skl=0\"" and "\"-dmg=40\"]". There is always at
			// least one event.
			for(int i=0;i<eventLog.Count;i++){
				eventLog[i] = (i==0 ? "[": "") + '"'+eventLog[i]+'"' + (i == eventLog.Count-1 ? "]" : "");
			}

			actionData.AddRange (eventLog);

			getBattle().addClientLog(actionData);

			triggered_skills.Clear ();
			attacker.triggered_skills.Clear ();

		}

		/// <summary>
		/// Advances one turn for this fighter. It ticks wait and cooldowns, fires turn-based
		/// passives, and applies heals. Then it shortens buffs and logs a "W" entry with a snapshot
		/// and any passive or heal notes.
		/// </summary>
		public void decreaseWaits ()
		{
			wait--;

			if (wait == 0) {
				wait = wait0;
			}

			foreach (var kvp in active_skills) {
				kvp.Value.doCooldown ();
			}

			turnsCnt++;
			bossPoints++;

			var logData = new List<string> ();

			foreach (PassiveSkill p_skill in passive_skills) {

				int trigger_param = p_skill.getTriggerParam ();

				// Skips params below 1, which also keeps the modulo below from dividing by zero.
				if (trigger_param < 1) {
					continue;
				}

				// before_n_turns buffs end once turnsCnt reaches the param.
				if (p_skill.getTrigger () == PassiveSkillTrigger.before_n_turns && turnsCnt == trigger_param) {
					unsetBuffsByTrigger (PassiveSkillTrigger.before_n_turns, trigger_param);
				}

				if( (p_skill.getTrigger () == PassiveSkillTrigger.after_n_turns && turnsCnt == trigger_param) ||
					(p_skill.getTrigger () == PassiveSkillTrigger.every_n_turns && turnsCnt % trigger_param == 0)
					) {
					// The extra turn offsets decreaseBuffsDuration later in this same call.
					putBuff (p_skill, 1);
					logData.Add ("passive=" +
							p_skill.getId () + "," +
							p_skill.getEffect () + "," + p_skill.getFighterId () + "," +
							p_skill.getValue () + "," + p_skill.getDuration ());
				}

			}


			// heal
			int currentHeal = getPassiveModifier (PassiveSkillEffect.heal_per);
			if (currentHeal > 0) {
				// Percent heal of max HP; for example, hp0 800 and 5% heal 40. addHP ignores dead
				// fighters.
				int heal = GMath.Round ( hp0 * (currentHeal/100.0) );
				addHP (heal);
				logData.Add("heal=" + heal);
			}

			currentHeal = getPassiveModifier (PassiveSkillEffect.heal_val);
			if (currentHeal > 0) {
				addHP (currentHeal);
				logData.Add("heal=" + currentHeal);
			}

			if (ifalive_minion == MinionModifier.heal_by && hasAliveMinions()) {
				int heal = ifalive_minion_param;
				addHP (heal);
				logData.Add("heal=" + heal);
			}

			// Heals read the buffs before this reduction, so a buff removed now still healed this
			// turn.
			decreaseBuffsDuration ();
			var turnData = new List<string> ();
			turnData.Add ("\"W\"");
			turnData.Add (toShortDataArray());
			if (logData.Count > 0) {

				for (int i = 0; i < logData.Count; i++) {
					logData[i] = (i == 0 ? "[" : "") + '"' + logData[i] + '"' + (i == logData.Count - 1 ? "]" : "");
				}

				turnData.AddRange (logData);
			}


			battle.addClientLog (turnData);
		}
	}

	/// <summary>
	/// Holds optional overrides used through the Fighter.Hacks field.
	/// </summary>
	public class Hacks
	{
		public readonly Value Power = new Value();
		public class Value
		{
			public int? Min;
			public int? Max;
			/// <summary>
			/// With neither bound set, value is returned unchanged; otherwise value is scaled by
			/// the chosen percent. For example, 200 with Min 150 gives 300.
			/// </summary>
			public double Modify(double value)
			{
				if (Max == null && Min == null)
					return value;

				int newVal;
				// Both bounds give a random integer from Min up to but not including Max, seeded
				// by the current millisecond; one bound alone is used as is.
				if (Max != null && Min != null)
					newVal = new Random (DateTime.Now.Millisecond).Next(Min.Value, Max.Value);
				else
					newVal = Min.HasValue ? Min.Value : Max.Value;

				return value*(newVal/100.0);
			}
		}
	}
}
