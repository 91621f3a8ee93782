/*
 * Tests the Battle2 battle code end to end: JSON parsing of fighters and passive skills, joining
 * two teams into a BattleSimulator, whole simulated battles, single hits and turn steps, the
 * client log, the short state data, target resolution and the wave and PvP AIs. Each test builds
 * small fighters with F or Minioned and joins them through Join. It then drives either simulate or
 * single calls such as take, decreaseWaits and getTarget, and checks HP, stats or the parsed
 * client log. The expected numbers start from what an empty "{}" fighter shows here: 1000 HP, 100
 * damage, id 1, wait 1 and 0 AP.
 */
using System.Collections.Generic;
using Tornelia.Questland.Battle2.BattleSimulator;
using Tornelia.Questland.Battle.SkillJsonParser;
using Xunit;
using static BattleTests.FighterJson;

namespace Battle2Tests
{
    public class Battle2Test
    {
        /// <summary>
        /// FighterJson.Of builds the dictionary that parseFighter reads from the stat JSON and the
        /// active and passive skill strings, each of which is a comma-joined list of JSON objects.
        /// The test that removes "hp" shows this dictionary can be edited before parsing.
        /// </summary>
        static Fighter F(string json = "{}", string askills = "", string pskills = "") =>
            Fighter.parseFighter(Of(json, askills, pskills));

        /// <summary>
        /// Every battle here is built through this helper, with seed 1 unless a test needs a
        /// different random sequence. Fighter values that change on joining, such as team-two ids
        /// and persistent passives, are only checked after this call.
        /// </summary>
        static BattleSimulator Join(List<Fighter> team1, List<Fighter> team2, int seed = 1) =>
            new BattleSimulator(team1, team2, seed, 5);

        /// <summary>
        /// The client log parses as a JSON array whose entries are arrays themselves. This returns
        /// the newest entry, so call it right after the step under test.
        /// </summary>
        static List<object> LastEntry(BattleSimulator battle)
        {
            var log = (List<object>)JsonParser.parse(battle.getClientLog());
            return (List<object>)log[log.Count - 1];
        }

        /// <summary>
        /// Builds a fighter straight from the constructor, with the given MinionModifier and its
        /// parameter, at position pos.
        /// </summary>
        static Fighter Minioned(int pos, MinionModifier modifier, int param) =>
            new Fighter(1, "m", 100, 0, 1000, 0, 0, 1, 0, FighterAI.mob_boss, pos, 1, 0,
                new List<ActiveSkill>(), new List<PassiveSkill>(), 1, modifier, param);

        [Fact]
        public void ParseFighter_ReadsJsonAndThrowsOnAMissingKey()
        {
            var json = Of("""{"hp":900,"damage":120,"ai":"player_campaign","ticket_multiplier":1.5}""",
                Skill(7, "enemy", "magic_hit", 300), Passive("damage_per", "persistent", 10));
            var f = Fighter.parseFighter(json);
            Join([f], [F()]);
            Assert.Equal(900, f.getHP());
            // A damage of 120 raised by the 10% damage_per passive gives 132. The value is read
            // only after the fighter has joined a battle.
            Assert.Equal(132, f.getDamage());
            Assert.Equal(1.5, f.getTicketMultiplier());
            Assert.True(f.isPlayer());
            Assert.Equal(300, f.getSkillById(7).getSkillValue(f));
            // hp has no fallback. Once the key is gone, parseFighter throws KeyNotFoundException
            // instead of using a default.
            json.Remove("hp");
            Assert.Throws<KeyNotFoundException>(() => Fighter.parseFighter(json));
        }

