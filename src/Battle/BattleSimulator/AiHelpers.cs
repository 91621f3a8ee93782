/*
 * Gives the PvP AI a short duel forecast and compares a skill's simulated damage with a plain
 * melee hit. simSteps prices each side's skill and melee hit once in simulation mode, then plays
 * alternating rounds in which each skill fires at most once. getSurviveTurns turns the signed
 * round count into survival and kill estimates.
 */
using System;
using System.Linq;

namespace Tornelia.Questland.Battle.BattleSimulator
{
  public class AiHelpers
  {
    public static void getSurviveTurns(Fighter me,
                                        Fighter enemy,
                                        int maxRounds,
                                        out int surviveTurns,
                                        out int toKillEnemy)
    {

      int rounds = simSteps(me, enemy, maxRounds);

      if (rounds >= 0)
        surviveTurns = maxRounds + 1;
      else
        surviveTurns = Math.Abs(rounds) - 1;

      if (rounds <= 0)
        toKillEnemy = 100;
      else
        toKillEnemy = rounds;
    }

    private static int simSteps(Fighter me, Fighter enemy, int inRounds)
    {
      ActiveSkill skill1 = me.getAnyDamageSkill(true);
      ActiveSkill skill2 = enemy.getAnyDamageSkill(true);

      long hp1 = me.getHP();
      long skillHit1 =
        skill1 != null
          ? skill1.executeSkill(me, enemy, true).hp_taken
          : 0;
      long meleeHit1 = ActiveSkillEffect.melee_hit(me, enemy, me.getDamage(), true).hp_taken;

      long hp2 = enemy.getHP();
      long skillHit2 =
        skill2 != null
          ? skill2.executeSkill(enemy, me, true).hp_taken
          : 0;
      long meleeHit2 = ActiveSkillEffect.melee_hit(enemy, me, enemy.getDamage(), true).hp_taken;

      // Caps the forecast at three rounds whatever the caller asks.
      inRounds = Math.Min(3, inRounds);
      for (int i = 1; i <= inRounds; i++)
      {
        if (skill1 != null && me.willSkillBeReadyIn(skill1, i - 1))
        {
          hp2 -= skillHit1;
          skill1 = null;
        }
        else
        {
          hp2 -= meleeHit1;
        }

        if (hp2 <= 0) return i;

        if (skill2 != null && enemy.willSkillBeReadyIn(skill2, i - 1))
        {
          hp1 -= skillHit2;
          skill2 = null;
        }
        else
        {
          hp1 -= meleeHit2;
        }

        if (hp1 <= 0) return -i;
      }

      return 0;
    }

    public static bool isMeleeStrongerThanMagic(ActiveSkill skl, Fighter me, Fighter enemy)
    {
      ActiveSkillResult asr = skl.executeSkill(me, enemy, true);
      return
        ActiveSkillEffect.melee_hit(me, enemy, me.getDamage(), true).hp_taken >
        asr.hp_taken;
    }

    public static bool isMagicStrongerThanMelee(ActiveSkill skl,
                                                 int byPercent,
                                                 Fighter me,
                                                 Fighter enemy)
    {
      ActiveSkillResult asr = skl.executeSkill(me, enemy, true);
      ActiveSkillResult asrMelee =
        ActiveSkillEffect.melee_hit(me, enemy, me.getDamage(), true);

      // Math.Max keeps the ratio finite when melee deals 0. Example: byPercent 15 with melee 100
      // needs more than 115.
      return asr.hp_taken > asrMelee.hp_taken &&
             asr.hp_taken / (double)Math.Max(1, asrMelee.hp_taken) >
             1 + byPercent / 100.0;
    }
  }
}
