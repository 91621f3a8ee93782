/*
 * Holds one fighter's active skill: its cooldown counter, its current value and how that value
 * grows. It runs the skill by handing it to the matching ActiveSkillEffect method. Skills are
 * built from parsed JSON by parse, counted up with doCooldown, checked with isReady and restarted
 * with startCooldown after use. getSkillValue turns a value of zero or below into one taken from
 * the fighter, and executeSkill passes that value on. After a real use executeSkill adds
 * value_growth, so value drifts from value0 until resetValue is called.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public class ActiveSkill
    {
        readonly int id;
        readonly ActiveSkillEffect.Enum active_skill_effect;
        readonly bool works_on_dead;
        readonly double magic_multiplier;
        /// <summary>
        /// Mutable copy of the skill value; value0 keeps the constructor value for resetValue, and
        /// setSkillValue overwrites this one.
        /// </summary>
        long value;
        readonly int value0, value_growth;
        readonly BattleTarget.Enum target;
        readonly int cooldown0;
        /// <summary>
        /// Counts up toward cooldown0, and the skill is ready once it reaches cooldown0.
        /// </summary>
        int cooldown;
        readonly int action_points;
        readonly bool is_disabled;

        public ActiveSkill(int id, int cooldown, int cooldown0, int action_points, BattleTarget.Enum target, ActiveSkillEffect.Enum activeSkillEffect, double magic_multiplier, int value, int value_growth, bool work_on_dead, bool disabled = false)
        {
            this.id = id;
            this.cooldown = cooldown;
            this.cooldown0 = cooldown0;
            this.action_points = action_points;
            this.target = target;
            this.active_skill_effect = activeSkillEffect;
            this.magic_multiplier = magic_multiplier;
            this.value = value;
            this.value0 = value;
            this.value_growth = value_growth;
            this.works_on_dead = work_on_dead;
            this.is_disabled = disabled;
        }

        /// <summary>
        /// Each list item must be a dictionary holding all eleven keys. A missing key throws from
        /// the dictionary indexer, and an unparsable number throws from Parse. The two flags are
        /// true only for the exact string "1".
        /// </summary>
        public static List<ActiveSkill> parse(List<object> json)
        {
            List<ActiveSkill> result = new List<ActiveSkill>();
            foreach (Dictionary<string, object> j in json)
                result.Add(new ActiveSkill(int.Parse(j["id"].ToString()), int.Parse(j["cd"].ToString()), int.Parse(j["cd0"].ToString()), int.Parse(j["ap"].ToString()), BattleTarget.parse(j["dst"].ToString()), ActiveSkillEffect.parse(j["eff"].ToString()), double.Parse(j["mmul"].ToString()), int.Parse(j["val"].ToString()), int.Parse(j["grow"].ToString()), j["on_dead"].ToString() == "1", j["disabled"].ToString() == "1"));
            return result;
        }

        public int getID()
        {
            return id;
        }

        public int getReqAP()
        {
            return action_points;
        }

        public int getCooldown()
        {
            return cooldown;
        }

        public int getCooldown0()
        {
            return cooldown0;
        }

        public BattleTarget.Enum getSkillTarget()
        {
            return target;
        }

        public bool isEnabled()
        {
            return !is_disabled;
        }

        public bool isHealSkill()
        {
            return ActiveSkillEffect.Enum.heal == active_skill_effect;
        }

        public bool isReady()
        {
            return this.cooldown >= cooldown0;
        }

        /// <summary>
        /// Example: with cooldown0 3, startCooldown() sets -1, so this returns 4. After three
        /// doCooldown calls it returns 1, and isReady stays false until the fourth call.
        /// </summary>
        public int getTurnsToReady()
        {
            return Math.Max(0, cooldown0 - cooldown);
        }

        public bool worksOnAlive()
        {
            return !works_on_dead;
        }

        public void setSkillValue(int val)
        {
            value = val;
        }

        /// <summary>
        /// A value of zero or below means "derive from the fighter". Melee uses the fighter's
        /// damage; magic and heal use the fighter's magic times magic_multiplier.
        /// forcedActiveSkillEffect lets a caller price a skill as another effect.
        /// </summary>
        public long getSkillValue(Fighter fighter, ActiveSkillEffect.Enum forcedActiveSkillEffect = ActiveSkillEffect.Enum.none)
        {
            // Example: a magic_hit skill with value 0, fighter magic 200 and magic_multiplier 1.5
            // yields Round(300) = 300. Stun, ressurection and leach_heal_per fall to the default
            // and return value as stored.
            switch (forcedActiveSkillEffect == ActiveSkillEffect.Enum.none ? this.active_skill_effect : forcedActiveSkillEffect)
            {
                default:
                    return value;

                case ActiveSkillEffect.Enum.melee_hit:
                    if (value <= 0)
                        return fighter.getDamage();
                    return value;

                case ActiveSkillEffect.Enum.magic_hit:
                    if (value <= 0)
                        return GMath.Round(fighter.getMagic(false) * magic_multiplier);
                    return value;

                case ActiveSkillEffect.Enum.heal:
                    if (value <= 0)
                        return GMath.Round(fighter.getMagic(false) * magic_multiplier);
                    return value;
            }
        }

        /// <summary>
        /// The default of -1 gives one more turn before readiness than passing false, since
        /// doCooldown counts up from here.
        /// </summary>
        public void startCooldown(bool minus_one = true)
        {
            this.cooldown = minus_one ? -1 : 0;
        }

        public void resetCooldown()
        {
            this.cooldown = cooldown0;
        }

        public void resetValue()
        {
            value = value0;
        }

        /// <summary>
        /// Stops at cooldown0, so further calls on a ready skill leave it ready without
        /// overshooting.
        /// </summary>
        public void doCooldown()
        {
            if (this.cooldown < cooldown0)
                this.cooldown++;
        }

        /// <summary>
        /// Applies the effect and then grows value. A simulation-only call changes no fighter and
        /// doesn't grow value, except that revive always acts.
        /// </summary>
        public ActiveSkillResult executeSkill(Fighter srcFighter, Fighter dstFighter, bool simulationOnly = false)
        {
            ActiveSkillResult result = null;
            switch (active_skill_effect)
            {
                case ActiveSkillEffect.Enum.melee_hit:
                    result = ActiveSkillEffect.melee_hit(srcFighter, dstFighter, getSkillValue(srcFighter), simulationOnly);
                    break;
                case ActiveSkillEffect.Enum.magic_hit:
                    result = ActiveSkillEffect.magic_hit(srcFighter, dstFighter, getSkillValue(srcFighter), target, simulationOnly);
                    break;
                case ActiveSkillEffect.Enum.heal:
                    result = ActiveSkillEffect.heal(srcFighter, dstFighter, getSkillValue(srcFighter), simulationOnly);
                    break;
                case ActiveSkillEffect.Enum.stun:
                    // For stun the stored value is the number of turns passed to prolongWait.
                    result = ActiveSkillEffect.stun(dstFighter, (int)value, simulationOnly);
                    break;
                case ActiveSkillEffect.Enum.ressurection:
                    // Revive takes no simulationOnly flag and does not use the skill value.
                    result = ActiveSkillEffect.ressurection(dstFighter);
                    break;
                case ActiveSkillEffect.Enum.leach_heal_per:
                    // Hits with the source's plain damage and uses the stored value as the percent
                    // of HP taken that comes back as healing.
                    result = ActiveSkillEffect.leach_heal_per(srcFighter, dstFighter, 
                        srcFighter.getDamage(),
                        (int)value, simulationOnly);
                    break;
                default:
                    // Reached for Enum.none, which parse never produces but the constructor
                    // accepts.
                    throw new ArgumentOutOfRangeException();
             }
            // Runs after every real use of an effect, including stun, where the stun length grows
            // each time.
            if (!simulationOnly)
                value += value_growth;
            return result;
 
        }
    }
}