        [Fact]
        public void PassiveSkillParse_MapsUnknownNamesToNoneAndNeedsEveryKey()
        {
            // An unknown effect name does not stop parsing. It becomes PassiveSkillEffect.none,
            // while the trigger is still read normally.
            var list = (List<object>)JsonParser.parse("[" + Passive("no_such", "hit_melee", 5) + "]");
            var skill = PassiveSkill.parse(list)[0];
            Assert.Equal(PassiveSkillEffect.none, skill.getEffect());
            Assert.Equal(PassiveSkillTrigger.hit_melee, skill.getTrigger());
            ((Dictionary<string, object>)list[0]).Remove("chance");
            // With the "chance" key removed from the parsed dictionary, parse throws, so every
            // passive key is required.
            Assert.Throws<KeyNotFoundException>(() => PassiveSkill.parse(list));
        }

        [Fact]
        public void NewBattle_JoinsTheFightersOfBothTeams()
        {
            var a = F("""{"id":3,"defence":100}""",
                pskills: Passive("damage_per", "persistent", 20) + "," + Passive("debuff_aoe_defense_per", "persistent", 10));
            var b = F("""{"id":3,"defence":100}""", pskills: Passive("dodge_per", "persistent", 5));
            Join([a], [b]);
            Assert.Equal(3, a.getID());
            // Both fighters were given id 3. After joining, the team-two fighter reports -3, which
            // keeps the two ids apart.
            Assert.Equal(-3, b.getID());
            Assert.Equal(120, a.getDamage());
            Assert.Equal(100, a.getDefence());
            // b's defence drops from 100 to 90 because a's debuff_aoe_defense_per of 10 reaches
            // the enemy team, while a's own defence stays 100.
            Assert.Equal(90, b.getDefence());
            Assert.Contains("[1,\"damage_per\",20,1000000]", a.toShortDataArray());
            // b's buf list holds its own dodge_per (numbered 3) and also a's debuff (numbered 2),
            // so a buff coming from the other team shows up in the data of the fighter it affects.
            Assert.Contains("\"buf\":[[3,\"dodge_per\",5,1000000],[2,\"debuff_aoe_defense_per\",10,1000000]]", b.toShortDataArray());
            a.addNewBuff(PassiveSkillEffect.magic_per, 2, 5);
            // A buff added during the battle goes into buf2 rather than buf. It takes number 4,
            // the next after the three buffs numbered at join.
            Assert.Contains("\"buf2\":[[4,", a.toShortDataArray());
        }

        [Fact]
        public void Simulate_StrongerTeamWinsAndEveryActionIsLogged()
        {
            var battle = Join([F("""{"damage":300}""")], [F("""{"damage":10}""")]);
            // With 300 damage against 10, team one wins, and simulate returns 1 for that outcome.
            Assert.Equal(1, battle.simulate(100));
            var log = (List<object>)JsonParser.parse(battle.getClientLog());
            // log[0] is an "A" entry and log[2] a "W" entry, so both hits and turn steps end up in
            // the same ordered log.
            Assert.Equal("A", ((List<object>)log[0])[0]);
            Assert.Equal("W", ((List<object>)log[2])[0]);
        }

        [Fact]
        public void Simulate_SameSeedGivesTheSameLog()
        {
            string Run(int seed)
            {
                // Crit and dodge at 50 make each hit depend on the seeded random draws. The log
                // therefore repeats for the same seed and differs between seeds 7 and 8.
                var battle = Join([F("""{"ai":"player_campaign","crit":50,"dodge":50}""")], [F("""{"dodge":50}""")], seed);
                battle.simulate(20);
                return battle.getClientLog();
            }
            Assert.Equal(Run(7), Run(7));
            Assert.NotEqual(Run(7), Run(8));
        }

        [Fact]
        public void Simulate_StunnedFighterWaitsAndAnUnfinishedBattleIsADraw()
        {
            var a = F(askills: Skill(5, "enemy", "stun", 2, cd0: 10));
            var b = F("""{"damage":10}""");
            var battle = Join([a], [b]);
            // Two turns leave both fighters alive, and simulate returns 0 for such an unfinished
            // battle. a takes no damage in those turns.
            Assert.Equal(0, battle.simulate(2));
            Assert.Equal(1000, a.getHP());
            // simulate carries on from the existing battle state, so one more turn lets b land its
            // 10 damage: 1000 - 10 = 990.
            battle.simulate(1);
            Assert.Equal(990, a.getHP());
        }

