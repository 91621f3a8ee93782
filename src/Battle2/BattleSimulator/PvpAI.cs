/*
 * Chooses a PvP move in which the first alive defender is the only target. A heal, a single-target
 * damage skill, a damage-all skill or a plain attack is picked, in that order. Each while loop
 * runs at most once: it ends either in a break that falls to the next option or in a return with
 * the choice.
 */
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public class PvpAI
    {
        public static void getTarget(Fighter att, List<Fighter> defenders, out int outSkillID, out int outTargetPos)
        {
            getTargetAIver2(att, defenders, out outSkillID, out outTargetPos);
        }

        static void getTargetAIver2(Fighter att, List<Fighter> defenders, out int outSkillID, out int outTargetPos)
        {
            Fighter target = null;
            
            foreach (Fighter def in defenders)
            {
                if (def.isAlive())
                {
                    target = def;
                    break;
                }
            }
            
            if (target == null)
            {
                outSkillID = 0;
                outTargetPos = 0;
                return;
            }

            //heal me
            if (att.getHpp() <= 45)
            {
                ActiveSkill healSkill = att.getAnyHealSkill();
                while (healSkill != null)
                {
                    int healSkillSurviveRounds, toKillHim;
                    AiHelpers.getSurviveTurns(att, target, 3, out healSkillSurviveRounds, out toKillHim);
                    // simSteps plays at most three rounds, so any kill it foresees gives toKillHim
                    // of 3 or less, and without a foreseen kill it is 100. The heal is therefore
                    // skipped whenever the target dies first in the simulation.
                    if (toKillHim <= 3 || att.getUnusedReviveHpp() > 0)
                        break;
                    
                    // Example: dying on the second simulated step gives healSkillSurviveRounds 1,
                    // so the heal is cast.
                    if (healSkillSurviveRounds < 2)
                    {
                        outSkillID = healSkill.getID();
                        outTargetPos = 0;
                        return;
                    }
                    //магия есть и есть запас в 2 раунда
                    if (att.isMagicDebuf() && healSkillSurviveRounds >= 2)
                        break;
                    
                    // With a passive threshold and three or more safe rounds, the heal is held
                    // back when it would lift HP percent above that threshold. The heal amount is
                    // negated because heal results carry it as a negative hp_taken.
                    int passiveThreshold = att.getThresholdIfHpBelowPerEffect(5);
                    if (passiveThreshold > 0 && healSkillSurviveRounds >= 3)
                    {
                        long healAmount =  - healSkill.executeSkill(att, target, simulationOnly: true).hp_taken;
                        if (att.getHppForHp(att.getHP() + healAmount) > passiveThreshold)
                            break;
                    }
                    outSkillID = healSkill.getID();
                    outTargetPos = 0;
                    return;
                }
            }

            {
                ActiveSkill dmgSkill = att.getAnyDamageSkill(false);
                while (dmgSkill != null)
                {
                    // The skill is held back when melee would take more HP, when melee or damage
                    // percent passives are active, or when willHavePassiveSkillInTurns reports a
                    // magic passive.
                    if (AiHelpers.isMeleeStrongerThanMagic(dmgSkill, att, target)) break;
                    if (att.getPassiveModifier(PassiveSkillEffect.hit_melee_per) > 0) break;
                    if (att.getPassiveModifier(PassiveSkillEffect.damage_per) > 0) break;
                    if (att.willHavePassiveSkillInTurns(PassiveSkillEffect.hit_magic_per)) break;
                    if (att.willHavePassiveSkillInTurns(PassiveSkillEffect.magic_per)) break;

                    outSkillID = dmgSkill.getID();
                    outTargetPos = target.getPosition();
                    return;
                }
            }
            

            // From 13 AP on, a damage-all skill is cast only if its probe on the target beats a
            // plain hit by more than 15 percent.
            if (att.getAP() >= 13)
            {
                ActiveSkill dmgSkillAll = att.getAnyDamageAllSkill();
                if (dmgSkillAll != null && AiHelpers.isMagicStrongerThanMelee(dmgSkillAll, 15, att, target))
                {
                    outSkillID = dmgSkillAll.getID();
                    outTargetPos = target.getPosition();
                    return;
                }
            }

            outSkillID = 0;
            outTargetPos = target.getPosition();
        }


    }
}
