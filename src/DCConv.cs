/*
 * Converts a delimited text file into a fixed-width text file, using a separate comma-delimited
 * structure file in which each line gives a column code, a 1-based start position, a width and a
 * type code. Main turns the command-line switches into an ImportCSV instance and calls Import.
 * Import reads the structure file first, builds a record class from it at run time, reads the
 * input with that class and writes one padded output line per input record. The process exits with
 * code 0 on success, 1 when a required parameter is missing and 2 when the import throws.
 */
using FileHelpers;
using FileHelpers.Dynamic;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Reflection;

namespace DCConv
{

    /// <summary>
    /// Сравнява структура данни в CSV и описаните колонки.
    /// структура данни в csv файл - хоризонтални колони
    /// описателен файл - вертикален списък
    /// формат на описателен файл 1 запис/ред: code,start_pos,length,type
    /// </summary>
    public class ImportCSV
    {

        /// <summary>
        /// Описание на полетата от файла с описание
        /// </summary>
        [DelimitedRecord(",")]
        private class imp_field
        {
            public string fld_code;
            public int fld_start_pos;
            public int fld_length;
            public string fld_type;
        }


        /// <summary>
        /// These settings are set only by the constructor and are read by Import.
        /// </summary>
        public string filename;
        public string structfilename;
        public string delimiter;
        public string outputfilename;
        public bool skipfirst;
        public bool trdecsep;

        /// <summary>
        /// Инициализира ипорт на csv
        /// </summary>
        public ImportCSV(string afilename, string astruct, string adel, string aout, bool atrdecsep, bool askipfirst)
        {
            filename = afilename;
            structfilename = astruct;
            delimiter = adel;
            outputfilename = aout;
            trdecsep = atrdecsep;
            skipfirst = askipfirst;
        }

        /// <summary>
        /// Import must read the structure list before building the record class, because the same
        /// list supplies both the column names for parsing and the positions and widths for output.
        /// </summary>
        public void Import()
        {
            Console.WriteLine("Моля, изчакайте");
            FileHelperEngine<imp_field> engine = new FileHelperEngine<imp_field>();


            List<imp_field> listfields = new List<imp_field>(engine.ReadFile(structfilename));


            // Columns are added in structure-file order, so the input's columns must come in that
            // order. Every column is read as a string, and the type code only changes the parsing
            // options and the output formatting.
            DelimitedClassBuilder cb = new DelimitedClassBuilder("ImpClass", delimiter);
            cb.IgnoreFirstLines = skipfirst ? 1 : 0;
            cb.IgnoreEmptyLines = true;
            // With properties turned off, the columns stay public fields, which is why GetField
            // can find them below.
            cb.GenerateProperties = false;


            foreach (imp_field f in listfields)
            {
                /*если има кавички - онова, което е в тях */
                cb.AddField(f.fld_code, typeof(string));
                // Type S columns are trimmed on both sides and may be quoted. A quoted value may
                // span several lines.
                if (f.fld_type == "S")
                {
                    cb.LastField.TrimMode = TrimMode.Both;
                    cb.LastField.FieldQuoted = true;
                    cb.LastField.QuoteMode = QuoteMode.OptionalForBoth;
                    cb.LastField.QuoteMultiline = MultilineMode.AllowForBoth;
                }
            }

            Type recordType = cb.CreateRecordClass();

            // The separator comes from the current thread's culture and is used only for N columns
            // when trdecsep is set.
            string decimalsepar = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            FileHelperEngine fhEngine = new FileHelperEngine(recordType);
            object[] impdata = fhEngine.ReadFile(filename);
            StringBuilder outstring;
            FieldInfo field;
            string fval;

            // Any existing output file is overwritten, and the text is written in code page 1251.
            using (StreamWriter sw = new StreamWriter(outputfilename, false, Encoding.GetEncoding(1251)))
            {
                foreach (object row in impdata)
                {
                    outstring = new StringBuilder("");
                    // за всяка колона
                    foreach (imp_field impf in listfields)
                    {
                        // If no field of this name exists on the record, the column is written as
                        // blanks of its width.
                        field = row.GetType().GetField(impf.fld_code);
                        if (field != null)
                        {
                            fval = field.GetValue(row).ToString();
                        }
                        else
                        {
                            fval = "";
                        }
                        /* strnumber */
                        if (impf.fld_type.Equals("N") && trdecsep)
                        {
                            // For example, "12.50" becomes "12,50" when the culture's decimal
                            // separator is a comma.
                            fval = fval.Replace(@".", decimalsepar);
                        }

                        // Start positions are 1-based. If fld_start_pos is 10 and the line is 3
                        // characters long, 6 spaces are added so that the value starts in column
                        // 10. If the line is already 9 or more characters long, nothing is added
                        // and the value follows directly.
                        if (outstring.Length < impf.fld_start_pos - 1)
                        {
                            outstring.Append(new String(' ', (impf.fld_start_pos - outstring.Length - 1)));
                        }
                        // PadRight only makes a value longer, so a value wider than fld_length is
                        // written whole and later columns move right.
                        outstring.Append(fval.PadRight(impf.fld_length));
                    }
                    sw.WriteLine(outstring.ToString());
                }
            }
        }
    }


