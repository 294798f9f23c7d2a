using System;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValdeTia;

namespace ValdeTia.Tests
{
    /// <summary>
    /// Calls the web methods as the app does, on the rows of tests/fixture.sql
    /// </summary>
    static class AppCalls
    {
        public static readonly app_json_param Api = new app_json_param();

        /// <summary>
        /// The web method's answer to the app's JSON made from the model
        /// </summary>
        public static JObject Call(Func<string, string> webMethod, object model)
        {
            // The answer must be a JSON object, or Parse throws.
            return JObject.Parse(webMethod(JsonConvert.SerializeObject(model)));
        }

        /// <summary>
        /// The first value that the query selects in MariaDB
        /// </summary>
        public static string Sql(string query)
        {
            // -N drops the column headers and -B gives bare tab-separated output against the
            // busapp database, so a single selected value comes back alone.
            var mysql = Process.Start(new ProcessStartInfo("mysql", "-N -B busapp") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false });
            mysql.StandardInput.Write(query);
            // Closing standard input ends the mysql session. Without it ReadToEnd would wait
            // forever.
            mysql.StandardInput.Close();
            // Trim removes the trailing newline, and a query that selects no rows gives an empty
            // string.
            string value = mysql.StandardOutput.ReadToEnd().Trim();
            mysql.WaitForExit();
            return value;
        }
    }
}