        [Theory]
        [InlineData("mob_campaign", 10)]
        [InlineData("player_defender", 5)]
        public void Simulate_PlayerUsesAReadySkillThroughItsAI(string enemyAi, int ap)
        {
            // The hero's AI is player_campaign in both cases. Only the enemy's AI and the hero's
            // starting AP change, and skill 7 costs 5 AP.
            var hero = F($$"""{"ai":"player_campaign","ap":{{ap}}}""", Skill(7, "enemy", "magic_hit", 300, ap: 5, cd0: 2));
            var battle = Join([hero], [F($$"""{"ai":"{{enemyAi}}"}""")]);
            battle.simulate(1);
            Assert.Contains("\"+skl=7\"", battle.getClientLog());
            // The turn spends 5 AP on skill 7 and gains 1. Starting from 10 AP the hero ends on 6,
            // and starting from 5 it ends on 1.
            Assert.Equal(ap - 5 + 1, hero.getAP());
            Assert.Equal(0, hero.getSkillById(7).getCooldown());
        }

        [Fact]
        public void Take_MeleeHitLowersHpAndLogsAnAEntry()
        {
            var a = F();
            var b = F("""{"defence":30}""");
            var battle = Join([a], [b]);
            // Called directly, take applies one melee hit from a to b. 100 damage minus b's 30
            // defence leaves 70, so b ends at 930.
            b.take(a);
            Assert.Equal(930, b.getHP());
            var entry = LastEntry(battle);
            Assert.Equal("A", entry[0]);
            // entry[3] lists the effect strings of the hit in order. Skill 0 marks a plain melee
            // hit, not one of the fighter's skills.
            Assert.Equal(new List<object> { "+skl=0", "+dmg=100", "-fdef=30", "-dmg=70" }, (List<object>)entry[3]);
        }

        [Fact]
        public void MeleeHit_AppliesDefenceReductionBonusCritAndTicket()
        {
            var a = F("""{"ai":"player_campaign","crit":100,"crit_val":2,"ticket_multiplier":2}""",
                pskills: Passive("hit_melee_per", "persistent", 10));
            var b = F("""{"defence":30}""",
                pskills: Passive("red_melee_per", "persistent", 20) + "," + Passive("red_melee_crit_hit_per", "persistent", 50));
            var battle = Join([a], [b]);
            // The expected trace drops fractions. 56 raised by 10% is 61.6 and counts as 61, which
            // the crit doubles to 122 with crit_val 2, and the 50% crit reduction brings back to
            // 61.
            b.take(a);
            // 70 after defence, 56 after -20%, 61 after +10%, 122 crit, 61 after -50%, 122 ticket
            Assert.Equal(1000 - 122, b.getHP());
            Assert.Contains("\"+crit\"", battle.getClientLog());
        }

        [Fact]
        public void MeleeHit_DodgeWipesTheHit()
        {
            var a = F();
            var b = F("""{"dodge":100}""");
            var battle = Join([a], [b]);
            b.take(a);
            // dodge 100 makes b dodge this hit, so no HP is lost and the log carries a "-dodge"
            // mark.
            Assert.Equal(1000, b.getHP());
            Assert.Contains("\"-dodge\"", battle.getClientLog());
        }

        [Fact]
        public void MagicHit_TakesThePercentOfTheDefendersMagic()
        {
            // percent_magic_reduction is static and shared by every test, so the finally block
            // sets it back to 0 even if an assertion fails.
            BattleSimulatorParams.percent_magic_reduction = 10;
            try
            {
                var a = F(askills: Skill(7, "enemy", "magic_hit", 300));
                var b = F("""{"magic":400}""");
                Join([a], [b]);
                b.take(a, a.getSkillById(7));
                // 10% of b's 400 magic is 40, which is taken off the skill's 300: 300 - 40 = 260
                // damage.
                Assert.Equal(1000 - 260, b.getHP());
            }
            finally
            {
                BattleSimulatorParams.percent_magic_reduction = 0;
            }
        }

