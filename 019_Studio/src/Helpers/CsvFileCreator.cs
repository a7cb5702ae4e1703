/*
 * Writes a DataTable's rows to a UTF-8 text file as semicolon-separated lines, one line per row,
 * replacing any existing content. Column names are not written.
 */
using System.Data;
using System.IO;
using System.Text;

namespace Studio.Helpers;

internal static class CsvFileCreator
{
    internal static void SaveDataTableInFile(DataTable data, string filePath)
    {
        using var streamWriter = new StreamWriter(filePath, append: false, encoding: Encoding.UTF8);
        foreach (DataRow row in data.Rows)
        {
            streamWriter.WriteLine(string.Join(';', row.ItemArray));
        }
    }
}
