/*
 * Main parses the JSON file named by the first argument and copies the magic reduction and flags
 * into the static parameters of both simulator versions. It then builds each version's battle from
 * the same teams, seed and interval, simulates it, and prints the winner and the client log. A
 * KeyNotFoundException raised while the fighters are built or simulated ends the run with exit
 * code 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tornelia.Questland.Battle.SkillJsonParser;
using V1 = Tornelia.Questland.Battle.BattleSimulator;
using V2 = Tornelia.Questland.Battle2.BattleSimulator;

namespace Example
{
    /// <summary>
    /// Runs one battle from a JSON file through both versions and prints each winner and log.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var battle = (Dictionary<string, object>)JsonParser.parse(File.ReadAllText(args[0]));
            // JsonParser keeps numbers as their raw text, so each value goes back to an int
            // through ToString, and a form such as 1.5 throws FormatException.
            int seed = int.Parse(battle["seed"].ToString());
            int interval = int.Parse(battle["interval"].ToString());
            int maxTurns = int.Parse(battle["maxTurns"].ToString());
            int percentMagicReduction = int.Parse(battle["percent_magic_reduction"].ToString());
            int flags = int.Parse(battle["flags"].ToString());
            // These settings live in static fields of each version, so they are assigned before
            // either simulator is built and stay in force for the whole process.
            V1.BattleSimulatorParams.percent_magic_reduction = V2.BattleSimulatorParams.percent_magic_reduction = percentMagicReduction;
            V1.BattleSimulatorParams.flags = V2.BattleSimulatorParams.flags = flags;
            try
            {
                var battle1 = new V1.BattleSimulator(team(battle["team1"], V1.Fighter.parseFighter), team(battle["team2"], V1.Fighter.parseFighter), seed, interval);
                Console.WriteLine("Battle: team " + battle1.simulate(maxTurns) + " wins");
                Console.WriteLine(battle1.getClientLog());
                // The team JSON is parsed again with the second version's parser because the two
                // Fighter types are distinct, and the same seed starts this random sequence from
                // the same state as the first.
                var battle2 = new V2.BattleSimulator(team(battle["team1"], V2.Fighter.parseFighter), team(battle["team2"], V2.Fighter.parseFighter), seed, interval);
                Console.WriteLine("Battle2: team " + battle2.simulate(maxTurns) + " wins");
                Console.WriteLine(battle2.getClientLog());
            }
            catch (KeyNotFoundException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Builds fighters in array order; an element that is not a JSON object throws
        /// InvalidCastException at the cast.
        /// </summary>
        private static List<T> team<T>(object fighters, Func<Dictionary<string, object>, T> parseFighter)
        {
            var list = new List<T>();
            foreach (Dictionary<string, object> fighter in (List<object>)fighters)
            {
                list.Add(parseFighter(fighter));
            }
            return list;
        }
    }
}
