/*
 * Maps AI names to FighterAI values and holds three turn deciders. Each returns a skill ID, with 0
 * meaning a plain attack, and a target position, which is 0 alongside a heal or when no defender
 * lives. The deciders read the attacker's hit-point percent, action points and skills; the PvP one
 * also runs AiHelpers forecasts.
 */
using System.Collections.Generic;
using Tornelia.Questland.Battle.SkillJsonParser;

namespace Tornelia.Questland.Battle.BattleSimulator
{
  public static class FighterAIParser
  {
    /// <summary>
    /// Unknown names fall back to mob_campaign.
    /// </summary>
    public static FighterAI parse(string s)
    {
      switch (s)
      {
        case "mob_boss":
          return FighterAI.mob_boss;
        case "mob_boss_battle_event_warrior":
          return FighterAI.mob_boss_battle_event_warrior;
        case "mob_boss_battle_event_mage":
          return FighterAI.mob_boss_battle_event_mage;
        case "mob_campaign":
          return FighterAI.mob_campaign;
        case "mob_campaign_boss":
          return FighterAI.mob_campaign_boss;
        case "player_attacker":
          return FighterAI.player_attacker;
        case "player_defender":
          return FighterAI.player_defender;
        case "player_campaign":
          return FighterAI.player_campaign;
        case "player_event_boss":
          return FighterAI.player_event_boss;
        default: return FighterAI.mob_campaign;
      }
    }
  }

