/*
 * Chooses a player's move against a wave of mobs, writing a skill ID (0 for a plain attack) and a
 * target position (0 for self). Rules are tried in order, and the first that fits returns. The
 * order is an emergency heal, a damage-all skill in two cases, a single-target damage skill with
 * its own target choice, a heal at lower HP, and finally a plain attack on the best target. Only
 * defenders alive at the start are considered.
 */
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public class PlayerMobsWaveAI
    {
        public static void getTarget(Fighter att, List<Fighter> allDefenders, out int outSkillID, out int outTargetPos)
        {

            List<Fighter> defenders = new List<Fighter>();
            foreach (Fighter def in allDefenders)
            {
                if (def.isAlive())
                    defenders.Add(def);
            }
            int aliveDefenders = defenders.Count;

            if (aliveDefenders == 0)
            {
                outSkillID = 0;
                outTargetPos = 0;
                return;
            }

            Fighter target = null;


            ActiveSkill healSkill;
            // A heal at 10 percent HP or below comes before any attack and targets position 0.
            if (att.getHpp() <= 10)
            {
                healSkill = att.getAnyHealSkill();
                if (healSkill != null)
                {
                    outSkillID = healSkill.getID();
                    outTargetPos = 0;
                    return;
                }
            }





            // Opening case: exactly 10 AP, full HP and exactly three untouched enemies. Damage-all
            // skills are sent with target position 1.
            if (att.getAP() == 10 && att.getHpp() == 100 && aliveDefenders == 3)
            {
                int perfectAlive = 0;
                foreach (Fighter def in defenders)
                    perfectAlive += def.getHpp() == 100 ? 1 : 0;
                if (perfectAlive == 3)
                {
                    ActiveSkill sklAll = att.getAnyDamageAllSkill();
                    if (sklAll != null)
                    {
                        outSkillID = sklAll.getID();
                        outTargetPos = 1;
                        return;
                    }
                }
            }





            // From 14 AP on, a damage-all skill is used whenever at least two enemies are alive.
            if (att.getAP() >= 14 && aliveDefenders >= 2)
            {
                ActiveSkill sklAll = att.getAnyDamageAllSkill();
                if (sklAll != null)
                {
                    outSkillID = sklAll.getID();
                    outTargetPos = 1;
                    return;
                }
            }
            ActiveSkill skl = att.getAnyDamageSkill(false);

            if (skl != null)
            {
                bool bossExists = false;
                Fighter selectedFullDefence = null;

                // An enemy with full defence against the attacker is preferred and is also kept as
                // the fallback target, selectedFullDefence.
                foreach (Fighter def in defenders)
                {
                    if (def.isAlive() && def.isFullDefence(att))
                    {
                        target = selectedFullDefence = def;
                        break;
                    }
                }
                // The next choice is an enemy whose getWait0 is 1, then the non-boss with the
                // lowest HP, then the first alive enemy.
                if (target == null)
                    foreach (Fighter def in defenders)
                        if (def.getWait0() == 1)
                        {
                            target = def;
                            break;
                        }
                if (target == null)
                {
                    bool hasBoss = false;
                    Fighter lowestHp = null;
                    foreach (Fighter def in defenders)
                    {
                        if (def.isWaveBoss())
                        {
                            hasBoss = true;
                            // bossExists is only set by this pass. It stays false when the
                            // full-defence or wait pass already chose a target, and the gates
                            // below then treat the wave as having no boss.
                            bossExists = true;
                            continue;
                        }
                        if (lowestHp == null)
                        {
                            lowestHp = def;
                            continue;
                        }
                        // This keeps the non-boss with the lowest HP, taken only while a wave boss
                        // is alive.
                        if (def.getHP() < lowestHp.getHP())
                        {
                            lowestHp = def;
                            continue;
                        }
                    }
                    if (hasBoss && lowestHp != null)
                        target = lowestHp;
                }
                if (target == null)
                    foreach (Fighter def in defenders)
                    {
                        target = def;
                        break;
                    }

                // Without a wave boss, below 12 AP the skill is only worth it with at least 8 AP
                // and an untouched target.
                if (target != null && !bossExists && att.getAP() < 12)
                {
                    // Example: with no boss, 9 AP and a target at 100 percent, the skill is used;
                    // 7 AP or a target at 90 percent drops it.
                    if (att.getAP() < 8 || target.getHpp() < 100)
                        target = null;
                }

                // A full-defence target skips this HP check.
                if (target != null && !target.isFullDefence(att))
                {
                    // The skill is not spent on a weakened target: below 20 percent while a boss is
                    // alive, 50 percent otherwise.
                    if (target.getHpp() < (bossExists ? 20 : 50))
                        target = null;
                }

                // A full-defence enemy that the AP gate dropped is restored here, so such an enemy
                // gets the skill at any AP.
                if (target == null && selectedFullDefence != null)
                {
                    target = selectedFullDefence;
                }
                if (target != null)
                {
                    outSkillID = skl.getID();
                    outTargetPos = target.getPosition();
                    return;
                }
            }

            //если не можем по одиночному, то можно и другие варианты перебирать 
            if (att.getHpp() <= 33)
            {
                // Reached when there is no single-target damage skill or no target passed the
                // gates; at 33 percent HP or less a heal is tried before a plain attack.
                healSkill = att.getAnyHealSkill();
                if (healSkill != null)
                {
                    outSkillID = healSkill.getID();
                    outTargetPos = 0;
                    return;
                }
            }
            // The plain attack goes to a non-full-defence enemy with getWait0 1. Failing that, it
            // goes to the non-full-defence enemy with the lowest HP, and otherwise to the last
            // alive enemy.
            foreach (Fighter def in defenders)
            {
                if (def.getWait0() == 1 && !def.isFullDefence(att))
                {
                    target = def;
                    break;
                }
            }
            if (target == null)
                foreach (Fighter def in defenders)
                {
                    if (target == null && !def.isFullDefence(att))
                        target = def;
                    else if (target != null && def.getHP() < target.getHP() && !def.isFullDefence(att))
                        target = def;
                }
            // This loop runs to the end, so it leaves the last defender as the target.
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
}
