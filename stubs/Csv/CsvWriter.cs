// Stand-in for the Csv package (Csv.CsvWriter), which the registry does not serve: only the member that
// the add-in calls. It hands the writing on to CsvHelper.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CsvHelper;

namespace Csv
{
    public static class CsvWriter
    {
        public static string WriteToText(string[] headers, IEnumerable<string[]> lines, char separator = ',')
        {
            using var text = new StringWriter();
            using (var csv = CsvHelper.CsvWriter.Create(text, new CsvWriterOptions { Separator = separator }, true))
            {
                foreach (var line in lines.Prepend(headers))
                    csv.WriteRecord(line);
            }
            return text.ToString();
        }
    }
}
