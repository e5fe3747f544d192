/*
 * Tests the CSV-to-fixed-width converter. The first test calls ImportCSV directly. The other tests
 * run DCConv.exe under mono in a fresh temp directory and check its exit code, console output and
 * written file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace DCConv.Tests
{
    public class DCConvTests
    {
        /// <summary>
        /// Expected output bytes are encoded with code page 1251, so the first test checks the
        /// file's encoding as well as its layout.
        /// </summary>
        static readonly Encoding Cp1251 = Encoding.GetEncoding(1251);

        static string NewDir()
        {
            // A GUID-named directory keeps each test's files apart; nothing deletes it afterwards.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Runs DCConv.exe under mono in dir, with no standard input; returns the exit code.</summary>
        static int Run(string dir, string args, out string output, string lang = "C.UTF-8")
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DCConv.exe") + "\" " + args)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            psi.EnvironmentVariables["LANG"] = lang;
            using (Process p = Process.Start(psi))
            {
                // Closing stdin at once makes any read of standard input see end of stream instead
                // of waiting.
                p.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a full pipe buffer cannot stall
                // both processes.
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void ConvertsToFixedWidthWindows1251()
        {
            string dir = NewDir();
            File.WriteAllText(Path.Combine(dir, "s.txt"), "NAME,1,10,S\nQTY,14,5,N\nCITY,20,6,S\n");
            File.WriteAllText(Path.Combine(dir, "i.csv"), "\"  Ivan, P \",12.5,София\n");
            string outfile = Path.Combine(dir, "o.txt");

            new ImportCSV(Path.Combine(dir, "i.csv"), Path.Combine(dir, "s.txt"), ",", outfile, false, false).Import();

            // Expected layout: "Ivan, P" (quotes and outer blanks gone, comma kept) padded to
            // column 13, "12.5" in columns 14–18, a blank, then "София " in columns 20–25.
            Assert.Equal(Cp1251.GetBytes("Ivan, P      12.5  София " + Environment.NewLine), File.ReadAllBytes(outfile));
        }

        [Fact]
        public void OptionsDelimiterSkipFirstAndDecimalSeparator()
        {
            string dir = NewDir();
            // Files are written in upper case while the arguments name them in lower case. The
            // checks on O.TXT and I.CSV expect the program to upper-case its paths.
            File.WriteAllText(Path.Combine(dir, "S.TXT"), "A,1,3,S\nB,4,5,N\n");
            File.WriteAllText(Path.Combine(dir, "I.CSV"), "a;b\nx;1.5\n");

            // Under the bg_BG locale, "1.5" is expected back as "1,5", and the header line "a;b"
            // is expected to be skipped.
            Assert.Equal(0, Run(dir, "-i i.csv -s s.txt -o o.txt -x ; -k -d", out _, "bg_BG.UTF-8"));

            Assert.Equal(new[] { "x  1,5  " }, File.ReadAllLines(Path.Combine(dir, "O.TXT")));
        }

        [Fact]
        public void MainErrorsExitWithTheirCodes()
        {
            string dir = NewDir();
            File.WriteAllText(Path.Combine(dir, "S.TXT"), "A,1,3,S\n");
            string output;

            Assert.Equal(1, Run(dir, "-i i.csv -s s.txt", out output));
            Assert.Contains("Непълен набор параметри", output);

            Assert.Equal(2, Run(dir, "-i i.csv -s s.txt -o o.txt", out output));
            // A missing input file is expected to show as exception text on standard output, with
            // exit code 2.
            Assert.Contains("FileNotFoundException: Could not find file \"" + Path.Combine(dir, "I.CSV"), output);
        }
    }
}