        [Fact]
        public void Take_HealStunLeechAndResurrection()
        {
            var a = F(askills: Skill(1, "self", "heal", 400) + "," + Skill(2, "enemy", "stun", 2) + ","
                + Skill(3, "enemy", "leach_heal_per", 50) + "," + Skill(4, "friend_lowhpp", "ressurection", 0));
            var ally = F("""{"id":2,"pos":2,"hp":10}""");
            var b = F("""{"damage":600}""");
            var battle = Join([a, ally], [b]);
            // b's 600 damage leaves a at 400 before the heals.
            a.take(b);
            a.take(a, a.getSkillById(1));
            Assert.Equal(800, a.getHP());
            a.take(a, a.getSkillById(1));
            // A second heal of 400 would reach 1200, but HP stops at the 1000 the fighter started
            // with.
            Assert.Equal(1000, a.getHP());
            b.take(a, a.getSkillById(2));
            // Stun 2 is added to b's default wait of 1, giving 3.
            Assert.Equal(3, b.getWait());
            a.take(b);
            b.take(a, a.getSkillById(3));
            // b's hit left a at 400 again. The leech hit takes a's 100 damage from b and heals a
            // by 50% of it: b goes to 900 and a to 450.
            Assert.Equal(900, b.getHP());
            Assert.Equal(450, a.getHP());
            ally.take(b);
            // The ally has only 10 HP, so b's 600 damage kills it.
            Assert.True(ally.isDead());
            ally.take(a, a.getSkillById(4));
            // ressurection on the dead ally returns it to its full 10 HP.
            Assert.Equal(10, ally.getHP());
            string log = battle.getClientLog();
            Assert.Contains("\"+heal=400\"", log);
            Assert.Contains("\"-stun=2\"", log);
            Assert.Contains("\"+leach=50\"", log);
            Assert.Contains("\"-undead\"", log);
        }

        [Fact]
        public void Take_FiresPassiveTriggers()
        {
            var a = F("""{"damage":600}""", pskills: Passive("prolong_wait", "hit_melee", 2) + "," + Passive("add_ap", "enemy_killed", 5));
            var b = F(pskills: Passive("defense_per", "hp_below_n_per", 50, param: 50));
            var battle = Join([a], [b]);
            // a's 600 damage leaves b at 400, which is below the 50% of 1000 that the defense_per
            // passive waits for, so it switches on.
            b.take(a);
            // prolong_wait fires on the melee hit and adds 2 to b's wait of 1.
            Assert.Equal(3, b.getWait());
            Assert.Equal(50, b.getPassiveModifier(PassiveSkillEffect.defense_per));
            Assert.Contains("\"-passive=1,prolong_wait,1,2,1\"", battle.getClientLog());
            // b survived the first hit, so enemy_killed has not fired yet.
            Assert.Equal(0, a.getAP());
            b.take(a);
            // The second hit kills b, and enemy_killed gives a 5 AP.
            Assert.Equal(5, a.getAP());
        }

        [Fact]
        public void Take_RevivesOnceAndSpendsSpareLives()
        {
            var a = F("""{"damage":2000}""");
            var reviver = F(pskills: Passive("revive_once_with_hp_per", "persistent", 30));
            var twoLives = F("""{"id":2,"pos":2,"lives":2}""");
            var battle = Join([a], [reviver, twoLives]);
            reviver.take(a);
            // The 2000-damage hit kills the reviver, and revive_once_with_hp_per brings it back
            // with 30% of 1000, which is 300.
            Assert.Equal(300, reviver.getHP());
            reviver.take(a);
            // The revive is spent, so the next lethal hit is final.
            Assert.True(reviver.isDead());
            twoLives.take(a);
            // The first lethal hit uses one of the two lives and restores full HP. The log records
            // this as "lives":"1".
            Assert.Equal(1000, twoLives.getHP());
            Assert.Contains("\"lives\":\"1\"", battle.getClientLog());
            twoLives.take(a);
            // With the spare life gone, the same hit kills the fighter for good.
            Assert.True(twoLives.isDead());
        }

