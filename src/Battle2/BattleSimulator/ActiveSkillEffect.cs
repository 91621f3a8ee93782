/*
 * Computes and applies the effect of each kind of active skill and reports it as an
 * ActiveSkillResult. Hits run defence, percent passives, crit, dodge and multipliers in a fixed
 * order, rounding at each step, and then call takeHP on the defender. Heal calls addHP, stun
 * prolongs the target's wait, and ressurection resets the fighter. In simulation mode the hit and
 * heal paths call storeSeed before any roll and restoreSeed after, and they skip the HP change, so
 * AiHelpers can probe outcomes without changing HP.
 */
namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public static class ActiveSkillEffect
    {
        public enum Enum { none, melee_hit, magic_hit, heal, stun, ressurection, leach_heal_per }
        /// <summary>
        /// Unknown or misspelled names fall back to melee_hit, so this never returns none.
        /// </summary>
        public static Enum parse(string s)
        {
            if (s == "melee_hit") return Enum.melee_hit;
            if (s == "magic_hit") return Enum.magic_hit;
            if (s == "heal") return Enum.heal;
            if (s == "stun") return Enum.stun;
            if (s == "ressurection") return Enum.ressurection;
            if (s == "leach_heal_per") return Enum.leach_heal_per;
            return Enum.melee_hit;
        }

        public static ActiveSkillResult melee_hit(Fighter attacker, Fighter defender, long value, bool simulationOnly = false)
        {
            bool was_crit = false, was_dodge= false;
            BattleSimulator battle = attacker.getBattle();
            if (simulationOnly)
                battle.storeSeed();

            // Only players roll for a crit, and the roll uses crit chance plus the
            // melee_crit_chance_per passive.
            if (attacker.isPlayer())
                was_crit = attacker.chancePercent(attacker.getCritChance() + attacker.getPassiveModifier(PassiveSkillEffect.melee_crit_chance_per));

            long full_damage = value;
            // Example: value 100 and defence 30 give 70. A 20 percent reduction gives Round(56) =
            // 56, a 10 percent hit bonus gives Floor(61.6) = 61, and a crit value of 1.5 gives
            // Floor(91.5) = 91.
            int hp_taken = GMath.Round(full_damage - defender.getDefence());
            

            int defenderPercentDefencePassiveValue = 0;
            defenderPercentDefencePassiveValue += defender.getPassiveModifier(PassiveSkillEffect.red_all_per);
            defenderPercentDefencePassiveValue += defender.getPassiveModifier(PassiveSkillEffect.red_melee_per);
            if (defenderPercentDefencePassiveValue != 0)
                hp_taken = GMath.Round((1 - defenderPercentDefencePassiveValue / 100.0) * hp_taken);

            // Clamped after reductions but before bonuses, so defence above the hit keeps the
            // result at zero however large the bonuses are.
            if (hp_taken < 0)
                hp_taken = 0;

            int attackPercentIncreasePassiveValue = 0;
            attackPercentIncreasePassiveValue += attacker.getPassiveModifier(PassiveSkillEffect.hit_all_per);
            attackPercentIncreasePassiveValue += attacker.getPassiveModifier(PassiveSkillEffect.hit_melee_per);
            if (attackPercentIncreasePassiveValue != 0)
                hp_taken = GMath.Floor((1 + attackPercentIncreasePassiveValue / 100.0) * hp_taken);


            if (was_crit)
            {
                hp_taken = GMath.Floor(hp_taken * attacker.getCritValue());

                int critDefencePassiveValue = defender.getPassiveModifier(PassiveSkillEffect.red_melee_crit_hit_per);
                if (critDefencePassiveValue != 0)
                    hp_taken = GMath.Round((1 - critDefencePassiveValue / 100.0) * hp_taken);
            }

            // The dodge roll comes after the crit, so a dodged hit can still report was_crit while
            // taking zero HP.
            if (defender.chancePercent(defender.getDodge()))
            {
                hp_taken = 0;
                was_dodge = true;
            }



            double ticketMult = attacker.getTicketMultiplier();
            if (ticketMult > 1)
                hp_taken = GMath.Floor(hp_taken * ticketMult);

            // When Hacks is set, its Power.Modify rescales the final amount, which is then
            // floored.
            if (attacker.Hacks != null)
                hp_taken = GMath.Floor(attacker.Hacks.Power.Modify(hp_taken));

            if (simulationOnly)
                battle.restoreSeed();
            else
                defender.takeHP(hp_taken);
            
            // Keeps the reported damage at least hp_taken plus defence. Example: a value of 100
            // that became 120 taken against defence 30 reports 150.
            if (full_damage < hp_taken)
                full_damage = hp_taken + defender.getDefence();

            return new ActiveSkillResult(full_damage, defender.getDefence(), hp_taken, was_crit, was_dodge, 0, false, 0);
        }

        /// <summary>
        /// Magic has no crit or dodge roll; instead, the defender's own magic, scaled by the global
        /// percent_magic_reduction, stands in for defence.
        /// </summary>
        public static ActiveSkillResult magic_hit(Fighter attacker, Fighter defender, long value, BattleTarget.Enum target, bool simulationOnly = false)
        {
            BattleSimulator battle = attacker.getBattle();
            if (simulationOnly)
                battle.storeSeed();

            long full_damage = value;
            long hp_taken = value;

            int magic_reduction = 0;
            if (BattleSimulatorParams.percent_magic_reduction > 0)
            {
                // Example: value 300, defender magic 100 and percent_magic_reduction 20 give a
                // reduction of 20, leaving 280 taken before passives.
                magic_reduction = GMath.Round(defender.getMagic(false) * (BattleSimulatorParams.percent_magic_reduction / 100.0));
                hp_taken -= magic_reduction;
            }

            int defenderPercentDefencePassiveValue = 0;
            defenderPercentDefencePassiveValue += defender.getPassiveModifier(PassiveSkillEffect.red_all_per);
            defenderPercentDefencePassiveValue += defender.getPassiveModifier(PassiveSkillEffect.red_magic_per);
            if (defenderPercentDefencePassiveValue != 0)
                hp_taken = GMath.Round((1 - defenderPercentDefencePassiveValue / 100.0) * hp_taken);
            if (hp_taken < 0)
                hp_taken = 0;

            int attackPercentIncreasePassiveValue = 0;
            attackPercentIncreasePassiveValue += attacker.getPassiveModifier(PassiveSkillEffect.active_skills_value_per);
            attackPercentIncreasePassiveValue += attacker.getPassiveModifier(PassiveSkillEffect.hit_all_per);
            attackPercentIncreasePassiveValue += attacker.getPassiveModifier(PassiveSkillEffect.hit_magic_per);
            // Unlike melee, active_skills_value_per also boosts magic hits, and the bonus is
            // rounded, not floored.
            if (attackPercentIncreasePassiveValue != 0)
                hp_taken = GMath.Round((1 + attackPercentIncreasePassiveValue / 100.0) * hp_taken);

            double ticketMult = attacker.getTicketMultiplier();
            if (ticketMult > 1)
                hp_taken = GMath.Floor(hp_taken * ticketMult);

            if (attacker.Hacks != null)
                hp_taken = GMath.Floor(attacker.Hacks.Power.Modify(hp_taken));

            if (simulationOnly)
                battle.restoreSeed();
            else
                defender.takeHP(hp_taken);
            
            if (full_damage < hp_taken)
                full_damage = hp_taken + magic_reduction;

            // full_defence reports the defender's whole magic, not only the reduction applied.
            return new ActiveSkillResult(full_damage, defender.getMagic(false), hp_taken, false, false, 0, false, 0);
        }

        public static ActiveSkillResult heal(Fighter caster, Fighter friend, long value, bool simulationOnly = false)
        {
            BattleSimulator battle = caster.getBattle();
            if (simulationOnly)
                battle.storeSeed();
            // Example: a heal of 200 with a 10 percent active_skills_value_per passive heals
            // Round(220) = 220.
            value = GMath.Round(value * (1 + caster.getPassiveModifier(PassiveSkillEffect.active_skills_value_per) / 100.0));

            if (caster.Hacks != null)
                value = GMath.Floor(caster.Hacks.Power.Modify(value));

            if (simulationOnly)
                battle.restoreSeed();
            else
                friend.addHP(value);

            // hp_taken carries the heal as a negative number, so callers negate it to get the
            // amount healed.
            return new ActiveSkillResult(0, 0, -value, false, false, 0, false, 0);
        }

        /// <summary>
        /// A simulated stun leaves the target as it is.
        /// </summary>
        public static ActiveSkillResult stun(Fighter defender, int value, bool simulationOnly = false)
        {
            if (!simulationOnly)
                defender.prolongWait(value);
            // The stun length is reported in stunned_on whether or not it was applied.
            return new ActiveSkillResult(0, 0, 0, false, false, value, false, 0);
        }

        public static ActiveSkillResult ressurection(Fighter friend)
        {
            // Revives by resetting the fighter with hard set to false.
            friend.resetFighter(hard: false);
            return new ActiveSkillResult(0, 0, 0, false, false, 0, true, 0);
        }

        /// <summary>
        /// The heal is the given percent of HP actually taken, so a dodge heals nothing. A simulated
        /// hit changes neither fighter.
        /// </summary>
        public static ActiveSkillResult leach_heal_per(Fighter attacker, Fighter defender, long damage, int perHeal, bool simulationOnly = false)
        {
            ActiveSkillResult hitResult = melee_hit(attacker, defender, damage, simulationOnly);
            // Example: 91 HP taken with perHeal 30 heals Round(27.3) = 27. The amount is also set
            // on the hit result through its writable leach_heal field.
            long leachHeal = GMath.Round(hitResult.hp_taken * perHeal / 100.0);
            if (!simulationOnly)
                attacker.addHP(leachHeal);
            hitResult.leach_heal = leachHeal;
            return hitResult;
        }
    }
}
