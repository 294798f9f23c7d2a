/*
 * Calls each information web method through Call with one parent's request and compares the answer
 * columns, in order, with the fixture rows for that parent and the two children. Column turns a
 * named answer array into one column's values so a whole list is checked with one assert. Most
 * tests only read; SendDeliveryReport_JSON writes a receipt time and reads it back with Sql.
 * Methods that take no request are called directly and their string parsed.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static ValdeTia.Tests.AppCalls;

namespace ValdeTia.Tests
{
    /// <summary>
    /// Student, bus, route, school, attendance, messages and the school's pages, for parent 5550100001 and his two children
    /// </summary>
    public class InformationTests
    {
        /// <summary>
        /// Shared request for most tests; every method gets the same members, AppVersion included,
        /// whatever it reads.
        /// </summary>
        static readonly object Parent = new { MobileNo = "5550100001", AppVersion = "1.0", SchoolCode = "A001" };

        /// <summary>
        /// Keeps row order, and throws if the answer has no such array, since Select rejects a null
        /// source.
        /// </summary>
        static string[] Column(JObject answer, string array, string column)
        {
            return answer[array].Select(row => (string)row[column]).ToArray();
        }

        [Fact]
        public void GetStudentDetails_V4_JSON_lists_the_parents_children()
        {
            JObject answer = Call(Api.GetStudentDetails_V4_JSON, Parent);

            Assert.Equal("Success", (string)answer["responsemsg"]);
            Assert.Equal(new[] { "Asha", "Bala" }, Column(answer, "studentdetails", "studentname"));
        }

        [Fact]
        public void A_mobile_with_no_children_gets_no_record()
        {
            // A parent without children still gets the mobile echoed back and an empty busdetails
            // array, not a missing key.
            JObject answer = Call(Api.GetBusDetails_JSON, new { MobileNo = "5550109000", SchoolCode = "A001" });

            Assert.Equal("No record found", (string)answer["responsemsg"]);
            Assert.Equal("5550109000", (string)answer["returnmobileno"]);
            Assert.Empty(answer["busdetails"]);
        }

        [Fact]
        public void GetBusDetails_JSON_lists_the_childrens_buses()
        {
            JObject answer = Call(Api.GetBusDetails_JSON, Parent);

            Assert.Equal(new[] { "BUS-11", "BUS-12" }, Column(answer, "busdetails", "busno"));
            Assert.Equal("Ravi", (string)answer["busdetails"][0]["drivername"]);
        }

        [Fact]
        public void GetRouteMap_JSON_lists_the_stops_of_the_childrens_routes_in_order()
        {
            JObject answer = Call(Api.GetRouteMap_JSON, Parent);

            // Assert.Equal on arrays compares in order, so this fixes the stop sequence too.
            Assert.Equal(new[] { "Main Gate", "Lake View", "Hill Top" }, Column(answer, "routemapdetails", "stopname"));
        }

        [Fact]
        public void GetRouteMap_V1_JSON_adds_the_pickup_times()
        {
            JObject answer = Call(Api.GetRouteMap_V1_JSON, Parent);

            Assert.Equal(new[] { "07:10", "07:20", "07:05" }, Column(answer, "routemapdetails", "pickuptime"));
        }

        [Fact]
        public void GetTransportInfo_JSON_gives_each_childs_bus_and_stop()
        {
            JObject answer = Call(Api.GetTransportInfo_JSON, Parent);

            // One row per child, so stop and bus are read from the same rows in the same order.
            Assert.Equal(new[] { "Lake View", "Hill Top" }, Column(answer, "transportinfo", "stopname"));
            Assert.Equal(new[] { "BUS-11", "BUS-12" }, Column(answer, "transportinfo", "busno"));
        }

        [Fact]
        public void GetSchoolDetails_JSON_gives_the_school()
        {
            JObject answer = Call(Api.GetSchoolDetails_JSON, Parent);

            Assert.Equal("Green Valley School", (string)answer["schooldetails"][0]["schoolname"]);
        }

        [Fact]
        public void GetStudentSchoolAttd_JSON_lists_the_childrens_attendance()
        {
            JObject answer = Call(Api.GetStudentSchoolAttd_JSON, Parent);

            Assert.Equal(new[] { "Absent", "Present", "Present" }, Column(answer, "schoolattendance", "status"));
            // The first row's date must come out as year-month-day text.
            Assert.Equal("2026-12-02", (string)answer["schoolattendance"][0]["attdate"]);
        }

        [Fact]
        public void GetMessages_V1_JSON_gives_the_parents_messages_of_each_kind()
        {
            JObject answer = Call(Api.GetMessages_V1_JSON, Parent);
            // A second parent with only a circular message: the bus and school arrays must still
            // be present and empty.
            JObject onlyCircular = Call(Api.GetMessages_V1_JSON, new { MobileNo = "5550100002", SchoolCode = "A001" });

            Assert.Equal(new[] { "School closed on Friday" }, Column(answer, "circular_msgs", "message"));
            Assert.Equal(new[] { "Bus BUS-11 is late" }, Column(answer, "bus_msgs", "message"));
            Assert.Equal(new[] { "Asha was absent today" }, Column(answer, "school_msgs", "message"));
            Assert.Equal(new[] { "Sports day on Monday" }, Column(onlyCircular, "circular_msgs", "message"));
            Assert.Empty(onlyCircular["bus_msgs"]);
            Assert.Empty(onlyCircular["school_msgs"]);
        }

        [Fact]
        public void TestWebMethod_gives_all_messages()
        {
            // Sent an empty string instead of a request, it still answers two circular messages.
            JObject answer = JObject.Parse(Api.TestWebMethod(""));

            Assert.Equal(2, answer["circular_msgs"].Count());
        }

        [Fact]
        public void SendDeliveryReport_JSON_stores_the_receipt_time()
        {
            // SMSID goes as text and names the message row read back below; the receipt time must
            // be stored exactly as sent.
            var report = new { MobileNo = "5550100002", IMEINo = "IMEI-2", RegID_PushNotification = "PUSH-2", SMSID = "4", ReceiveDateTime = "2026-12-03 09:05:00", SchoolCode = "A001" };

            JObject answer = Call(Api.SendDeliveryReport_JSON, report);

            Assert.Equal("Delivery report updated", (string)answer["responsemsg"]);
            Assert.Equal("2026-12-03 09:05:00", Sql("SELECT received_on FROM message WHERE sms_id = 4"));
        }

        [Fact]
        public void GetFAQ_JSON_lists_the_questions()
        {
            JObject answer = Call(Api.GetFAQ_JSON, new { SchoolCode = "A001" });

            // The array name is lower-cased while the Question column keeps its case, the
            // several-row single-table shape.
            Assert.Equal(new[] { "How do I register?", "Who sees the bus?" }, Column(answer, "questions", "Question"));
        }

        [Fact]
        public void GetAboutUs_JSON_gives_the_text()
        {
            // The one-row answer is a flat object keyed by the column name.
            JObject answer = JObject.Parse(Api.GetAboutUs_JSON());

            Assert.Equal("School bus app for parents.", (string)answer["AboutUs"]);
        }

        [Fact]
        public void GetACDYear_gives_the_students_academic_year()
        {
            // RegID picks the student; the academic year comes back as a flat ACDYEARID member.
            JObject answer = Call(Api.GetACDYear, new { MobileNo = "5550100001", SchoolCode = "A001", RegID = "R2" });

            Assert.Equal("2026", (string)answer["ACDYEARID"]);
        }

        [Fact]
        public void GetHomeWork_lists_the_homework_of_the_students_class_on_that_date()
        {
            // The date goes inside a nested homework object, and the two homework rows for it come
            // back in order.
            JObject answer = Call(Api.GetHomeWork, new { MobileNo = "5550100001", SchoolCode = "A001", RegID = "R1", ACDYEARID = "2026", homework = new { DT = "2026-12-01" } });

            Assert.Equal(new[] { "Page 12, sums 1-5", "Read chapter 3" }, Column(answer, "homework", "HWContent"));
        }

        [Fact]
        public void GetClassWork_gives_the_classwork_of_the_students_class_on_that_date()
        {
            JObject answer = Call(Api.GetClassWork, new { MobileNo = "5550100001", SchoolCode = "A001", RegID = "R1", ACDYEARID = "2026", classwork = new { DT = "2026-12-01" } });

            // One classwork row comes back as a flat CWContent member, not an array.
            Assert.Equal("Fractions", (string)answer["CWContent"]);
        }
    }
}