    class Program
    {
        static void Main(string[] args)
        {
            string infile = "";
            string structfile = "";
            string delimiter = "";
            string outputfile = "";
            bool transdec = false;
            bool skipfirst = false;

            for (int i = 0; i < args.Length; i++)
            {
                // These four switches take the next argument as their value, and the index skips
                // past that value.
                if (args[i].ToLower().Equals(@"-i") ||
                    args[i].ToLower().Equals(@"-s") ||
                    args[i].ToLower().Equals(@"-o") ||
                    args[i].ToLower().Equals(@"-x"))
                {
                    if (i + 1 >= args.Length)
                    {
                        Console.WriteLine("Непълен набор параметри. Натиснете Enter за край.");
                        Console.ReadLine();
                        Environment.Exit(1);
                        return;
                    }
                    else
                    {
                        i++;
                        if (args[i - 1].ToLower().Equals(@"-i"))
                        {
                            // File paths are trimmed and upper-cased before use.
                            infile = args[i].Trim().ToUpper();
                        }
                        else if (args[i - 1].ToLower().Equals(@"-s"))
                        {
                            structfile = args[i].Trim().ToUpper();
                        }
                        else if (args[i - 1].ToLower().Equals(@"-o"))
                        {
                            outputfile = args[i].Trim().ToUpper();
                        }
                        else
                        {
                            // The -x value is kept exactly as given, without trimming.
                            delimiter = args[i];
                        }
                    }
                }
                // -d turns on decimal separator replacement, and -k skips the first input line.
                if (args[i].ToLower().Equals(@"-d"))
                {
                    transdec = true;
                }
                if (args[i].ToLower().Equals(@"-k"))
                {
                    skipfirst = true;
                }
            }
            // The input, output and structure files are all required. A missing one prints a
            // message, waits for Enter and exits with code 1.
            if (String.IsNullOrEmpty(infile))
            {
                Console.WriteLine("Непълен набор параметри. Натиснете Enter за край.");
                Console.ReadLine();
                Environment.Exit(1);
                return;
            }

            if (String.IsNullOrEmpty(outputfile))
            {
                Console.WriteLine("Непълен набор параметри. Натиснете Enter за край.");
                Console.ReadLine();
                Environment.Exit(1);
                return;
            }
            if (String.IsNullOrEmpty(structfile))
            {
                Console.WriteLine("Непълен набор параметри. Натиснете Enter за край.");
                Console.ReadLine();
                Environment.Exit(1);
                return;
            }

            // When no delimiter is given, a comma is used.
            if (String.IsNullOrEmpty(delimiter))
            {
                delimiter = ",";
            }

            ImportCSV import = new ImportCSV(infile, structfile, delimiter, outputfile, transdec, skipfirst);
            try
            {
                import.Import();
            }
            catch (Exception ex)
            {
                // Any exception from Import is printed in full, then the program waits for Enter
                // and exits with code 2.
                Console.WriteLine(ex.ToString());
                Console.WriteLine("Натиснете Enter за край.");
                Console.ReadLine();
                Environment.Exit(2);
                return;
            }
            Environment.Exit(0);
        }
    }
}
