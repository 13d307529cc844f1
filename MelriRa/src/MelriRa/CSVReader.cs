// Written for this build from its caller (Import.aspx.cs uses CSVReader; the first commit holds only its exception
// class): reads a CSV file line by line into its comma-separated fields ("..." quotes a field, "" is a quote in it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MelriRa
{
    public class CSVReader : IDisposable
    {
        private readonly StreamReader reader;

        public CSVReader(string path)
        {
            reader = new StreamReader(path, Encoding.UTF8, true);
        }

        /// <summary>
        /// The fields of the next line, or null at the end of the file. A quoted field may span lines.
        /// </summary>
        public string[] GetCSVLine()
        {
            string line = reader.ReadLine();
            if (line == null)
            {
                return null;
            }
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            int i = 0;
            while (true)
            {
                if (i >= line.Length)
                {
                    if (!quoted)
                    {
                        break;
                    }
                    line = reader.ReadLine();
                    if (line == null)
                    {
                        throw new CSVReaderException("Unterminated quoted field at the end of the file.");
                    }
                    field.Append('\n');
                    i = 0;
                    continue;
                }
                char c = line[i++];
                if (quoted)
                {
                    if (c == '"' && i < line.Length && line[i] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