        [Fact]
        public void Take_MinionImmunityFireballAndMinionHeal()
        {
            var boss = Minioned(1, MinionModifier.immune, 0);
            var minion = F("""{"id":2,"pos":2,"hp":40}""");
            var mage = F("""{"pos":3,"ifa":"fireball_melee","ifa_param":40}""");
            var healer = Minioned(1, MinionModifier.heal_by, 50);
            var battle = Join([boss, minion], [mage, healer]);
            // While the minion at pos 2 lives, the immune boss loses nothing. The log shows both
            // the mage's melee fireball and the boss's immunity.
            boss.take(mage);
            Assert.Equal(1000, boss.getHP());
            Assert.Contains("\"+m_melee_fireball\"", battle.getClientLog());
            Assert.Contains("\"-m_immunity\"", battle.getClientLog());
            // The minion has 40 HP and dies to the mage.
            minion.take(mage);
            boss.take(mage);
            // With its minion dead the boss is no longer immune, and the same hit now takes 40 off
            // it.
            Assert.Equal(960, boss.getHP());
            healer.take(boss);
            healer.decreaseWaits();
            // The healer's loss to the boss's hit and the heal_by amount of 50 applied during
            // decreaseWaits net to 950, which is 50 below 1000.
            Assert.Equal(950, healer.getHP());
        }

        [Fact]
        public void DecreaseWaits_CyclesTheWaitAndLogsAWEntry()
        {
            var a = F("""{"w":3}""");
            var battle = Join([a], [F()]);
            // Each call lowers the wait by one.
            a.decreaseWaits();
            Assert.Equal(2, a.getWait());
            a.decreaseWaits();
            a.decreaseWaits();
            // From 1, the next call wraps back to the starting wait of 3 instead of going to 0: 3
            // → 2 → 1 → 3.
            Assert.Equal(3, a.getWait());
            var entry = LastEntry(battle);
            Assert.Equal("W", entry[0]);
            // The "W" entry that decreaseWaits writes has exactly two elements.
            Assert.Equal(2, entry.Count);
        }

        [Fact]
        public void DecreaseWaits_RunsCooldownsTurnPassivesHealsAndExpiry()
        {
            var a = F(askills: Skill(7, "enemy", "magic_hit", 10, cd0: 2),
                pskills: Passive("damage_per", "after_n_turns", 10, param: 2) + "," + Passive("magic_per", "before_n_turns", 10, param: 2)
                    + "," + Passive("heal_per", "every_n_turns", 10, param: 1));
            var b = F("""{"damage":500}""");
            var battle = Join([a], [b]);
            // b's 500 damage leaves a at 500, so the heals below can be seen.
            a.take(b);
            a.getSkillById(7).startCooldown();
            // Turn 1: heal_per 10 on every turn adds 10% of 1000, which is 100. magic_per is
            // active because fewer than 2 turns have passed.
            a.decreaseWaits();
            Assert.Equal(600, a.getHP());
            Assert.Equal(10, a.getPassiveModifier(PassiveSkillEffect.magic_per));
            // Turn 2 brings another 100 of healing. damage_per switches on and magic_per switches
            // off, while skill 7 is still cooling down.
            a.decreaseWaits();
            Assert.Equal(700, a.getHP());
            Assert.Equal(10, a.getPassiveModifier(PassiveSkillEffect.damage_per));
            Assert.Equal(0, a.getPassiveModifier(PassiveSkillEffect.magic_per));
            Assert.False(a.getSkillById(7).isReady());
            // The turn's log entry lists the passives that fired before the heal they caused.
            Assert.Contains("[\"passive=1,damage_per,1,10,1\",\"passive=3,heal_per,1,10,1\",\"heal=100\"]", battle.getClientLog());
            // Turn 3: damage_per is off again and skill 7 is ready, so after_n_turns with param 2
            // lasted exactly one turn.
            a.decreaseWaits();
            Assert.Equal(0, a.getPassiveModifier(PassiveSkillEffect.damage_per));
            Assert.True(a.getSkillById(7).isReady());
        }

