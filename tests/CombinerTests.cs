/*
 * Runs the built combiner under mono in a new temporary directory holding a control file and three
 * RDF files, then checks the combined file. The expected output keeps the package preamble once,
 * sums the run counts and appends the runs in control-file order.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace RiverWareBatchRdfCombiner.Tests
{
    public class CombinerTests
    {
        /// <summary>
        /// Builds a minimal RDF text with one run, though the preamble may claim more runs.
        /// </summary>
        static string rdf(int runs, string run)
        {
            return "name: sub basin\nnumber_of_runs: " + runs + "\nEND_PACKAGE_PREAMBLE\n" + run + "\nEND_RUN_PREAMBLE\n";
        }

        [Fact]
        public void CombinesTheFilesOfTheControlFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "north"));
            Directory.CreateDirectory(Path.Combine(dir, "south"));
            File.WriteAllText(Path.Combine(dir, "north", "a.rdf"), rdf(2, "run A"));
            File.WriteAllText(Path.Combine(dir, "north", "b.rdf"), rdf(1, "run B"));
            File.WriteAllText(Path.Combine(dir, "south", "c.rdf"), rdf(3, "run C"));
            // Mixes a comment, a blank line, the output name after $, a space-padded file name and
            // a line with no files.
            File.WriteAllText(Path.Combine(dir, "RdfCombinerBatchControl.txt"),
                "# sub basins\n\n$combined.rdf\nnorth;a.rdf; b.rdf \nsouth;c.rdf\nnofiles\n");

            ProcessStartInfo start = new ProcessStartInfo("mono",
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RiverWareBatchRdfCombiner.exe") + "\"");
            start.WorkingDirectory = dir;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            using (Process program = Process.Start(start))
            {
                // Closing standard input means any console read gets end of file instead of
                // blocking.
                program.StandardInput.Close();
                Assert.True(program.WaitForExit(60000));
                Assert.Equal(0, program.ExitCode);
            }

            // Runs sum as 2 + 1 + 3 = 6.
            Assert.Equal(new[]
            {
                "name: sub basin", "number_of_runs:6", "END_PACKAGE_PREAMBLE", "run A", "END_RUN_PREAMBLE",
                "run B", "END_RUN_PREAMBLE",
                "run C", "END_RUN_PREAMBLE"
            }, File.ReadAllLines(Path.Combine(dir, "combined.rdf")));
            Directory.Delete(dir, true);
        }
    }
}
