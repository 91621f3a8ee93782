/*
 * Models a fighter's active skill, with a cooldown counter and a value that grows, together with
 * the effect routines that apply it. parse builds skills from decoded JSON. A battle ticks
 * doCooldown, checks isReady and calls executeSkill, which picks the ActiveSkillEffect routine for
 * the skill's effect and passes it the value from getSkillValue. Each routine returns an
 * ActiveSkillResult; with simulationOnly set, it leaves HP and wait untouched so the AI can price
 * a move first. resetValue and resetCooldown restore the starting state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tornelia.Questland.Battle.BattleSimulator
{
  public class ActiveSkill
  {
    private readonly int id;
    /// <summary>
    /// Cooldown target: the skill is ready once the counter reaches this number.
    /// </summary>
    private readonly int cooldown0;
    private readonly int action_points;
    private readonly BattleTarget.Enum target;
    private readonly ActiveSkillEffect.Enum active_skill_effect;
    private readonly bool works_on_dead;
    /// <summary>
    /// Scales the caster's magic when a magic or heal skill has no stored value.
    /// </summary>
    private readonly double magic_multiplier;
    private readonly bool is_disabled;
    /// <summary>
    /// Value as constructed; resetValue returns to it, undoing all growth.
    /// </summary>
    private readonly long value0;
    private readonly long value_growth;

    /// <summary>
    /// Live value; grows by value_growth after every real execution and can be replaced by
    /// setSkillValue.
    /// </summary>
    private long value;
    /// <summary>
    /// Counter that climbs toward cooldown0; startCooldown sets it to -1 or 0.
    /// </summary>
    private int cooldown;

    /// <summary>
    /// The cooldown argument seeds the live counter, while cooldown0 is the fixed target; value
    /// seeds both the live value and value0.
    /// </summary>
    public ActiveSkill(int id,
                       int cooldown,
                       int cooldown0,
                       int action_points,
                       BattleTarget.Enum target,
                       ActiveSkillEffect.Enum activeSkillEffect,
                       double magic_multiplier,
                       long value,
                       long value_growth,
                       bool work_on_dead,
                       bool disabled = false)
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
      is_disabled = disabled;
    }

    /// <summary>
    /// Each element must be a Dictionary&lt;string, object&gt; holding all eleven keys: a missing
    /// key throws KeyNotFoundException and an unparsable number throws FormatException. on_dead and
    /// disabled are true only for the string "1".
    /// </summary>
    public static List<ActiveSkill> parse(List<object> json)
    {
      List<ActiveSkill> list = new List<ActiveSkill>();

      foreach (Dictionary<string, object> item in json)
        list.Add(new ActiveSkill(
                   int.Parse(item["id"].ToString()),
                   int.Parse(item["cd"].ToString()),
                   int.Parse(item["cd0"].ToString()),
                   int.Parse(item["ap"].ToString()),
                   BattleTarget.parse(item["dst"].ToString()),
                   ActiveSkillEffect.parse(item["eff"].ToString()),
                   double.Parse(item["mmul"].ToString()),
                   long.Parse(item["val"].ToString()),
                   long.Parse(item["grow"].ToString()),
                   item["on_dead"].ToString() == "1",
                   item["disabled"].ToString() == "1"));

      return list;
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
      return active_skill_effect == ActiveSkillEffect.Enum.heal;
    }

    public bool isReady()
    {
      // Example: with cooldown0 3, a counter of 3 or more is ready.
      return cooldown >= cooldown0;
    }

    public int getTurnsToReady()
    {
      // Example: counter -1 and cooldown0 3 give 4 turns; a ready skill gives 0.
      return Math.Max(0, cooldown0 - cooldown);
    }

    public bool worksOnAlive()
    {
      return !works_on_dead;
    }

    /// <summary>
    /// Holds until the next growth or resetValue; zero or less makes getSkillValue derive hit and
    /// heal values from the fighter again.
    /// </summary>
    public void setSkillValue(int val)
    {
      value = val;
    }

    /// <summary>
    /// A stored value above zero always wins; zero or less means the value is derived from the
    /// fighter. Example: magic 200 and magic_multiplier 1.5 give 300. A forced effect prices the
    /// skill as that effect instead.
    /// </summary>
    public long getSkillValue(
      Fighter fighter,
      ActiveSkillEffect.Enum forcedActiveSkillEffect =
        ActiveSkillEffect.Enum.none)
    {
      switch (forcedActiveSkillEffect == ActiveSkillEffect.Enum.none
                ? active_skill_effect
                : forcedActiveSkillEffect)
      {
        case ActiveSkillEffect.Enum.melee_hit:
          if (value <= 0)
            return fighter.getDamage();
          return value;

        case ActiveSkillEffect.Enum.magic_hit:
          if (value <= 0)
            return GMath.Round(fighter.getMagic() * magic_multiplier);
          return value;

        case ActiveSkillEffect.Enum.heal:
          if (value <= 0)
            return GMath.Round(fighter.getMagic() * magic_multiplier);
          return value;

        default:
          return value;
      }
    }

    /// <summary>
    /// From -1 the skill needs cooldown0 + 1 calls to doCooldown; from 0 it needs cooldown0.
    /// Example: cooldown0 2 goes -1, 0, 1, 2.
    /// </summary>
    public void startCooldown(bool minus_one = true)
    {
      cooldown = minus_one ? -1 : 0;
    }

    public void resetCooldown()
    {
      cooldown = cooldown0;
    }

    public void resetValue()
    {
      value = value0;
    }

    /// <summary>
    /// Stops at cooldown0, so extra ticks on a ready skill don't build up.
    /// </summary>
    public void doCooldown()
    {
      if (cooldown < cooldown0)
        cooldown++;
    }

    /// <summary>
    /// With simulationOnly true, no effect but revive changes a fighter or the random sequence, and
    /// the skill value doesn't grow. Revive ignores the flag and always acts.
    /// </summary>
    public ActiveSkillResult executeSkill(Fighter srcFighter,
                                           Fighter dstFighter,
                                           bool simulationOnly = false)
    {
        ActiveSkillResult asr;

        // Uses the skill's own effect; only getSkillValue lets a caller force another one.
        switch (active_skill_effect)
        {
            case ActiveSkillEffect.Enum.melee_hit:
                asr = ActiveSkillEffect.melee_hit(
                    srcFighter, dstFighter,
                    getSkillValue(srcFighter),
                    simulationOnly);
                break;

            case ActiveSkillEffect.Enum.magic_hit:
                asr = ActiveSkillEffect.magic_hit(
                    srcFighter, dstFighter,
                    getSkillValue(srcFighter),
                    target,
                    simulationOnly);
                break;

            case ActiveSkillEffect.Enum.heal:
                asr = ActiveSkillEffect.heal(
                    srcFighter, dstFighter,
                    getSkillValue(srcFighter),
                    simulationOnly);
                break;

            // The live value is the stun length, truncated to int.
            case ActiveSkillEffect.Enum.stun:
                asr = ActiveSkillEffect.stun(dstFighter, (int)value, simulationOnly);
                break;

            // Takes no simulation flag, so the target is always reset.
            case ActiveSkillEffect.Enum.ressurection:
                asr = ActiveSkillEffect.ressurection(dstFighter);
                break;

            // The hit uses the caster's plain damage, not getSkillValue; the live value is the
            // percent of dealt HP returned to the caster.
            case ActiveSkillEffect.Enum.leach_heal_per:
                asr = ActiveSkillEffect.leach_heal_per(
                    srcFighter, dstFighter,
                    srcFighter.getDamage(),
                    (int)value,
                    simulationOnly);
                break;

            default:
                // Reached for none, which this switch has no case for.
                throw new ArgumentOutOfRangeException();
        }

        // Growth is applied after a real use of the effect, so the first use gets the base value.
        if (!simulationOnly)
          value += value_growth;
        return asr;
    }
  }

  /// <summary>
  /// Effect routines: each reads fighters, optionally changes HP or wait, and reports the outcome.
  /// </summary>
  public static class ActiveSkillEffect
  {
    public enum Enum : int
    {
      none = 0,
      melee_hit,
      magic_hit,
      heal,
      stun,
      ressurection,
      leach_heal_per
    }

    /// <summary>
    /// Unknown strings, including "none", map to melee_hit.
    /// </summary>
    public static Enum parse(string s)
    {
      if (s == "melee_hit")
        return Enum.melee_hit;
      else if (s == "magic_hit")
        return Enum.magic_hit;
      else if (s == "heal")
        return Enum.heal;
      else if (s == "stun")
        return Enum.stun;
      else if (s == "ressurection")
        return Enum.ressurection;
      else if (s == "leach_heal_per")
        return Enum.leach_heal_per;

      return Enum.melee_hit;
    }

    /// <summary>
    /// Order of steps: subtract defence, apply the defender's percent reductions, clamp at zero,
    /// apply the attacker's hit bonuses, crit and its reduction, dodge, then the ticket multiplier.
    /// Example: value 100, defence 30, 10 percent reduction, no bonus: 70 becomes 63; a crit value
    /// of 2 makes 126.
    /// </summary>
    public static ActiveSkillResult melee_hit(Fighter attacker,
                                               Fighter defender,
                                               long value,
                                               bool simulationOnly = false)
    {
      BattleSimulator battle = attacker.getBattle();

      // Storing the seed before any chance roll and restoring it afterwards keeps simulated crit
      // and dodge rolls out of the real battle's sequence.
      if (simulationOnly)
        battle.storeSeed();

      bool was_crit = false;
      bool was_dodge = false;

      // Only player attackers roll crits.
      if (attacker.isPlayer())
        was_crit =
          attacker.chancePercent(attacker.getCritChance() +
                                 attacker.getPassiveModifier(
                                   PassiveSkillEffect.melee_crit_chance_per));

      long damage_no_defence = value;

      long hit_for = GMath.Round(value - defender.getDefence());

      int red_per = 0;
      red_per += defender.getPassiveModifier(PassiveSkillEffect.red_all_per);
      red_per += defender.getPassiveModifier(PassiveSkillEffect.red_melee_per);
      if (red_per != 0)
        hit_for = GMath.Round(hit_for * (1.0 - red_per / 100.0));

      // Clamping before the bonuses keeps a negative hit from being scaled.
      if (hit_for < 0)
        hit_for = 0;

      int hit_per = 0;
      hit_per += attacker.getPassiveModifier(PassiveSkillEffect.hit_all_per);
      hit_per += attacker.getPassiveModifier(PassiveSkillEffect.hit_melee_per);
      if (hit_per != 0)
        hit_for = GMath.Floor(hit_for * (1.0 + hit_per / 100.0));

      if (was_crit)
      {
        hit_for = GMath.Floor(hit_for * attacker.getCritValue());

        int crit_red_per = defender.getPassiveModifier(PassiveSkillEffect.red_melee_crit_hit_per);
        if (crit_red_per != 0)
          hit_for = GMath.Round(hit_for * (1.0 - crit_red_per / 100.0));
      }

      // A dodge zeroes the hit but leaves was_crit as rolled.
      if (defender.chancePercent(defender.getDodge()))
      {
        hit_for = 0;
        was_dodge = true;
      }

      double ticket = attacker.getTicketMultiplier();
      if(ticket > 1)
        hit_for = GMath.Floor(hit_for * ticket);

      if (simulationOnly)
        battle.restoreSeed();
      else
        defender.takeHP(hit_for);

      // When a crit or bonus lifts the hit above the incoming value, the reported raw damage
      // becomes hit plus defence. Example: value 100, defence 30, a crit turning 70 into 140
      // reports 170.
      if (damage_no_defence < hit_for)
        damage_no_defence =
          hit_for + defender.getDefence();

      // Argument order is damage, full_defence, hp_taken, unlike the field order.
      return new ActiveSkillResult(damage_no_defence,
                                   defender.getDefence(),
                                   hit_for,
                                   was_crit,
                                   was_dodge,
                                   0,
                                   false,
                                   0);
    }

    /// <summary>
    /// Like melee_hit without crit or dodge; defence is the defender's magic scaled by
    /// percent_magic_reduction, and active_skills_value_per joins the attacker's bonuses. Example:
    /// magic 50 at 20 percent gives defence 10, so 100 becomes 90.
    /// </summary>
    public static ActiveSkillResult magic_hit(
      Fighter attacker,
      Fighter defender,
      long value,
      BattleTarget.Enum target,
      bool simulationOnly = false)
    {
      BattleSimulator battle = attacker.getBattle();

      if (simulationOnly)
        battle.storeSeed();

      long dmg = value;
      long damage_no_defence = dmg;

      long defence = 0;
      // At zero or below, magic hits ignore defence.
      if (BattleSimulatorParams.percent_magic_reduction > 0)
      {
        defence =
          GMath.Round(
            defender.getMagic() *
            (BattleSimulatorParams.percent_magic_reduction / 100.0));
        dmg -= defence;
      }

      int red_per = 0;
      red_per += defender.getPassiveModifier(PassiveSkillEffect.red_all_per);
      red_per += defender.getPassiveModifier(PassiveSkillEffect.red_magic_per);
      if (red_per != 0)
        dmg = GMath.Round(dmg * (1.0 - red_per / 100.0));

      if (dmg < 0)
        dmg = 0;

      int hit_per = 0;
      hit_per += attacker.getPassiveModifier(PassiveSkillEffect.active_skills_value_per);
      hit_per += attacker.getPassiveModifier(PassiveSkillEffect.hit_all_per);
      hit_per += attacker.getPassiveModifier(PassiveSkillEffect.hit_magic_per);
      if (hit_per != 0)
        dmg = GMath.Round(dmg * (1.0 + hit_per / 100.0));

      double ticket = attacker.getTicketMultiplier();
      if (ticket > 1)
        dmg = GMath.Floor(dmg * ticket);

      if (simulationOnly)
        battle.restoreSeed();
      else
        defender.takeHP(dmg);

      if (damage_no_defence < dmg)
        damage_no_defence =
          dmg + defence;

      // full_defence reports the defender's whole magic, not the scaled amount subtracted.
      return new ActiveSkillResult(damage_no_defence,
                                   defender.getMagic(),
                                   dmg,
                                   false,
                                   false,
                                   0,
                                   false,
                                   0);
    }

    /// <summary>
    /// Only active_skills_value_per scales the heal. Example: value 200 with a 10 percent modifier
    /// heals 220.
    /// </summary>
    public static ActiveSkillResult heal(Fighter caster,
                                          Fighter friend,
                                          long value,
                                          bool simulationOnly = false)
    {
      BattleSimulator battle = caster.getBattle();

      if (simulationOnly)
        battle.storeSeed();

      long heal_value =
        GMath.Round(value *
                    (1.0 +
                     caster.getPassiveModifier(
                       PassiveSkillEffect.active_skills_value_per) /
                     100.0));

      if (simulationOnly)
        battle.restoreSeed();
      else
        friend.addHP(heal_value);

      // hp_taken is negative for a heal; callers read the amount as -hp_taken.
      return new ActiveSkillResult(0, 0, -heal_value, false, false, 0, false, 0);
    }

    /// <summary>
    /// value is the number of turns passed to prolongWait and is echoed as stunned_on.
    /// </summary>
    public static ActiveSkillResult stun(Fighter defender, int value, bool simulationOnly = false)
    {
      if (!simulationOnly)
        defender.prolongWait(value);
      return new ActiveSkillResult(0, 0, 0, false, false, value, false, 0);
    }

    public static ActiveSkillResult ressurection(Fighter friend)
    {
      friend.resetFighter(false);
      return new ActiveSkillResult(0, 0, 0, false, false, 0, true, 0);
    }

    /// <summary>
    /// Runs melee_hit with the same flag, then heals the attacker by perHeal percent of the HP
    /// actually dealt, so a dodged hit heals nothing. Example: a 70 HP hit at 50 percent heals 35.
    /// </summary>
    public static ActiveSkillResult leach_heal_per(Fighter attacker,
                                                    Fighter defender,
                                                    long damage,
                                                    int perHeal,
                                                    bool simulationOnly = false)
    {
      ActiveSkillResult asr = melee_hit(attacker, defender, damage, simulationOnly);
      long leachHeal = GMath.Round(asr.hp_taken * perHeal / 100.0);
      if (!simulationOnly)
        attacker.addHP(leachHeal);
      asr.leach_heal = leachHeal;

      return asr;
    }
  }

  /// <summary>
  /// Outcome of one skill use, read by the battle and by the AI helpers.
  /// </summary>
  public class ActiveSkillResult
  {
    public readonly long damage;
    public readonly long hp_taken;
    public readonly long full_defence;
    public readonly bool was_crit;
    public readonly bool was_dodge;
    public readonly int stunned_on;
    public readonly bool was_ressurection;

    /// <summary>
    /// Writable so leach_heal_per can fill it after melee_hit builds the result.
    /// </summary>
    public long leach_heal;

    public ActiveSkillResult(long damage,
                              long full_defence,
                              long hp_taken,
                              bool was_crit,
                              bool was_dodge,
                              int stunned_on,
                              bool was_ressurection,
                              long leach_heal)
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