  public class PlayerMobsWaveAI
  {
    /// <summary>
    /// Checks run in a fixed order and the first that fits wins: heal at 10 percent HP or less,
    /// area skill on an untouched trio at exactly 10 AP, area skill at 14 AP or more against two or
    /// more foes, a single-target skill, heal at 33 percent or less, then a plain attack.
    /// </summary>
    public static void getTarget(Fighter att,
                                 List<Fighter> allDefenders,
                                 out int outSkillID,
                                 out int outTargetPos)
    {
      List<Fighter> defenders = new List<Fighter>();
      foreach (var d in allDefenders)
        if (d.isAlive())
          defenders.Add(d);

      int defenderCount = defenders.Count;

      if (defenderCount == 0)
      {
        outSkillID = 0;
        outTargetPos = 0;
        return;
      }

      Fighter target = null;

      if (att.getHpp() <= 10)
      {
        ActiveSkill skillHeal = att.getAnyHealSkill();
        if (skillHeal != null)
        {
          outSkillID = skillHeal.getID();
          outTargetPos = 0;
          return;
        }
      }

      // The trio case needs full HP on the attacker and on all three living defenders.
      if (att.getAP() == 10 && 
          att.getHpp() == 100 && 
          defenderCount == 3)
      {
        int hpps100 = 0;
        foreach (Fighter def in defenders)
          hpps100 += def.getHpp() == 100 ? 1 : 0;

        if (hpps100 == 3)
        {
          ActiveSkill aoeSkill = att.getAnyDamageAllSkill();
          if (aoeSkill != null)
          {
            outSkillID = aoeSkill.getID();
            outTargetPos = 1;
            return;
          }
        }
      }

      if (att.getAP() >= 14 && defenderCount >= 2)
      {
        ActiveSkill aoeSkill = att.getAnyDamageAllSkill();
        if (aoeSkill != null)
        {
          outSkillID = aoeSkill.getID();
          outTargetPos = 1;
          return;
        }
      }

      // Skill target order: a defender in full defence, else one with wait0 of 1, else the
      // lowest-HP non-boss while a boss lives, else the first living defender.
      ActiveSkill skill = att.getAnyDamageSkill();
      if (skill != null)
      {
        Fighter selectedFullDefence = null;

        foreach (Fighter def in defenders)
        {
          if (def.isAlive() && def.isFullDefence(att))
          {
            target = selectedFullDefence = def;
            break;
          }
        }

        if (target == null)
        {
          foreach (Fighter def in defenders)
          {
            if (def.getWait0() == 1)
            {
              target = def;
              break;
            }
          }
        }
        
        {
          // Set only by the boss scan below, so it stays false when an earlier pass already chose
          // the target.
          bool bossExists = false;

          if (target == null)
          {
            bool hasBoss = false;
            Fighter lowestHp = null;

            foreach (Fighter def in defenders)
            {
              if (def.isWaveBoss())
              {
                hasBoss = true;
                bossExists = true;
              }
              else if (lowestHp != null)
              {
                if (def.getHP() < lowestHp.getHP())
                  lowestHp = def;
              }
              else
                lowestHp = def;
            }

            if (hasBoss && lowestHp != null)
              target = lowestHp;
          }

          if (target == null)
          {
            foreach (Fighter def in defenders)
            {
              target = def;
              break;
            }
          }

          // Without a boss and below 12 AP, the skill is held unless AP is at least 8 and the
          // target is at full HP. Example: AP 10 keeps a target at 100 percent and drops one at
          // 80; AP 6 drops either.
          if(target != null && !bossExists && att.getAP()<12)
          {
            if (att.getAP() < 8 || target.getHpp() < 100)
            {
              target = null;
            }
          }

          // Avoids spending the skill on a weak target: below 20 percent with a boss alive, 50
          // percent otherwise; full-defence targets are exempt.
          if (target != null && !target.isFullDefence(att))
          {
            if (target.getHpp() < (bossExists ? 20 : 50))
            {
              target = null;
            }
          }

          // A full-defence defender is restored even after the AP check dropped it, so such a
          // defender always draws the skill.
          if (target == null && selectedFullDefence != null)
            target = selectedFullDefence;


          if (target != null)
          {
            outSkillID = skill.getID();
            outTargetPos = target.getPosition();
            return;
          }
        }
      }

      if (att.getHpp() <= 33)
      {
        ActiveSkill skillHeal = att.getAnyHealSkill();
        if (skillHeal != null)
        {
          outSkillID = skillHeal.getID();
          outTargetPos = 0;
          return;
        }
      }

      // Plain attack target: the first wait0-1 defender not in full defence, else the lowest-HP
      // one not in full defence, else the last defender.
      foreach (Fighter def in defenders)
      {
        if (def.getWait0() == 1 &&
            !def.isFullDefence(att))
        {
          target = def;
          break;
        }
      }

      if (target == null)
        foreach (Fighter def in defenders)
        {
          if (target == null &&
              !def.isFullDefence(att))
          {
            target = def;
          }
          else if (target != null &&
                   def.getHP() < target.getHP() &&
                   !def.isFullDefence(att))
          {
            target = def;
          }
        }

      // Runs only when every living defender is in full defence; the loop leaves the last one.
      if (target == null)
        foreach (Fighter def in defenders)
        {
          target = def;
        }

      if (target != null)
      {
        outSkillID = 0;
        outTargetPos = target.getPosition();
        return;
      }
      
      outSkillID = 0;
      outTargetPos = 0;
    }
  }

  public class PvpAI
  {
    public static void getTarget(Fighter att,
                                 List<Fighter> defenders,
                                 out int outSkillID,
                                 out int outTargetPos)
    {
      getTargetAIver2(att, defenders, out outSkillID, out outTargetPos);
    }


