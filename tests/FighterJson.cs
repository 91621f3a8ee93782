/*
 * Builds test fighters by parsing a fixed base mob, overlaying keys from an overrides object and
 * attaching active and passive skill arrays. Skill and Passive format the JSON entries for those
 * arrays.
 */
using System.Collections.Generic;
using Tornelia.Questland.Battle.SkillJsonParser;

namespace BattleTests
{
    /// <summary>
    /// Fighter JSON, read by Battle's reader into the shape that both versions' parseFighter take:
    /// a plain mob whose keys the overrides replace, with the given skills.
    /// </summary>
    static class FighterJson
    {
        const string Plain = """{"id":1,"name":"f","damage":100,"defence":0,"hp":1000,"magic":0,"crit":0,"crit_val":2,"dodge":0,"ai":"mob_campaign","pos":1,"w":1,"ap":0,"lives":1,"ifa_param":0}""";

        public static Dictionary<string, object> Of(string overrides = "{}", string askills = "", string pskills = "")
        {
            // Plain is parsed again on each call, so each fighter gets its own dictionary to
            // mutate.
            var fighter = (Dictionary<string, object>)JsonParser.parse(Plain);
            foreach (var kv in (Dictionary<string, object>)JsonParser.parse(overrides))
                fighter[kv.Key] = kv.Value;
            // askills and pskills are comma-separated entries wrapped in brackets; an empty string
            // yields an empty array.
            fighter["askills"] = JsonParser.parse("[" + askills + "]");
            fighter["pskills"] = JsonParser.parse("[" + pskills + "]");
            return fighter;
        }

        public static string Skill(int id, string dst, string eff, int val, int ap = 0, int cd0 = 0, int grow = 0) =>
            $$"""{"id":{{id}},"cd":{{cd0}},"cd0":{{cd0}},"ap":{{ap}},"dst":"{{dst}}","eff":"{{eff}}","mmul":1,"val":{{val}},"grow":{{grow}},"on_dead":0,"disabled":0}""";

        public static string Passive(string eff, string trig, int val, int dur = 1, int param = 0) =>
            $$"""{"id":0,"eff":"{{eff}}","trig":"{{trig}}","trig_param":{{param}},"val":{{val}},"dur":{{dur}},"chance":100}""";
    }
}
