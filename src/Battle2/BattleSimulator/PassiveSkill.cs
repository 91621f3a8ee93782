/*
 * Models passive skills as an effect, a trigger and the numbers that go with them, all read from
 * JSON, and classifies effects and triggers for the code that applies them. The enum member names
 * are the exact strings parseName accepts, so renaming one changes which data parses. The comparer
 * classes split effects by the fighter they land on and triggers by whether their buff runs out. A
 * PassiveSkill fixes its parsed values at construction but lets its id, owning fighter id and used
 * flag change later.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public enum PassiveSkillEffect
    {
        /// <summary>
        /// none is both the default value and the fallback for an effect name parse does not know.
        /// </summary>
        none,
        damage_per,
        defense_per,
        magic_per,
        dodge_per,
        heal_per,
        heal_val,
        add_ap,
        prolong_wait,
        revive_once_with_hp_per,
        melee_crit_chance_per,
        red_all_per,
        red_melee_per,
        red_magic_per,
        red_melee_crit_hit_per,
        hit_all_per,
        hit_melee_per,
        hit_magic_per,
        active_skills_value_per,
        debuff_aoe_damage_per,
        debuff_aoe_defense_per,
        debuff_aoe_magic_per
    }

    public enum PassiveSkillTrigger
    {
        /// <summary>
        /// none is the fallback for a trigger name parse does not know.
        /// </summary>
        none,
        persistent,
        hp_above_n_per,
        hp_below_n_per,
        before_n_turns,
        after_n_turns,
        every_n_turns,
        hit_melee,
        use_skill_heal,
        use_skill_damage,
        use_skill_aoe,
        enemy_killed
    }

    public static class PassiveSkillEffectComparer
    {
        /// <summary>
        /// Team-wide debuffs, which act on every fighter of the other team.
        /// </summary>
        public static bool isOtherAoeTarget(PassiveSkillEffect effect)
        {
            return effect == PassiveSkillEffect.debuff_aoe_damage_per
                || effect == PassiveSkillEffect.debuff_aoe_defense_per
                || effect == PassiveSkillEffect.debuff_aoe_magic_per;
        }

        /// <summary>
        /// Effects that land on the fighter that was hit rather than on the skill's owner.
        /// </summary>
        public static bool isOtherSingleTarget(PassiveSkillEffect effect)
        {
            return effect == PassiveSkillEffect.prolong_wait;
        }
    }

    public static class PassiveSkillTriggerComparer
    {
        /// <summary>
        /// Buffs of these triggers never run out; the fighter removes them itself.
        /// </summary>
        public static bool isPersistent(PassiveSkillTrigger trigger)
        {
            return trigger == PassiveSkillTrigger.persistent
                || trigger == PassiveSkillTrigger.hp_above_n_per
                || trigger == PassiveSkillTrigger.hp_below_n_per
                || trigger == PassiveSkillTrigger.before_n_turns;
        }
    }

    public class PassiveSkill
    {
        private int id;
        /// <summary>
        /// Stays zero until setFighterId runs, because the constructor does not set it.
        /// </summary>
        private int fighterId;
        /// <summary>
        /// Starts false and changes only through setWasUsed.
        /// </summary>
        private bool wasUsed;
        private readonly PassiveSkillEffect effect;
        private readonly PassiveSkillTrigger trigger;
        private readonly int triggerParam;
        private readonly int value;
        private readonly int duration;
        private readonly int chance;

        public PassiveSkill(int id, PassiveSkillEffect effect, PassiveSkillTrigger trigger, int triggerParam, int value, int duration, int chance)
        {
            this.id = id;
            this.effect = effect;
            this.trigger = trigger;
            this.triggerParam = triggerParam;
            this.value = value;
            this.duration = duration;
            this.chance = chance;
        }

        /// <summary>
        /// Every key must be present in each entry; a missing key throws. Unknown effect and
        /// trigger names map to none.
        /// </summary>
        public static List<PassiveSkill> parse(List<object> json)
        {
            List<PassiveSkill> list = new List<PassiveSkill>();
            // The cast to a dictionary makes an entry that is not a JSON object throw
            // InvalidCastException; an empty array yields an empty list.
            foreach (Dictionary<string, object> item in json)
            {
                // JsonParser hands numbers over as raw text, which int.Parse reads, so "val": 20
                // gives 20 but 20.5 throws FormatException; a JSON null makes ToString throw
                // NullReferenceException.
                list.Add(new PassiveSkill(
                    int.Parse(item["id"].ToString()),
                    parseName(item["eff"].ToString(), PassiveSkillEffect.none),
                    parseName(item["trig"].ToString(), PassiveSkillTrigger.none),
                    int.Parse(item["trig_param"].ToString()),
                    int.Parse(item["val"].ToString()),
                    int.Parse(item["dur"].ToString()),
                    int.Parse(item["chance"].ToString())));
            }
            return list;
        }

        /// <summary>
        /// Enum.IsDefined on a string compares member names exactly and with case, so
        /// "every_n_turns" parses while "Every_N_Turns" or "6" fall back to the unknown value
        /// without throwing.
        /// </summary>
        private static T parseName<T>(string name, T unknown) where T : struct, Enum
        {
            return Enum.IsDefined(typeof(T), name) ? Enum.Parse<T>(name) : unknown;
        }

        public int getId()
        {
            return this.id;
        }
        /// <summary>
        /// Overwrites the constructor's id; none of the other parsed values can be changed.
        /// </summary>
        public void setId(int id)
        {
            this.id = id;
        }
        public int getFighterId()
        {
            return this.fighterId;
        }
        public void setFighterId(int fighterId)
        {
            this.fighterId = fighterId;
        }
        public bool getWasUsed()
        {
            return this.wasUsed;
        }
        public void setWasUsed(bool wasUsed)
        {
            this.wasUsed = wasUsed;
        }
        public PassiveSkillTrigger getTrigger()
        {
            return this.trigger;
        }
        public int getTriggerParam()
        {
            return this.triggerParam;
        }
        public PassiveSkillEffect getEffect()
        {
            return this.effect;
        }
        public int getValue()
        {
            return this.value;
        }
        public int getDuration()
        {
            return this.duration;
        }
        public int getChance()
        {
            return this.chance;
        }
    }
}
