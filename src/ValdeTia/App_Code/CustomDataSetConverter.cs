using Newtonsoft.Json;
using System;
using System.Data;
using Newtonsoft.Json.Linq;

namespace ValdeTia
{
    /// <summary>
    /// This class converts multiple tables of a dataSet as tag - JSON to be in an array
    /// </summary>
    public class CustomDataSetConverter: JsonConverter
    {
        /// <summary>
        /// Name of the JSON property that holds the array of detail records
        /// </summary>
        public string arrayname { get; set; }

        /// <summary>
        /// Function to return whether the given type is a DataSet
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DataSet);
        }
        /// <summary>
        /// This function is written to collect Json objects from datasets and save it as an array in the JSON structure.
        /// </summary>
        /// <param name="writer">
        ///  The JsonWriter to write to
        /// </param>
        /// <param name="value"></param>
        /// <param name="serializer"></param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The cast expects a DataSet with at least two tables. CanConvert matches DataSet
            // exactly, so the serializer does not pick this converter for classes derived from
            // DataSet.
            DataSet dataSet = (DataSet)value;
            JObject jobject = new JObject();

            DataTable profdt = dataSet.Tables[0];
            foreach (DataColumn column in profdt.Columns)
            {
                // Only row 0 of the first table is read, so that table needs at least one row, and
                // any later rows are ignored. Captions are lowercased, so two columns that differ
                // only in case make Add throw.
                jobject.Add(column.Caption.ToLower(), profdt.Rows[0][column].ToString());
            }
            // To return an array of records to be saved in the array provided in the json object props
            JArray details = new JArray();
            DataTable detailsdt = dataSet.Tables[1];

            // Loop through detail rows
            foreach (DataRow row in detailsdt.Rows)
            {
                JObject detailobject = new JObject();
                foreach (DataColumn column in detailsdt.Columns)
                {
                    // Values go through ToString, so DBNull becomes an empty string and numbers
                    // and dates follow the current culture. The output holds no JSON numbers,
                    // booleans or nulls.
                    detailobject.Add(column.Caption.ToLower(), row[column].ToString());
                }
                details.Add(detailobject);
            }

            // This is added after the first-table fields, so a column whose lowercased caption
            // equals arrayname makes Add throw.
            jobject.Add(arrayname, details);
            jobject.WriteTo(writer);
        }

        /// <summary>
        /// Reading JSON is not supported by this converter
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        /// <returns></returns>
        public override Object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException("Reading JSON is not supported.");
        }

        
    }
}
