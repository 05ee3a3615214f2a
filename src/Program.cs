/*
 * Reads a batch control file that lists RDF files, joins them into one temporary file, then writes
 * that file to the output path with the run count rewritten. The first RDF listed overall is
 * copied whole, preamble included. Each later file adds only the lines after its
 * END_PACKAGE_PREAMBLE marker, so the result keeps one preamble. Run counts are summed from each
 * file's number_of_runs: line as files are read, and moveTempFile writes the total into the
 * result. The temp writer must be closed before moveTempFile reopens that path.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;

// Tool for combining sub basin rdf files into a single rdf for plotting in RiverWare

namespace RiverWareBatchRdfCombiner
{
    class Program
    {
        static void Main()
        {

            // Set by each '$' line, so the last one in the batch file wins; it stays empty if
            // there is none.
            string outFile = "";
            // Counts files across all batch lines, so only the very first file overall becomes the
            // base copy, not the first file on each line.
            int filesRead = 0;
            int totalRuns = 0;
            // Counts only data lines (not blank, '$' or '#' lines) and is used only for progress
            // messages.
            int lineNumber = 0;

            List<string> rdfFiles = new List<string>();

            // Temp rdf collects the combined output
            string tmpRdfPath = Path.GetTempFileName();
            StreamWriter tmpRdf = new StreamWriter(tmpRdfPath);

            // The control file is opened relative to the current working directory.
            using (FileStream fs = File.OpenRead(@"RdfCombinerBatchControl.txt"))
            using (StreamReader sr = new StreamReader(fs, Encoding.UTF8, true, 128))
            {

                string lineOfBatchFile;

                while ((lineOfBatchFile = sr.ReadLine()) != null)
                {
                    if (lineOfBatchFile.Length == 0)
                        continue;
                    // Set the results file # means it is a commented line
                    if (lineOfBatchFile[0] == '$')
                        outFile = lineOfBatchFile.Replace("$", "");
                    else
                    {
                        // The '$' test runs first, so comment lines are skipped here without being
                        // counted.
                        if (lineOfBatchFile[0] == '#')
                            continue;
                        lineNumber++;
                        Console.WriteLine("Processing line " + lineNumber);
                        // read files to combine on line
                        string[] linesplit = lineOfBatchFile.Split(';');
                        // The first field is a directory and the remaining fields are file names,
                        // which are trimmed; for example "C:\runs;a.rdf; b.rdf" combines
                        // C:\runs\a.rdf and C:\runs\b.rdf, while the directory itself is not
                        // trimmed.
                        string path = linesplit[0];

                        for (int i = 1; i < linesplit.Count(); i++)
                        {
                            string filename = linesplit[i].Trim();
                            Console.WriteLine("Combining " + path + "\\" + filename);
                            List<string> inFile = readRDF(path + "\\" + filename);

                            // first file read
                            if (filesRead == 0)
                            {
                                // If no line contains the tag, Find returns null and the Split
                                // call throws; text after the first colon must parse as a 16-bit
                                // integer.
                                string numberOfRunsTag = inFile.Find(item => item.Contains("number_of_runs:"));
                                totalRuns = Convert.ToInt16(numberOfRunsTag.Split(':')[1]);
                                // copy original to temp rdf file
                                foreach (string lineOfRdf in inFile)
                                    tmpRdf.WriteLine(lineOfRdf);
                            }
                            // every other file read - append to tempRDF
                            else
                            {
                                int fileRuns;
                                // fileRuns comes from the last number_of_runs: line in that file,
                                // or 0 if it has none.
                                appendRDF(tmpRdf, inFile, out fileRuns);
                                totalRuns += fileRuns;
                            }

                            filesRead++;
                        }
                    }
                } // next line of batch file
            }

            // Closing flushes buffered output so moveTempFile reads the complete temp file.
            tmpRdf.Close();

            Console.WriteLine();

            // Output Combined file - change the number of runs too
            moveTempFile(tmpRdfPath, outFile, totalRuns);
            Console.WriteLine("Saved results to " + outFile);
            Console.WriteLine("Press enter to close...");
            Console.Read();

        }

        /// <summary>
        /// Loads the whole file into memory as a list of lines.
        /// </summary>
        private static List<string> readRDF(string filePath)
        {
            List<string> rdf = new List<string>();
            foreach (string line in File.ReadLines(filePath, Encoding.UTF8))
            {
                rdf.Add(line);
            }

            return rdf;
        }

        /// <summary>
        /// Returns a new list with all of rdf1 followed by rdf2's lines after its preamble marker;
        /// only the first tag line copied from rdf1 is overwritten with the summed runs.
        /// </summary>
        private static List<string> combineRDF(List<string> rdf1, List<string> rdf2)
        {
            List<string> rdfAppended = new List<string>();

            // add rdf1 values to output
            foreach (string line in rdf1)
            {
                rdfAppended.Add(line);
            }
            // find first line we want (equals the number of runs in combined file)
            string numberOfRunsTag = rdfAppended.Find(item => item.Contains("number_of_runs:"));
            int numberOfRunsLine = rdfAppended.IndexOf(numberOfRunsTag);
            int rdf1Runs = Convert.ToInt16(numberOfRunsTag.Split(':')[1]);

            bool foundPreambleEnd = false;
            int rdf2Runs = 0;
            // read lines from rdf2 till end of preamble
            foreach (string line in rdf2)
            {
                if (line.Contains("number_of_runs:"))
                    rdf2Runs = Convert.ToInt16(line.Split(':')[1]);
                if (foundPreambleEnd)
                    rdfAppended.Add(line);

                // The marker must match the whole line exactly, and the flag is set after the
                // write check, so the marker line itself is not copied.
                if (line == "END_PACKAGE_PREAMBLE")
                    foundPreambleEnd = true;
            }
            // Change numberOfRunsLine to new value
            rdfAppended[numberOfRunsLine] = "number_of_runs:" + (rdf1Runs + rdf2Runs).ToString("F0");

            return rdfAppended;
        }

        /// <summary>
        /// Streams rdf2's post-preamble lines to the writer and returns its run count through the
        /// out parameter; if the marker is absent, nothing is written.
        /// </summary>
        private static void appendRDF(StreamWriter rdf1, List<string> rdf2, out int nRunsRdf2)
        {
            nRunsRdf2 = 0;
            // read lines from rdf2 till end of preamble
            bool foundPreambleEnd = false;
            foreach (string line in rdf2)
            {
                if (line.Contains("number_of_runs:"))
                    nRunsRdf2 = Convert.ToInt16(line.Split(':')[1]);
                if (foundPreambleEnd)
                    rdf1.WriteLine(line);

                if (line == "END_PACKAGE_PREAMBLE")
                    foundPreambleEnd = true;
            }
        }

        private static void moveTempFile(string inFilePath, string outFilePath, int runCount)
        {

            // An existing file at the output path is overwritten.
            StreamWriter outWriter = new StreamWriter(outFilePath);

            using (StreamReader sr = new StreamReader(inFilePath, Encoding.UTF8, true))
            {
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    // Any line containing the tag anywhere is replaced whole, including tag lines
                    // carried in from appended bodies.
                    if (line.Contains("number_of_runs:"))
                        outWriter.WriteLine("number_of_runs:" + runCount.ToString("F0"));
                    else
                        outWriter.WriteLine(line);
                }
            }

            outWriter.Close();
            // The temp file is deleted only after the output writer has been closed.
            File.Delete(inFilePath);
        }
    }
}
