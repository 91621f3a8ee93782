/*
 * Maps target names to an enum and resolves a target kind into the fighters it hits, given the
 * acting fighter and both teams. getTargets returns an empty list when nothing fits, including for
 * none and for friend_lowhpp when every other ally is at full HP.
 */
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public class BattleTarget
    {
        public enum Enum { none, self, enemy, all_enemies, friend_boss, friend_minions, friend_lowhpp }

        /// <summary>
        /// Unknown names fall back to none.
        /// </summary>
        public static Enum parse(string s)
        {
            if (s == "none") return Enum.none;
            if (s == "self") return Enum.self;
            if (s == "enemy") return Enum.enemy;
            if (s == "all_enemies") return Enum.all_enemies;
            if (s == "friend_boss") return Enum.friend_boss;
            if (s == "friend_minions") return Enum.friend_minions;
            if (s == "friend_lowhpp") return Enum.friend_lowhpp;
            return Enum.none;
        }

        public static List<Fighter> getTargets(Enum target, Fighter me, List<Fighter> my_team, List<Fighter> other_team, bool only_alive = true, int force_position = 0)
        {
            List<Fighter> result = new List<Fighter>();
            switch (target)
            {
                case Enum.self:
                    result.Add(me);
                    break;

                // For enemy, a fighter is picked by position only when force_position is above
                // zero. Otherwise, or when no one holds that position, the first eligible enemy is
                // used. For all_enemies every eligible enemy is added, and an empty team gives an
                // empty list.
                case Enum.enemy:
                case Enum.all_enemies:
                    Fighter first = null;
                    foreach (Fighter f in other_team)
                    {
                        if (only_alive && f.isDead())
                            continue;

                        if (first == null)
                            first = f;

                        if (target == Enum.all_enemies)
                            result.Add(f);
                        else
                            if (force_position > 0 && f.getPosition() == force_position)
                                result.Add(f);
                    }
                    if (result.Count == 0 && first != null)
                        result.Add(first);

                    break;

                case Enum.friend_boss:
                    foreach (Fighter f in my_team)
                    {
                        if (only_alive && f.isDead())
                            continue;

                        // The first eligible ally at position 1 is the one returned.
                        if (f.getPosition() == 1)
                        {
                            result.Add(f);
                            break;
                        }
                    }
                    break;

                // Adds every eligible ally not at position 1, including me.
                case Enum.friend_minions:
                    foreach (Fighter f in my_team)
                    {
                        if (only_alive && f.isDead())
                            continue;

                        if (f.getPosition() != 1)
                            result.Add(f);
                    }
                    break;

                // Picks the eligible ally other than me with the lowest getHpp, keeping the
                // earlier one on a tie. Example: allies at 80 and 60 give the one at 60, while
                // allies all at 100 give nothing.
                case Enum.friend_lowhpp:
                    int lowestHpp = 0;
                    Fighter lowest = null;
                    foreach (Fighter f in my_team)
                    {
                        if (only_alive && f.isDead())
                            continue;

                        if (f == me)
                            continue;

                        if (lowest == null || f.getHpp() < lowestHpp)
                        {
                            lowest = f;
                            lowestHpp = f.getHpp();
                        }
                    }
                    if (lowest != null && lowest.getHpp() < 100)
                        result.Add(lowest);
                    break;
            }
            return result;
        }
    }
}
