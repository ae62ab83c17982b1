/*
 * Console tool that reads rows of the "Point" sheet in a control workbook through Excel interop
 * and copies project files that match each row into result folders. Main asks for a module number
 * and three paths, runs one of three modules, and repeats while the user answers "y". Each module
 * opens the workbook read-only, walks from row 2 to the last filled cell of column E, and takes
 * the keyword from column F. It searches projectsFolder and all its subfolders for file names that
 * contain that keyword, and copies each hit with overwrite. The 'Roll' folder answer is kept in a
 * local string passed by ref to GetRollFolder, so it is asked at most once per module run if the
 * answer is not empty.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace ClassLibrary1
{
    /// <summary>
    /// Holds the search helpers, the three copy modules and the console menu; no state is shared
    /// between calls beyond what each method passes along.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Returns the first file in folderPath or its subfolders whose name holds keyword,
        /// ignoring case, or an empty string if none does. The search is by substring, so keyword
        /// "A1" also matches "A10.xml".
        /// A null or empty keyword matches no file.
        /// </summary>
        public static string SearchFileRecursive(string folderPath, string keyword, string fileExt)
        {
            // Пошук файлів за розширенням з ключовим словом
            string[] files = Directory.GetFiles(folderPath, $"*.{fileExt}", SearchOption.AllDirectories);
            // checked makes the counter throw OverflowException instead of wrapping; the loop ends
            // at the first match.
            for (int i = 0; i < files.Length; i = checked(i + 1))
            {
                string filePath = files[i];
                // "First" follows the order Directory.GetFiles returns, which is not sorted, so
                // with several matches the chosen file can vary.
                if (!string.IsNullOrEmpty(keyword) && Path.GetFileName(filePath).IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return filePath;
                }
            }
            return string.Empty;
        }

        // Пошук усіх файлів, які містять ключове слово, і повертає їх у списку
        public static List<string> SearchFilesWithKeyword(string folderPath, string keyword, string fileExt)
        {
            // Same test as SearchFileRecursive, but it keeps every match; it returns an empty
            // list, not null, when nothing matches or keyword is null or empty.
            List<string> foundFiles = new List<string>();
            string[] files = Directory.GetFiles(folderPath, $"*.{fileExt}", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i = checked(i + 1))
            {
                string filePath = files[i];
                if (!string.IsNullOrEmpty(keyword) && Path.GetFileName(filePath).IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    foundFiles.Add(filePath);
                }
            }
            return foundFiles;
        }

        /// <summary>
        /// Copies, for each row, the first XML file that matches column F into
        /// resultsFolder\&lt;column C value&gt;.
        /// </summary>
        public static void XMLCopyInFolderAEMModule(string controlFilePath, string projectsFolder, string resultsFolder)
        {
            // Ініціалізація Excel додатку
            Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();
            // Close and Quit run in finally blocks, so an exception below leaves no hidden Excel
            // process holding the control file open.
            try
            {
                // ReadOnly lets the workbook open even while another user has it open, and no
                // change can be written back.
                Microsoft.Office.Interop.Excel.Workbook workbook = excelApp.Workbooks.Open(controlFilePath, ReadOnly: true);
                try
                {
                    Microsoft.Office.Interop.Excel.Worksheet worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Sheets["Point"];

                    // Same as pressing Ctrl+Up from the sheet's last row in column E: it gives the
                    // last non-empty row of E. If E is filled down to row 40, totalRows is 40 and
                    // rows 2 to 40 are read. If E is empty, it lands on row 1 and the loop does
                    // not run.
                    int totalRows = Conversions.ToInteger(NewLateBinding.LateGet(NewLateBinding.LateGet(worksheet.Cells[worksheet.Rows.Count, "E"], null, "End", new object[] { XlDirection.xlUp }, null, null, null), null, "Row", new object[0], null, null, null));
                    // Lives only for this call, so each run of a module asks for the 'Roll' folder
                    // again.
                    string rollFolderPath = string.Empty; // Для зберігання шляху до папки з 'Roll'

                    // Row 1 is the header, so data starts at row 2.
                    for (int row = 2; row <= totalRows; row++)
                    {
                        // Показуємо прогрес у консолі
                        UpdateProgress(row - 1, totalRows - 1);

                        // An empty F cell gives a null keyword, which matches no file, so the row copies
                        // nothing.
                        string keyword = Conversions.ToString(NewLateBinding.LateGet(worksheet.Cells[row, "F"], null, "Value", new object[0], null, null, null));
                        // A null C value becomes "", and Path.Combine(resultsFolder, "") returns
                        // resultsFolder, so rows without a C value copy straight into
                        // resultsFolder.
                        string targetFolder = Path.Combine(resultsFolder, Conversions.ToString(NewLateBinding.LateGet(worksheet.Cells[row, "C"], null, "Value", new object[0], null, null, null)) ?? string.Empty);

                        // Перевіряємо, чи є папка для копіювання 'Roll'
                        if (Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(worksheet.Cells[row, "G"], null, "Value", new object[0], null, null, null), "Roll", false))
                        {
                            // The G test compares in binary mode (TextCompare false), so only the
                            // exact text "Roll" counts, not "roll". The folder is asked for on the
                            // first such row only.
                            GetRollFolder(ref rollFolderPath);
                        }

                        // Runs before the search, so a folder is made for a row even when no file
                        // is found; it does nothing if the folder exists.
                        Directory.CreateDirectory(targetFolder);
                        // Each row scans the whole projects tree again, so run time grows with
                        // rows times files.
                        string filePath = SearchFileRecursive(projectsFolder, keyword, "xml");

                        if (!string.IsNullOrEmpty(filePath))
                        {
                            // Overwrite is on: two rows that lead to the same file name in the
                            // same folder leave the later copy.
                            File.Copy(filePath, Path.Combine(targetFolder, Path.GetFileName(filePath)), true);
                            Console.WriteLine($"Файл {Path.GetFileName(filePath)} успішно скопійовано до {targetFolder}");
                        }
                        else
                        {
                            Console.WriteLine($"Файл з ключовим словом {keyword} не знайдено у {projectsFolder}");
                        }
                    }
                }
                finally
                {
                    // Closing without saving leaves the control file unchanged.
                    workbook.Close(false);
                }
            }
            finally
            {
                // Quit runs after workbook.Close, because the inner finally finishes first.
                excelApp.Quit();
            }
        }

        /// <summary>
        /// Copies the first matching XML for each row flat into resultsFolder, or into the 'Roll'
        /// folder for rows whose G is "Roll"; column C is not read.
        /// </summary>
        public static void XMLCopyInFolderModule(string controlFilePath, string projectsFolder, string resultsFolder)
        {
            // Ініціалізація Excel додатку
            Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();
            try
            {
                Microsoft.Office.Interop.Excel.Workbook workbook = excelApp.Workbooks.Open(controlFilePath, ReadOnly: true);
                try
                {
                    Microsoft.Office.Interop.Excel.Worksheet worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Sheets["Point"];

                    int totalRows = Conversions.ToInteger(NewLateBinding.LateGet(NewLateBinding.LateGet(worksheet.Cells[worksheet.Rows.Count, "E"], null, "End", new object[] { XlDirection.xlUp }, null, null, null), null, "Row", new object[0], null, null, null));
                    string rollFolderPath = string.Empty; // Для зберігання шляху до папки з 'Roll'

                    // Row 1 is the header here too.
                    for (int row = 2; row <= totalRows; row++)
                    {
                        // Показуємо прогрес у консолі
                        UpdateProgress(row - 1, totalRows - 1);

                        // A null keyword from an empty F cell finds no file and only prints the
                        // not-found line.
                        string keyword = Conversions.ToString(NewLateBinding.LateGet(worksheet.Cells[row, "F"], null, "Value", new object[0], null, null, null));

                        // Перевіряємо, чи є папка для копіювання 'Roll'
                        string targetFolder = Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(worksheet.Cells[row, "G"], null, "Value", new object[0], null, null, null), "Roll", false) ?
                                       GetRollFolder(ref rollFolderPath) :
                                       resultsFolder;

                        // XML only; this module copies no other type.
                        string filePath = SearchFileRecursive(projectsFolder, keyword, "xml");

                        if (!string.IsNullOrEmpty(filePath))
                        {
                            // File.Copy does not create missing folders. An empty 'Roll' answer names
                            // no folder, and the file goes to the working folder.
                            if (!string.IsNullOrEmpty(targetFolder))
                            {
                                Directory.CreateDirectory(targetFolder);
                            }
                            File.Copy(filePath, Path.Combine(targetFolder, Path.GetFileName(filePath)), true);
                            Console.WriteLine($"Файл {Path.GetFileName(filePath)} успішно скопійовано до {targetFolder}");
                        }
                        else
                        {
                            Console.WriteLine($"Файл з ключовим словом {keyword} не знайдено у {projectsFolder}");
                        }
                    }
                }
                finally
                {
                    workbook.Close(false);
                }
            }
            finally
            {
                excelApp.Quit();
            }
        }

        /// <summary>
        /// For each row, copies the first matching XML, the first matching XLSX and every matching
        /// PDF into resultsFolder\&lt;column C value&gt;.
        /// </summary>
        public static void XMLWithExcelAndPDFModule(string controlFilePath, string projectsFolder, string resultsFolder)
        {
            // Ініціалізація Excel додатку
            Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();
            try
            {
                Microsoft.Office.Interop.Excel.Workbook workbook = excelApp.Workbooks.Open(controlFilePath, ReadOnly: true);
                try
                {
                    Microsoft.Office.Interop.Excel.Worksheet worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Sheets["Point"];

                    int totalRows = Conversions.ToInteger(NewLateBinding.LateGet(NewLateBinding.LateGet(worksheet.Cells[worksheet.Rows.Count, "E"], null, "End", new object[] { XlDirection.xlUp }, null, null, null), null, "Row", new object[0], null, null, null));
                    string rollFolderPath = string.Empty; // Для зберігання шляху до папки з 'Roll'

                    for (int row = 2; row <= totalRows; row++)
                    {
                        // Показуємо прогрес у консолі
                        UpdateProgress(row - 1, totalRows - 1);

                        string keyword = Conversions.ToString(NewLateBinding.LateGet(worksheet.Cells[row, "F"], null, "Value", new object[0], null, null, null));
                        string targetFolder = Path.Combine(resultsFolder, Conversions.ToString(NewLateBinding.LateGet(worksheet.Cells[row, "C"], null, "Value", new object[0], null, null, null)) ?? string.Empty);

                        // Перевіряємо, чи є папка для копіювання 'Roll'
                        if (Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(worksheet.Cells[row, "G"], null, "Value", new object[0], null, null, null), "Roll", false))
                        {
                            GetRollFolder(ref rollFolderPath);
                        }

                        Directory.CreateDirectory(targetFolder);

                        // Копіювання файлів XML, Excel, та PDF
                        CopyFileType(projectsFolder, targetFolder, keyword, "xml");
                        // Same lookup as for XML: only the first matching workbook is copied.
                        CopyFileType(projectsFolder, targetFolder, keyword, "xlsx");
                        // PDFs are the only type where all matches are copied. Matches with the
                        // same name from different subfolders overwrite each other, and the last
                        // one in search order wins.
                        CopyAllFilesWithKeyword(projectsFolder, targetFolder, keyword, "pdf");
                    }
                }
                finally
                {
                    workbook.Close(false);
                }
            }
            finally
            {
                excelApp.Quit();
            }
        }

        /// <summary>
        /// Copies the first file with this extension whose name holds keyword, and prints a line
        /// either way.
        /// </summary>
        public static void CopyFileType(string projectsFolder, string destFolder, string keyword, string fileType)
        {
            string filePath = SearchFileRecursive(projectsFolder, keyword, fileType);
            if (!string.IsNullOrEmpty(filePath))
            {
                // destFolder must already exist, since File.Copy does not create it; the modules
                // call Directory.CreateDirectory first.
                File.Copy(filePath, Path.Combine(destFolder, Path.GetFileName(filePath)), true);
                Console.WriteLine($"Файл {Path.GetFileName(filePath)} скопійовано до {destFolder}");
            }
            else
            {
                Console.WriteLine($"Файл з ключовим словом {keyword} не знайдено у {projectsFolder}");
            }
        }

        /// <summary>
        /// Copies every match. Unlike CopyFileType, it prints nothing when there is no match.
        /// </summary>
        public static void CopyAllFilesWithKeyword(string projectsFolder, string destFolder, string keyword, string fileType)
        {
            List<string> foundFiles = SearchFilesWithKeyword(projectsFolder, keyword, fileType);
            foreach (string filePath in foundFiles)
            {
                File.Copy(filePath, Path.Combine(destFolder, Path.GetFileName(filePath)), true);
                Console.WriteLine($"Файл {Path.GetFileName(filePath)} скопійовано до {destFolder}");
            }
        }

        /// <summary>
        /// Row r of a run with totalRows rows is passed as (r-1, totalRows-1). With 5 rows, row 3
        /// gives 2/4 = 50%. total is 0 only when totalRows is 1, and then the loop never calls
        /// this, so there is no division by zero.
        /// </summary>
        public static void UpdateProgress(int current, int total)
        {
            double progress = ((double)current / total) * 100; // Обчислюємо відсоток прогресу
            // \r moves the cursor back to the line start, so the next call writes over this one.
            // Math.Round rounds halves to even: 12.5 prints as 12.
            Console.Write($"Прогрес: {Math.Round(progress)}% \r"); // Виводимо відсоток прогресу
        }

        /// <summary>
        /// Asks only while the stored path is null or empty. An empty answer is therefore asked
        /// again on the next 'Roll' row. The answer is used as typed, without checks.
        /// </summary>
        public static string GetRollFolder(ref string rollFolderPath)
        {
            if (string.IsNullOrEmpty(rollFolderPath))
            {
                Console.WriteLine("Виберіть папку для файлів з 'Roll':");
                rollFolderPath = Console.ReadLine();
            }
            return rollFolderPath;
        }

        /// <summary>
        /// Excel interop is a COM component, and the main thread runs in a single-threaded
        /// apartment for it.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Switch для вибору програми
            do
            {
                // The menu runs once per pass of the loop; all three paths are asked again each
                // time.
                Console.WriteLine("Оберіть програму для запуску:");
                Console.WriteLine("1. XMLCopyInFolderAEMModule");
                Console.WriteLine("2. XMLCopyInFolderModule");
                Console.WriteLine("3. XMLWithExcelAndPDFModule");

                // Text that is not a whole number gives 0. Like other numbers than 1–3, it reaches
                // the default case.
                int.TryParse(Console.ReadLine(), out int moduleChoice);

                // Введення шляхів
                Console.WriteLine("Виберіть файл Control (введіть шлях до Excel файлу):");
                // None of the three paths is checked here. A bad path fails inside the module,
                // when Excel opens the file or the folders are searched.
                string controlFilePath = Console.ReadLine();

                Console.WriteLine("Виберіть папку, де містяться папки проектів (серверний шлях підтримується):");
                string projectsFolder = Console.ReadLine();

                Console.WriteLine("Виберіть папку для копіювання результатів:");
                string resultsFolder = Console.ReadLine();

                // Виклик обраного модуля
                switch (moduleChoice)
                {
                    // Each case gets the same three paths; only the module differs.
                    case 1:
                        XMLCopyInFolderAEMModule(controlFilePath, projectsFolder, resultsFolder);
                        break;
                    case 2:
                        XMLCopyInFolderModule(controlFilePath, projectsFolder, resultsFolder);
                        break;
                    case 3:
                        XMLWithExcelAndPDFModule(controlFilePath, projectsFolder, resultsFolder);
                        break;
                    // Paths are still asked before an invalid choice is reported, because the
                    // switch comes after all input.
                    default:
                        Console.WriteLine("Невірний вибір програми.");
                        break;
                }

                // ToLower makes "Y" count too; any other answer ends the loop.
                Console.WriteLine("Бажаєте запустити іншу програму? (y/n)");
            } while (Console.ReadLine().ToLower() == "y");
            // Printed once, after the user declines to run another module.
            Console.WriteLine("Програма завершила роботу.");

        }
    }
}
