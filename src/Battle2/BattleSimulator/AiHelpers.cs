/*
 * Gives AI code cheap estimates by probing skills and plain hits in simulation mode and comparing
 * the HP taken. simSteps plays at most three rounds of alternating exchanges, firing each side's
 * damage skill once when it is ready. getSurviveTurns turns its signed step count into turns
 * survived and turns to kill.
 */
using System;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public class AiHelpers
    {
        /// <summary>
        /// Example: a step of -2 gives surviveTurns 1 and toKillEnemy 100, while a step of 3 gives
        /// toKillEnemy 3 and surviveTurns maxRounds + 1. A step of 0 gives both no-death values.
        /// </summary>
        public static void getSurviveTurns(Fighter me, Fighter enemy, int maxRounds, out int surviveTurns, out int toKillEnemy)
        {
            int step = simSteps(me, enemy, maxRounds);
            if (step >= 0)
                surviveTurns = (maxRounds + 1);
            else
                surviveTurns = Math.Abs(step) - 1;
            if (step <= 0)
                toKillEnemy = 100;
            else
                toKillEnemy = step;

        }

        /// <summary>
        /// Returns the step on which the enemy dies, or minus the step on which this fighter dies,
        /// or 0 if both live. This fighter strikes first in each step, so a mutual kill counts as a
        /// win.
        /// </summary>
        static int simSteps(Fighter me, Fighter enemy, int  inRounds)
        {
            ActiveSkill myDmgSkl = me.getAnyDamageSkill(true);
            ActiveSkill enDmgSkl = enemy.getAnyDamageSkill(true);
            
            long myHp = me.getHP();
            // Each damage skill is probed once and then assumed to fire at most once.
            long myDmgSkl_takeEn = myDmgSkl != null ? myDmgSkl.executeSkill(me, enemy, simulationOnly: true).hp_taken : 0;
            long myAtt_takeEn = ActiveSkillEffect.melee_hit(me, enemy, me.getDamage(), true).hp_taken;

            long enHp = enemy.getHP();
            long enDmgSkl_takeme = enDmgSkl != null ? enDmgSkl.executeSkill(enemy, me, simulationOnly: true).hp_taken : 0;
            long enAtt_takeme = ActiveSkillEffect.melee_hit(enemy, me, enemy.getDamage(), true).hp_taken;
 
            // Because of this cap, any positive result is at most 3, whatever maxRounds was
            // passed.
            inRounds = Math.Min(3, inRounds);
            for (int steps = 1; steps <= inRounds; steps++)
            {
                //attack enemy
                if (myDmgSkl != null && me.willSkillBeReadyIn(myDmgSkl, steps-1))
                {
                    enHp -= myDmgSkl_takeEn;
                    myDmgSkl = null;
                } else
                    enHp -= myAtt_takeEn;
                if (enHp <= 0)
                    return steps; //enemy kill

                //enemy attacks me
                if (enDmgSkl != null && enemy.willSkillBeReadyIn(enDmgSkl, steps-1))
                {
                    myHp -= enDmgSkl_takeme;
                    enDmgSkl = null;
                }  else
                    myHp -= enAtt_takeme;

                if (myHp <= 0)
                    return -steps;

            }

            // survived inRounds, no one dead
            return 0;
        }

        

        public static bool isMeleeStrongerThanMagic(ActiveSkill skl, Fighter me, Fighter enemy)
        {
            ActiveSkillResult sklResult = skl.executeSkill(me, enemy, simulationOnly: true);
            ActiveSkillResult hitResult = ActiveSkillEffect.melee_hit(me, enemy, me.getDamage(), true);
            return hitResult.hp_taken > sklResult.hp_taken;
        }



        public static bool isMagicStrongerThanMelee(ActiveSkill skl, int byPercent, Fighter me, Fighter enemy)
        {
            ActiveSkillResult sklResult = skl.executeSkill(me, enemy, simulationOnly: true);
            ActiveSkillResult hitResult = ActiveSkillEffect.melee_hit(me, enemy, me.getDamage(), true);
            // Example: a skill taking 120 against a melee hit taking 100 with byPercent 15 gives
            // 1.2 > 1.15, so the result is true. The Max with 1 keeps a zero melee result from
            // dividing by zero.
            return (sklResult.hp_taken > hitResult.hp_taken && (double)sklResult.hp_taken / Math.Max(1, hitResult.hp_taken) > (1 + byPercent / 100.0));
        }



    }
}