    /// <summary>
    /// Always targets the first living defender; only the choice of skill varies.
    /// </summary>
    private static void getTargetAIver2(Fighter att,
                                        List<Fighter> defenders,
                                        out int outSkillID,
                                        out int outTargetPos)
    {
      Fighter selectedFighter = null;

      foreach (Fighter dff in defenders)
      {
        if (dff.isAlive())
        {
          selectedFighter = dff;
          break;
        }
      }

      if (selectedFighter == null)
      {
        outSkillID = 0;
        outTargetPos = 0;
        return;
      }

      if (att.getHpp() <= 45)
      {
        ActiveSkill skillHeal = att.getAnyHealSkill();
        // The while is a breakable block: every path breaks or returns, so it runs at most once.
        // The heal is skipped when the enemy dies within three forecast rounds or a revive
        // remains.
        while (skillHeal != null)
        {
          int surviveT, toKillEnemy;
          AiHelpers.getSurviveTurns(att, selectedFighter, 3, out surviveT, out toKillEnemy);

          if (toKillEnemy <= 3 || att.getUnusedReviveHpp() > 0)
            break;

          if (surviveT < 2)
          {
            outSkillID = skillHeal.getID();
            outTargetPos = 0;
            return;
          }

          // Reached only with surviveT of 2 or more, so any magic debuff skips the heal here.
          if (att.isMagicDebuf() && surviveT >= 2)
            break;

          int healEffThreshold =
            att.getThresholdIfHpBelowPerEffect(5);
          // With a threshold and three or more safe turns, the heal is simulated and dropped if it
          // would lift the attacker above the threshold. Example: threshold 50 and a heal from 30
          // to 55 percent skips it; to 45 it heals.
          if (healEffThreshold > 0 && surviveT >= 3)
          {
            var asr = skillHeal.executeSkill(att, selectedFighter, true);
            long dmgD = -asr.hp_taken;
            long newHpp = att.getHppForHp(att.getHP() + dmgD);

            if (newHpp > healEffThreshold)
              break;
          }

          outSkillID = skillHeal.getID();
          outTargetPos = 0;
          return;
        }
      }

      ActiveSkill damageSkill = att.getAnyDamageSkill();

      // Also runs at most once; the skill is used unless melee deals strictly more, a melee or
      // damage bonus is active, or willHavePassiveSkillInTurns reports a magic bonus.
      while (damageSkill != null)
      {
        if (AiHelpers.isMeleeStrongerThanMagic(damageSkill, att, selectedFighter) ||
            (att.getPassiveModifier(PassiveSkillEffect.hit_melee_per) > 0 ||
            att.getPassiveModifier(PassiveSkillEffect.damage_per) > 0) ||
            att.willHavePassiveSkillInTurns(PassiveSkillEffect.hit_magic_per) ||
            att.willHavePassiveSkillInTurns(PassiveSkillEffect.magic_per))
        {
          break;
        }
        else
        {
          outSkillID = damageSkill.getID();
          outTargetPos = selectedFighter.getPosition();
          return;
        }
      }

      // At 13 AP or more, an area skill is used when it beats melee by more than 15 percent.
      if (att.getAP() >= 13)
      {
        ActiveSkill bigMagic = att.getAnyDamageAllSkill();
        if (bigMagic != null)
        {
          if (AiHelpers.isMagicStrongerThanMelee(bigMagic, 15, att, selectedFighter))
          {
            outSkillID = bigMagic.getID();
            outTargetPos = selectedFighter.getPosition();
            return;
          }
        }
      }

      outSkillID = 0;
      outTargetPos = selectedFighter.getPosition();
      return;
    }
  }

  public static class PlayerEventBossAI
  {
    /// <summary>
    /// Targets the first living defender and uses a damage skill unless melee is strictly stronger,
    /// so a tie goes to the skill.
    /// </summary>
    public static void getTarget(Fighter att,
                                 List<Fighter> defenders,
                                 out int outSkillID,
                                 out int outTargetPos)
    {
      Fighter selectedFighter = null;

      foreach (Fighter dff in defenders)
      {
        if (dff.isAlive())
        {
          selectedFighter = dff;
          break;
        }
      }

      if (selectedFighter == null)
      {
        outSkillID = 0;
        outTargetPos = 0;
        return;
      }

      var damageSkill = att.getAnyDamageSkill();

      if (damageSkill != null &&
          !AiHelpers.isMeleeStrongerThanMagic(damageSkill, att, selectedFighter))
      {
        outSkillID = damageSkill.getID();
        outTargetPos = selectedFighter.getPosition();
        return;
      }

      outSkillID = 0;
      outTargetPos = selectedFighter.getPosition();
      return;
    }
  }

}
