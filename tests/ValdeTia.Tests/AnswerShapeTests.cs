/*
 * Feeds hand-built DataSets straight into the app_json_param formatting helpers, with no database,
 * to pin down how the number of tables and rows picks the JSON shape: status fields plus a named
 * array, separate message arrays, a flat object, or an empty one. It also checks the mobile
 * comparison and the error answer. The first table in each set plays the status row, so the order
 * of tables given to Sets matters.
 */
using System.Linq;
using System.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ValdeTia.Tests
{
    public class AnswerShapeTests
    {
        readonly app_json_param api = new app_json_param();

        /// <summary>
        /// Columns are added without a type and so hold strings; each row's values fill the columns
        /// in order.
        /// </summary>
        static DataTable Table(string[] columns, params object[][] rows)
        {
            var table = new DataTable();
            foreach (string column in columns) table.Columns.Add(column);
            foreach (object[] row in rows) table.Rows.Add(row);
            return table;
        }

        static DataTable Status(string mobile)
        {
            return Table(new[] { "ResponseMsg", "ReturnMobileNo" }, new object[] { "Success", mobile });
        }

        static DataSet Sets(params DataTable[] tables)
        {
            var ds = new DataSet();
            foreach (DataTable table in tables) ds.Tables.Add(table);
            return ds;
        }

        [Fact]
        public void Two_sets_give_the_status_fields_and_the_rows_in_the_named_array()
        {
            DataSet ds = Sets(Status("5550100001"), Table(new[] { "StudentName" }, new object[] { "Asha" }, new object[] { "Bala" }));

            JObject answer = JObject.Parse(api.get_DataSet_In_JSON_Formatted(ds, "StudentDetails"));

            Assert.Equal("Success", (string)answer["responsemsg"]);
            Assert.Equal("5550100001", (string)answer["returnmobileno"]);
            Assert.Equal(new[] { "Asha", "Bala" }, answer["studentdetails"].Select(row => (string)row["studentname"]));
        }

        [Fact]
        public void Four_sets_give_the_status_and_the_circular_bus_and_school_messages()
        {
            string[] columns = { "Message" };
            // Circular, bus and school messages come from the second, third and fourth tables; the
            // third has no rows, which still gives an empty bus_msgs array.
            DataSet ds = Sets(Status("5550100001"), Table(columns, new object[] { "circular" }), Table(columns), Table(columns, new object[] { "school" }));

            JObject answer = JObject.Parse(api.get_DataSet_In_JSON_JUSTFORMessage(ds, "Messages"));

            Assert.Equal("Success", (string)answer["responsemsg"]);
            Assert.Equal("circular", (string)answer["circular_msgs"][0]["message"]);
            Assert.Empty(answer["bus_msgs"]);
            Assert.Equal("school", (string)answer["school_msgs"][0]["message"]);
        }

        [Fact]
        public void One_table_of_one_row_gives_a_flat_object_of_several_rows_the_named_array_and_of_none_an_empty_object()
        {
            DataTable faq = Table(new[] { "Question" }, new object[] { "Q1" }, new object[] { "Q2" });
            JObject several = JObject.Parse(api.get_DataSet_In_JSON_Formatted(Sets(faq), "Questions"));
            JObject one = JObject.Parse(api.get_DataSet_In_JSON_Formatted(Sets(Status("5550100001")), "Password"));
            // A value holding brackets comes through whole under its column's key.
            JObject bracketed = JObject.Parse(api.get_DataSet_In_JSON_Formatted(Sets(Table(new[] { "AboutUs" }, new object[] { "Bus app [A001]" })), "AboutUs"));
            JObject none = JObject.Parse(api.get_DataSet_In_JSON_Formatted(Sets(Table(new[] { "Title" })), "HomeWork"));

            Assert.Equal(new[] { "Q1", "Q2" }, several["questions"].Select(row => (string)row["Question"]));
            Assert.Equal("Success", (string)one["responsemsg"]);
            Assert.Equal("5550100001", (string)one["returnmobileno"]);
            Assert.Equal("Bus app [A001]", (string)bracketed["AboutUs"]);
            Assert.Empty(none);
        }

        [Fact]
        public void An_answer_for_another_mobile_becomes_the_error_answer()
        {
            DataSet ds = Sets(Status("5550100002"), Table(new[] { "StudentName" }));

            // Compares the status row's ReturnMobileNo with the mobile asked for.
            Assert.True(api.Check_ReturnMobile_IsEqual(ds, "5550100002"));
            Assert.False(api.Check_ReturnMobile_IsEqual(ds, "5550100001"));
            JObject error = JObject.Parse(api.errorString("", "5550100001"));
            Assert.Equal("1", (string)error["errorno"]);
            Assert.Equal("error", (string)error["responsemsg"]);
            // A mobile holding a double quote must still give parseable JSON with the mobile
            // intact, and responsemsg carries "error" rather than the exception text.
            JObject failed = JObject.Parse(api.errorString("Could not find stored procedure 'x'", "55501\"00001"));
            Assert.Equal("error", (string)failed["responsemsg"]);
            Assert.Equal("55501\"00001", (string)failed["returnmobileno"]);
        }
    }
}
