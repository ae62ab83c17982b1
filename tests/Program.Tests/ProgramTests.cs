/*
 * Runs Program end to end against a throwaway folder: each test builds a control workbook with a
 * "Point" sheet and a tree of project files, feeds scripted console answers to Program.Main, and
 * checks which files end up in which folders. The answers are always the module number, then the
 * control, projects and results paths, then any module-specific prompt, then "n" to stop. The
 * directory is made in the constructor and removed recursively in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;

namespace ClassLibrary1.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance, so tests never share files, since xUnit builds a fresh instance
        /// for each test.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private string Control => Path.Combine(dir, "control.xlsx");
        private string Projects => Path.Combine(dir, "projects");
        private string Results => Path.Combine(dir, "results");
        private string Roll => Path.Combine(dir, "roll");

        public ProgramTests()
        {
            Directory.CreateDirectory(Results);
        }

        public void Dispose() => Directory.Delete(dir, true);

        // Each row is columns C, F and G of sheet "Point"; column E is filled on every data row.
        private void MakeControl(params string[][] rows)
        {
            using (XLWorkbook book = new XLWorkbook())
            {
                IXLWorksheet sheet = book.AddWorksheet("Point");
                sheet.Cell(1, "E").Value = "Name";
                // rows[i] fills sheet row i + 2, so rows[0] lands in row 2 under the header.
                for (int i = 0; i < rows.Length; i++)
                {
                    sheet.Cell(i + 2, "C").Value = rows[i][0];
                    sheet.Cell(i + 2, "E").Value = "Point " + i;
                    sheet.Cell(i + 2, "F").Value = rows[i][1];
                    sheet.Cell(i + 2, "G").Value = rows[i][2];
                }
                book.SaveAs(Control);
            }
        }

        private void MakeFiles(params string[] names)
        {
            foreach (string name in names)
            {
                string path = Path.Combine(Projects, name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Each file holds its own relative name, so it is non-empty and distinct from the
                // others.
                File.WriteAllText(path, name);
            }
        }

        private static string Run(string input)
        {
            StringWriter output = new StringWriter();
            // Main reads its answers line by line from this reader, and everything it prints is
            // collected in output.
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            Program.Main();
            return output.ToString();
        }

        private string Answers(int module) => $"{module}\n{Control}\n{Projects}\n{Results}\n";

        /// <summary>
        /// Lists only top-level file names, sorted, so files copied into subfolders don't show up
        /// here.
        /// </summary>
        private static string[] Files(string folder) => Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray();

        [Fact]
        public void Module1CopiesFirstMatchingXmlIntoColumnCFolder()
        {
            MakeControl(new[] { "A", "alpha", "" }, new[] { "", "beta", "" });
            // Two alpha XMLs exist but only one copy is expected in Results/A; beta.pdf must not
            // be copied.
            MakeFiles("p1/alpha_1.xml", "p1/deep/alpha_2.xml", "p2/beta.xml", "p2/beta.pdf");

            string output = Run(Answers(1) + "n\n");

            Assert.Contains("Прогрес: 100%", output);
            Assert.Single(Files(Path.Combine(Results, "A")));
            Assert.Equal(new[] { "beta.xml" }, Files(Results));
        }

        [Fact]
        public void Module2CopiesIntoResultsAndRollRowsIntoFolderAskedOnce()
        {
            // The later Files(Results) call only succeeds if the run creates the results folder
            // again.
            Directory.Delete(Results);
            MakeControl(new[] { "A", "alpha", "" }, new[] { "B", "beta", "Roll" }, new[] { "", "gamma", "Roll" });
            MakeFiles("alpha.xml", "beta.xml", "gamma.xml");

            // Two rows have "Roll" in column G, yet only one Roll path is supplied, so the prompt
            // must appear once.
            string output = Run(Answers(2) + Roll + "\nn\n");

            // Row "A" still lands in the results root, so module 2 does not use column C as a
            // subfolder.
            Assert.Equal(new[] { "alpha.xml" }, Files(Results));
            Assert.Equal(new[] { "beta.xml", "gamma.xml" }, Files(Roll));
            Assert.Single(output.Split('\n'), l => l.Contains("Виберіть папку для файлів з 'Roll':"));
        }

        [Fact]
        public void Module3CopiesXmlXlsxAndAllPdfsIntoColumnCFolder()
        {
            MakeControl(new[] { "B", "gamma", "" }, new[] { "", "delta", "" });
            MakeFiles("p/gamma.xml", "p/gamma.xlsx", "p/gamma_a.pdf", "q/deep/gamma_b.pdf", "q/delta.pdf");

            Run(Answers(3) + "n\n");

            Assert.Equal(new[] { "gamma.xlsx", "gamma.xml", "gamma_a.pdf", "gamma_b.pdf" }, Files(Path.Combine(Results, "B")));
            Assert.Equal(new[] { "delta.pdf" }, Files(Results));
        }

        [Fact]
        public void MenuRejectsOtherChoicesAndRunsAgainOnYes()
        {
            // 7 and x are rejected, each followed by three filler lines; y starts a second round
            // and n ends it.
            string output = Run("7\na\nb\nc\ny\nx\na\nb\nc\nn\n");

            Assert.Equal(2, output.Split('\n').Count(l => l.Contains("Невірний вибір програми.")));
            Assert.EndsWith("Програма завершила роботу." + Environment.NewLine, output);
        }

        [Fact]
        public void KeywordMatchesAnywhereInNameIgnoringCaseInSubfolders()
        {
            MakeFiles("x/deep/OLD_Abc_v2.xml", "x/abc.pdf", "y/zabcz.pdf");

            // "aBC" matches "OLD_Abc_v2.xml" two folders down, so the match is case-insensitive,
            // works on any part of the name, and searches subfolders.
            Assert.Equal(Path.Combine(Projects, "x/deep/OLD_Abc_v2.xml"), Program.SearchFileRecursive(Projects, "aBC", "xml"));
            Assert.Equal(2, Program.SearchFilesWithKeyword(Projects, "ABC", "pdf").Count);
            // A null keyword gives an empty list rather than an exception.
            Assert.Empty(Program.SearchFilesWithKeyword(Projects, null, "pdf"));
        }

        [Fact]
        public void KeywordThatMatchesNothingOrIsEmptyCopiesNothing()
        {
            // The first row's keyword matches nothing, and the second row has an empty keyword.
            MakeControl(new[] { "", "zzz", "" }, new[] { "", "", "" });
            MakeFiles("alpha.xml");

            string output = Run(Answers(2) + "n\n");

            Assert.Empty(Files(Results));
            Assert.Contains($"Файл з ключовим словом zzz не знайдено у {Projects}", output);
        }
    }
}