        [Fact]
        public void ShortData_DescribesTheFightersState()
        {
            var a = F("""{"id":4,"w":2,"ap":3}""", askills: Skill(7, "enemy", "magic_hit", 50, cd0: 2));
            Join([a], [F()]);
            // A fresh fighter's short data holds its id, wait, HP, AP and an empty buf list. For
            // skill 7 it holds 7, 2 and 50, which match the skill's id, its cd0 and its value.
            Assert.Equal("""{"id":4,"w":2,"hp":1000,"ap":3,"buf":[],"askl":[[7,2,50]]}""", a.toShortDataArray());
        }

        [Fact]
        public void ShortData_WritesBossFieldsChangedFieldsOnceAndBuffs()
        {
            var hero = F(pskills: Passive("dodge_per", "persistent", 5));
            var boss = F("""{"ai":"mob_boss","lives":2}""", pskills: Passive("debuff_aoe_damage_per", "persistent", 10));
            Join([hero], [boss]);
            // Six turn steps for the boss. The "bp" field below reads 6 after them.
            for (int i = 0; i < 6; i++)
                boss.decreaseWaits();
            // Flag 2048 makes the boss fields appear. The flag is static, so it is reset in
            // finally, and the next call, made without it, has no "bp".
            BattleSimulatorParams.flags = 2048;
            try
            {
                Assert.Contains("\"bp\":6,\"damage\":100,\"blvl\":2,", boss.toShortDataArray());
            }
            finally
            {
                BattleSimulatorParams.flags = 0;
            }
            Assert.DoesNotContain("\"bp\"", boss.toShortDataArray());
            boss.takeHP(2000);
            // takeHP(2000) spends one of the boss's two lives. The "lives" field is written in the
            // first short data after the change and left out of the next.
            Assert.Contains("\"lives\":\"1\"", boss.toShortDataArray());
            Assert.DoesNotContain("\"lives\"", boss.toShortDataArray());
            hero.addNewBuff(PassiveSkillEffect.damage_per, 2, 10);
            hero.addNewBuff(PassiveSkillEffect.damage_per, 3, 5);
            // The two damage_per buffs end up as one buf2 entry whose value is 10 + 5 = 15. Its
            // number 3 follows the 1 and 2 of the buffs numbered at join.
            Assert.Equal("""{"id":1,"w":1,"hp":1000,"ap":0,"buf":[[1,"dodge_per",5,1000000],[2,"debuff_aoe_damage_per",10,1000000]],"buf2":[[3,"damage_per",15,3]]}""",
                hero.toShortDataArray());
        }

        [Fact]
        public void WaveAI_HealsAtLowHealth()
        {
            var hero = F("""{"ai":"player_campaign"}""", askills: Skill(3, "self", "heal", 100));
            List<Fighter> wave = [F()];
            Join([hero], wave);
            hero.takeHP(950);
            // 950 damage leaves 50 of 1000 HP, and the wave AI answers with the self heal, skill
            // 3, at pos 0.
            PlayerMobsWaveAI.getTarget(hero, wave, out int skill, out int pos);
            Assert.Equal((3, 0), (skill, pos));
        }

