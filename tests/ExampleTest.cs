/*
 * Runs the example program's Main on the shipped battle.json, or on a copy of it with one key
 * removed, and checks the exit code and printed lines. Shipped finds the file by walking up from
 * the test binary's directory. Run routes stdout and stderr into one writer, then restores both
 * streams and the static reduction setting afterward.
 */
using System;
using System.IO;
using Xunit;
using V1 = Tornelia.Questland.Battle.BattleSimulator;
using V2 = Tornelia.Questland.Battle2.BattleSimulator;

namespace BattleTests
{
    public class ExampleTest
    {
        static string Shipped()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up parent directories until one contains example/battle.json.
            while (!File.Exists(Path.Combine(dir.FullName, "example", "battle.json")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "example", "battle.json");
        }

        static (int code, string output) Run(string path)
        {
            var output = new StringWriter();
            var (stdout, stderr) = (Console.Out, Console.Error);
            Console.SetOut(output);
            // Both streams share one writer, so error text and winners land in a single string in
            // the order they were written.
            Console.SetError(output);
            try
            {
                return (Example.Program.Main([path]), output.ToString());
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetError(stderr);
                // Resets the static percent_magic_reduction of both versions to 0, so a value left
                // by one run does not carry into later tests in the same process.
                V1.BattleSimulatorParams.percent_magic_reduction = V2.BattleSimulatorParams.percent_magic_reduction = 0;
            }
        }

        [Fact]
        public void Example_PrintsBothVersionsWinnersAndLogs()
        {
            var (code, output) = Run(Shipped());
            Assert.Equal(0, code);
            string[] lines = output.Split(Environment.NewLine);
            Assert.Equal("Battle: team 1 wins", lines[0]);
            Assert.StartsWith("[[\"A\",", lines[1]);
            Assert.Equal("Battle2: team 1 wins", lines[2]);
            Assert.StartsWith("[[\"A\",", lines[3]);
        }

        [Fact]
        public void Example_EndsWithTheParseErrorOnAMissingKey()
        {
            string path = Path.GetTempFileName();
            // Deleting the "hp": 3000, text drops that key, so the example must exit with 1 and
            // name 'hp'.
            File.WriteAllText(path, File.ReadAllText(Shipped()).Replace("\"hp\": 3000,", ""));
            var (code, output) = Run(path);
            File.Delete(path);
            Assert.Equal(1, code);
            Assert.Contains("'hp'", output);
        }
    }
}
