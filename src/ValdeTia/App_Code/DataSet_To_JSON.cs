using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;


namespace ValdeTia
{
    /// <summary>
    /// This json converter creates the json structure as required for all notification messages.
    /// </summary>
    public class DataSet_To_JSON: JsonConverter
    {
        /// <summary>
        /// The Array Name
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
        /// This function is written to collect Json objects from datasets and save them as arrays in the JSON structure.
        /// </summary>
        /// <param name="writer">
        ///  The JsonWriter to write to
        /// </param>
        /// <param name="value"></param>
        /// <param name="serializer"></param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Expects at least four tables in this fixed order: header, circular, bus and school.
            // Any further tables are ignored, and the serializer skips classes derived from
            // DataSet because CanConvert matches the type exactly.
            DataSet dataSet = (DataSet)value;
            JObject jobject = new JObject();

            DataTable profdt = dataSet.Tables[0];
            foreach (DataColumn column in profdt.Columns)
            {
                // Only row 0 of the header table is used, and it must exist. Names are lowercased
                // captions, so captions that differ only in case collide and Add throws. DBNull
                // becomes an empty string, and numbers and dates are formatted with the current
                // culture.
                jobject.Add(column.Caption.ToLower(), profdt.Rows[0][column].ToString());
            }
            // To return an array of records to be saved in the array provided in the json object props
            JArray cirarray = new JArray();
            DataTable Cirdt = dataSet.Tables[1];

            // Loop through Circular rows
            foreach (DataRow row in Cirdt.Rows)
            {
                JObject cirobject = new JObject();
                foreach (DataColumn column in Cirdt.Columns)
                {
                    // Each message table becomes a flat array of objects with string values. An
                    // empty table yields an empty array, and the key is still written.
                    cirobject.Add(column.Caption.ToLower(), row[column].ToString());
                }
                cirarray.Add(cirobject);
            }

            // To return an array of records to be saved in the array provided in the json object props
            JArray busarray = new JArray();
            DataTable busdt = dataSet.Tables[2];
            // Loop through Bus rows
            foreach (DataRow row in busdt.Rows)
            {
                JObject busobject = new JObject();
                foreach (DataColumn column in busdt.Columns)
                {
                    busobject.Add(column.Caption.ToLower(), row[column].ToString());
                }
                busarray.Add(busobject);
            }

            // To return an array of records to be saved in the array provided in the json object props
            JArray schoolarray = new JArray();
            DataTable schooldt = dataSet.Tables[3];

            // Loop through School rows
            foreach (DataRow row in schooldt.Rows)
            {
                JObject schoolobject = new JObject();
                foreach (DataColumn column in schooldt.Columns)
                {
                    schoolobject.Add(column.Caption.ToLower(), row[column].ToString());
                }
                schoolarray.Add(schoolobject);
            }

            // These fixed keys come after the header fields, so a header column named
            // circular_msgs, bus_msgs or school_msgs makes Add throw.
            jobject.Add("circular_msgs", cirarray);
            jobject.Add("bus_msgs", busarray);
            jobject.Add("school_msgs", schoolarray);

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