        [Fact]
        public void WaveAI_PicksAreaSkillBossMinionOrPlainAttack()
        {
            var hero = F("""{"ai":"player_campaign","ap":10,"damage":1000}""",
                Skill(1, "all_enemies", "magic_hit", 50, ap: 10) + "," + Skill(2, "enemy", "magic_hit", 50, ap: 1));
            var boss = F("""{"ai":"mob_campaign_boss","w":2,"hp":5000}""");
            var big = F("""{"id":2,"pos":2,"w":2,"hp":900}""");
            var small = F("""{"id":3,"pos":3,"w":2,"hp":800}""");
            List<Fighter> wave = [boss, big, small];
            Join([hero], wave);
            // With 10 AP, which is exactly the all_enemies skill's cost, the AI picks that skill
            // at pos 1.
            PlayerMobsWaveAI.getTarget(hero, wave, out int skill, out int pos);
            Assert.Equal((1, 1), (skill, pos));
            // Once small drops to 700, the AI switches to the single-target skill 2 on small at
            // pos 3.
            small.takeHP(100);
            PlayerMobsWaveAI.getTarget(hero, wave, out skill, out pos);
            Assert.Equal((2, 3), (skill, pos));
            boss.takeHP(5000);
            // With the boss dead and 5 more AP, the AI picks the plain attack, skill 0, on pos 3.
            hero.chargeAP(5);
            PlayerMobsWaveAI.getTarget(hero, wave, out skill, out pos);
            Assert.Equal((0, 3), (skill, pos));
        }

        [Fact]
        public void PvpAI_ChoosesTheSkillAndKeepsTheRandomSequence()
        {
            // Builds the same battle on each call: a hero with skill 7 and two foes, the first of
            // them already killed.
            BattleSimulator Duel(out Fighter hero, out List<Fighter> foes)
            {
                hero = F("""{"ai":"player_attacker","crit":50}""", Skill(7, "enemy", "magic_hit", 300));
                foes = [F(), F("""{"id":2,"pos":2,"dodge":50}""")];
                var battle = Join([hero], foes);
                foes[0].takeHP(1000);
                return battle;
            }
            var battle = Duel(out Fighter hero, out List<Fighter> foes);
            var twin = Duel(out _, out _);
            // Only the foe at pos 2 is alive, and the AI aims skill 7 at it.
            PvpAI.getTarget(hero, foes, out int skill, out int pos);
            Assert.Equal((7, 2), (skill, pos));
            // twin never ran getTarget, so the equal draws here show that getTarget took no
            // numbers from the battle's random sequence.
            for (int i = 0; i < 20; i++)
                Assert.Equal(twin.crossRandchancePercent(50), battle.crossRandchancePercent(50));
            // The look-ahead hits, stuns and grows nothing.
            var leech = F("""{"ai":"player_attacker"}""", Skill(7, "enemy", "leach_heal_per", 50, grow: 5));
            var stunner = F(askills: Skill(8, "enemy", "stun", 2));
            Join([leech], [stunner]);
            AiHelpers.getSurviveTurns(leech, stunner, 3, out _, out _);
            // Each check matches one effect of the skills: the hit would lower HP from 1000, the
            // stun would raise the wait from 1, and grow 5 would raise the value from 50.
            Assert.Equal(1000, stunner.getHP());
            Assert.Equal(1, leech.getWait());
            Assert.Equal(50, leech.getSkillById(7).getSkillValue(leech));
        }

        [Fact]
        public void PvpAI_AttacksWhenMeleeIsStrongerAndHealsWhenDying()
        {
            var hero = F("""{"ai":"player_attacker","damage":500}""",
                Skill(7, "enemy", "magic_hit", 300) + "," + Skill(8, "self", "heal", 300));
            List<Fighter> foes = [F("""{"damage":300}""")];
            Join([hero], foes);
            // The hero's 500 melee damage beats the 300 of skill 7, so the AI attacks with skill 0
            // at pos 1.
            PvpAI.getTarget(hero, foes, out int skill, out int pos);
            Assert.Equal((0, 1), (skill, pos));
            // At 400 HP, facing a foe with 300 damage, the AI switches to the self heal, skill 8
            // at pos 0.
            hero.takeHP(600);
            PvpAI.getTarget(hero, foes, out skill, out pos);
            Assert.Equal((8, 0), (skill, pos));
        }

