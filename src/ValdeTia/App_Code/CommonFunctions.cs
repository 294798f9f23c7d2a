using Newtonsoft.Json;
using System.Data;

namespace AppHelper
{
    /// <summary>
    /// Functions shared by the JSON answers
    /// </summary>
    public class CommonFunctions
    {
        /// <summary>
        /// Writes the table as a JSON array of row objects, column name to value
        /// </summary>
        public string SerializeToJson(DataTable dt)
        {
            // Newtonsoft writes a DataTable as an array of row objects, so a table with no rows
            // gives an empty array.
            return JsonConvert.SerializeObject(dt);
        }
    }
}
