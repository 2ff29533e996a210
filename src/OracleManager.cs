/*
 * Static helpers for Oracle: reading alias names from a names file and building pooled connection
 * strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Brarovo.Framework.Common;

namespace Brarovo.Integration.JDE
{
    //
    // Вспомогательный класс для работы с Oracle
    //
    public class OracleManager
    {
        readonly static LogWrapper logWrapper = new LogWrapper(typeof(OracleManager));

        /// <summary>
        /// Returns an empty list for a missing or empty file, and also on any error, which is
        /// logged rather than thrown.
        /// </summary>
        public static List<string> LoadTNSNames(string file)
        {
            var result = new List<string>();

            try
            {
                // A match begins at the start of the text or after a newline. It skips whitespace
                // and one character that is not '(', then takes letters, digits, _ and dots. Each
                // match is trimmed and upper-cased.
                string pattern = "(?:^|[\\n])[\\s]*[^\\(][a-zA-Z0-9_.]+[\\s]*";
                var path = Path.GetFullPath(file);
                if (File.Exists(path))
                {
                    var info = new FileInfo(path);
                    if (info.Length > 0L)
                    {
                        foreach (Match match in Regex.Matches(File.ReadAllText(info.FullName), pattern))
                        {
                            result.Add(match.ToString().Trim().ToUpper());
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                logWrapper.Log.Error($"Couldn't load data from \"{file}\"", exception);
            }
            return result;
        }

        public static string CreateConnectionString(string dataSource, string userId, string userPass)
        {
            // Inserts the values as given. The pool holds 1 to 50 connections, grows by 3 and
            // shrinks by 1.
            return
                string.Format("Data Source={0};User Id={1};Password={2};Pooling=true;Min Pool Size=1;Max Pool Size=50;Incr Pool Size=3;Decr Pool Size=1;Connection Timeout=40;Connection Lifetime=180;", dataSource, userId, userPass);
        }
    }
}