        [Fact]
        public void Hacks_PowerScalesHitsAndHeals()
        {
            var hero = F(askills: Skill(1, "self", "heal", 400));
            var foe = F("""{"damage":600}""");
            Join([hero], [foe]);
            // Power.Min of 50 halves what the hero deals here: the melee hit falls from 100 to 50
            // and the 400 heal falls to 200.
            hero.Hacks = new Hacks();
            hero.Hacks.Power.Min = 50;
            foe.take(hero);
            Assert.Equal(950, foe.getHP());
            hero.take(foe);
            // The foe's 600 damage leaves the hero at 400, and the halved heal brings it to 600.
            hero.take(hero, hero.getSkillById(1));
            Assert.Equal(600, hero.getHP());
        }

        [Fact]
        public void GetTargets_ResolvesEachTargetKind()
        {
            var me = F();
            var mate = F("""{"id":2,"pos":2}""");
            var deadMate = F("""{"id":3,"pos":3}""");
            var f1 = F();
            var f2 = F("""{"id":2,"pos":2}""");
            var f3 = F("""{"id":3,"pos":3}""");
            List<Fighter> mine = [me, mate, deadMate], theirs = [f1, f2, f3];
            Join(mine, theirs);
            // mate is hurt down to 900 while deadMate and f1 are killed, so the alive-only filter
            // has fighters to drop.
            mate.takeHP(100);
            deadMate.takeHP(1000);
            f1.takeHP(1000);
            List<Fighter> Targets(BattleTarget.Enum target, bool onlyAlive = true, int pos = 0) =>
                BattleTarget.getTargets(target, me, mine, theirs, onlyAlive, pos);
            // enemy returns the fighter at the requested pos.
            Assert.Equal([f3], Targets(BattleTarget.Enum.enemy, pos: 3));
            // No fighter stands at pos 9, so enemy falls back to f2, the first living foe.
            Assert.Equal([f2], Targets(BattleTarget.Enum.enemy, pos: 9));
            Assert.Equal([f2, f3], Targets(BattleTarget.Enum.all_enemies));
            // With onlyAlive set to false, the dead f1 is included again.
            Assert.Equal([f1, f2, f3], Targets(BattleTarget.Enum.all_enemies, false));
            Assert.Equal([me], Targets(BattleTarget.Enum.self));
            Assert.Equal([me], Targets(BattleTarget.Enum.friend_boss));
            // friend_minions and friend_lowhpp both give mate, since deadMate is dead and mate is
            // the only hurt teammate.
            Assert.Equal([mate], Targets(BattleTarget.Enum.friend_minions));
            Assert.Equal([mate], Targets(BattleTarget.Enum.friend_lowhpp));
            Assert.Empty(Targets(BattleTarget.Enum.none));
        }

        [Fact]
        public void BossDamage_GrowsOverTheIncrementInterval()
        {
            var boss = F("""{"ai":"mob_boss","dmg_array":{"5":10,"20":3}}""");
            Join([F()], [boss]);
            // A mob_boss with a dmg_array already reports 150 damage after joining.
            Assert.Equal(150, boss.getDamage());
            // Seven turn steps raise the damage to 165.
            for (int i = 0; i < 7; i++)
                boss.decreaseWaits();
            Assert.Equal(165, boss.getDamage());
            var early = F("""{"ai":"mob_boss","dmg_array":{"5":10}}""");
            // The same kind of boss, in a battle whose last constructor argument is 0 instead of
            // Join's 5, starts at 110.
            new BattleSimulator([F()], [early], 1, 0);
            Assert.Equal(110, early.getDamage());
        }
    }
}
