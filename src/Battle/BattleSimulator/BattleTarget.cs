/*
 * Parses target names and resolves a target kind into the fighters it covers, given the acting
 * fighter's team and the other team. Dead fighters are skipped unless only_alive is false.
 */
using System.Collections.Generic;

namespace Tornelia.Questland.Battle.BattleSimulator
{
  public class BattleTarget
  {
    public enum Enum : int
    {
      none = 0,
      self = 1,
      enemy,
      all_enemies,
      friend_boss,
      friend_minions,
      friend_lowhpp
    }

    /// <summary>
    /// Unknown strings map to none.
    /// </summary>
    public static BattleTarget.Enum parse(string s)
    {
      if (s == "none")
        return Enum.none;
      else if (s == "self")
        return Enum.self;
      else if (s == "enemy")
        return Enum.enemy;
      else if (s == "all_enemies")
        return Enum.all_enemies;
      else if (s == "friend_boss")
        return Enum.friend_boss;
      else if (s == "friend_minions")
        return Enum.friend_minions;
      else if (s == "friend_lowhpp")
        return Enum.friend_lowhpp;

      return Enum.none;
    }

    /// <summary>
    /// Returns an empty list for none and for any kind without a case.
    /// </summary>
    public static List<Fighter> getTargets(Enum target,
                                            Fighter me,
                                            List<Fighter> my_team,
                                            List<Fighter> other_team,
                                            bool only_alive = true,
                                            int force_position = 0)
    {
      List<Fighter> list = new List<Fighter>();

      switch (target)
      {
        case Enum.self:
          list.Add(me);
          break;

        // For enemy, only fighters at force_position are added; with no match or no forced
        // position, the first eligible enemy is used. For all_enemies the fallback adds nothing,
        // since an empty list there means no enemy was eligible.
        case Enum.enemy:
        case Enum.all_enemies:

          Fighter first = null;

          foreach(Fighter f in other_team)
          {
            if (only_alive && f.isDead())
              continue;

            if (first == null)
              first = f;

            if (target == Enum.all_enemies)
              list.Add(f);
            else if (force_position > 0 && f.getPosition() == force_position)
              list.Add(f);
          }

          if (list.Count == 0)
            if (first != null)
              list.Add(first);

          break;


        case Enum.friend_boss:

          foreach (Fighter f in my_team)
          {
            if (only_alive && f.isDead())
              continue;

            // Position 1 counts as the boss; the first such fighter ends the search.
            if (f.getPosition() == 1)
            {
              list.Add(f);
              break;
            }
          }

          break;


        case Enum.friend_minions:

          foreach (Fighter f in my_team)
          {
            if (only_alive && f.isDead())
              continue;

            if (f.getPosition() != 1)
              list.Add(f);
          }

          break;


        // Picks the lowest hit-point percent among teammates other than me, keeping the earlier
        // one on ties, and adds it only below 100, so a full-health team yields nothing.
        case Enum.friend_lowhpp:

          long lowestHpp = 0;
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
            list.Add(lowest);

          break;


      }

      return list;
    }
  }
}
