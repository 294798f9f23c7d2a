/*
 * Drives the account web methods end to end: each test builds an anonymous request model, sends it
 * as the app's JSON through Call, reads the parsed answer and often checks the stored row directly
 * with Sql. Login and Registration give the two request shapes most tests reuse, and KeptOtp reads
 * back the OTP a send stored so a registration test can submit it. The tests write to the shared
 * database, so rows they change stay changed for later queries.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static ValdeTia.Tests.AppCalls;

namespace ValdeTia.Tests
{
    /// <summary>
    /// Registration, login, device, password, user info, packages and payment; each test has its own parent
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// Login request for one device; the push id it carries is what a successful DoLogin is
        /// expected to store on the parent row.
        /// </summary>
        static object Login(string mobile, string password, string device)
        {
            return new { MobileNo = mobile, Password = password, IMEINo = device, RegID_PushNotification = "PUSH", SchoolCode = "A001" };
        }

        /// <summary>
        /// Registration request with a fixed password and device, so later checks can log in with
        /// "secret" on "IMEI-NEW" and read back app version "2.0"; a null OTP is still written into
        /// the JSON as null, since the serializer keeps null members by default.
        /// </summary>
        static object Registration(string mobile, string otp)
        {
            return new { MobileNo = mobile, Password = "secret", IMEINo = "IMEI-NEW", RegID_PushNotification = "PUSH", OTP = otp, AppVersion = "2.0", AppVersionNo = "2.0", OsType = "Android", SchoolCode = "A001" };
        }

        /// <summary>
        /// Returns the OTP stored for the mobile, or the empty string when the query prints
        /// nothing, as for a mobile with no parent row.
        /// </summary>
        static string KeptOtp(string mobile)
        {
            return Sql("SELECT otp_code FROM parent WHERE mobile_no = '" + mobile + "'");
        }

        [Fact]
        public void Each_OTP_sending_method_keeps_a_new_OTP_for_a_mobile_on_the_school_records()
        {
            var model = Registration("5550100005", null);
            Assert.Equal("OTP sent", (string)Call(Api.SendOTPForRegistration_V1, model)["responsemsg"]);
            string first = KeptOtp("5550100005");
            // The pattern allows exactly six digits, leading zeros included.
            Assert.Matches("^[0-9]{6}$", first);

            Assert.Equal("OTP sent", (string)Call(Api.ReSendOTPForRegistration, model)["responsemsg"]);
            string second = KeptOtp("5550100005");
            Assert.Equal("OTP sent", (string)Call(Api.ReSendOTPForRegistration_V1, model)["responsemsg"]);
            // Each resend must replace the stored OTP: the first against the plain resend, the
            // second against the V1 resend.
            Assert.NotEqual(first, second);
            Assert.NotEqual(second, KeptOtp("5550100005"));
        }

        [Fact]
        public void An_unknown_mobile_gets_no_OTP()
        {
            JObject answer = Call(Api.SendOTPForRegistration_V1, Registration("5550109000", null));

            Assert.Equal("Mobile number is not on the school records", (string)answer["responsemsg"]);
            // Expects no OTP kept for the mobile, which Sql reports as the empty string.
            Assert.Equal("", KeptOtp("5550109000"));
        }

        [Fact]
        public void DoRegistrationWithOTP_registers_the_parent_and_answers_the_menus()
        {
            Call(Api.SendOTPForRegistration_V1, Registration("5550100007", null));

            // Registers with the OTP just kept, read straight from the database rather than from
            // the answer.
            JObject answer = Call(Api.DoRegistrationWithOTP, Registration("5550100007", KeptOtp("5550100007")));

            Assert.Equal("Registration successful", (string)answer["responsemsg"]);
            Assert.Equal("Student Details", (string)answer["menus"][0]["menuname"]);
            // The new account logs in with the password and device taken from the Registration
            // model.
            Assert.Equal("Login successful", (string)Call(Api.DoLogin, Login("5550100007", "secret", "IMEI-NEW"))["responsemsg"]);
        }

        [Fact]
        public void DoRegistrationWithOTP_V2_registers_the_parent()
        {
            Call(Api.ReSendOTPForRegistration, Registration("5550100008", null));

            JObject answer = Call(Api.DoRegistrationWithOTP_V2, Registration("5550100008", KeptOtp("5550100008")));

            Assert.Equal("Registration successful", (string)answer["responsemsg"]);
            // V2 answers a registrations array of six rows, and stores the app version sent in the
            // model.
            Assert.Equal(6, answer["registrations"].Count());
            Assert.Equal("2.0", Sql("SELECT app_version FROM parent WHERE mobile_no = '5550100008'"));
        }

        [Fact]
        public void A_wrong_OTP_registers_nobody()
        {
            Call(Api.SendOTPForRegistration_V1, Registration("5550100006", null));
            // Picks a code sure to differ from the kept one: a kept "000000" gives "000001",
            // anything else gives "000000".
            string wrong = KeptOtp("5550100006") == "000000" ? "000001" : "000000";

            JObject answer = Call(Api.DoRegistrationWithOTP, Registration("5550100006", wrong));

            Assert.Equal("Invalid OTP", (string)answer["responsemsg"]);
            Assert.Empty(answer["menus"]);
            // A refused OTP must leave the parent unregistered.
            Assert.Equal("0", Sql("SELECT registered FROM parent WHERE mobile_no = '5550100006'"));
        }

        [Fact]
        public void DoRegistration_registers_the_mobile_given()
        {
            JObject answer = Call(Api.DoRegistration, Registration("5550100005", null));

            Assert.Equal("Registration successful", (string)answer["responsemsg"]);
            Assert.Equal("5550100005", (string)answer["returnmobileno"]);
            // GetPassword on the model's device answering "secret" shows both the password and the
            // device were stored.
            Assert.Equal("secret", (string)Call(Api.GetPassword, new { MobileNo = "5550100005", IMEINo = "IMEI-NEW", SchoolCode = "A001" })["Password"]);
        }

        [Fact]
        public void DoLogin_with_the_right_password_on_the_registered_device_answers_the_menus()
        {
            JObject answer = Call(Api.DoLogin, Login("5550100001", "pass1", "IMEI-1"));

            Assert.Equal("Login successful", (string)answer["responsemsg"]);
            // Six menus follow a successful login, and the push id sent must land in the parent
            // row.
            Assert.Equal(6, answer["menus"].Count());
            Assert.Equal("PUSH", Sql("SELECT push_id FROM parent WHERE mobile_no = '5550100001'"));
        }

        [Fact]
        public void DoLogin_refuses_a_wrong_password_another_device_and_an_empty_field()
        {
            JObject wrongPassword = Call(Api.DoLogin, Login("5550100001", "nope", "IMEI-1"));
            JObject otherDevice = Call(Api.DoLogin, Login("5550100001", "pass1", "IMEI-9"));
            // This model has no Password member, so the JSON has no Password key at all; it gets
            // the same message as a wrong password.
            JObject noPassword = Call(Api.DoLogin, new { MobileNo = "5550100001", IMEINo = "IMEI-1", SchoolCode = "A001" });

            Assert.Equal("Invalid mobile number or password", (string)wrongPassword["responsemsg"]);
            Assert.Empty(wrongPassword["menus"]);
            // A right password on another device gets its own message, told apart from a wrong
            // password.
            Assert.Equal("Registered on another device, please change device", (string)otherDevice["responsemsg"]);
            Assert.Equal("Invalid mobile number or password", (string)noPassword["responsemsg"]);
        }

        [Fact]
        public void ChangeDevice_moves_the_login_to_the_new_device()
        {
            JObject answer = Call(Api.ChangeDevice, Login("5550100002", "pass2", "IMEI-2B"));

            Assert.Equal("Device changed", (string)answer["responsemsg"]);
            // After the move the new device logs in with the same password.
            Assert.Equal("Login successful", (string)Call(Api.DoLogin, Login("5550100002", "pass2", "IMEI-2B"))["responsemsg"]);
            // ChangeDevice still checks the password and refuses a wrong one with the login
            // message.
            Assert.Equal("Invalid mobile number or password", (string)Call(Api.ChangeDevice, Login("5550100002", "nope", "IMEI-2C"))["responsemsg"]);
        }

        [Fact]
        public void GetPassword_answers_the_password_on_the_registered_device_only()
        {
            JObject answer = Call(Api.GetPassword, new { MobileNo = "5550100001", IMEINo = "IMEI-1", SchoolCode = "A001" });
            JObject otherDevice = Call(Api.GetPassword, new { MobileNo = "5550100001", IMEINo = "IMEI-9", SchoolCode = "A001" });

            Assert.Equal("pass1", (string)answer["Password"]);
            Assert.Equal("Not registered on this device", (string)otherDevice["responsemsg"]);
        }

        [Fact]
        public void ChangePassword_needs_the_old_password_and_the_new_one_logs_in()
        {
            var change = new { MobileNo = "5550100003", IMEINo = "IMEI-3", SchoolCode = "A001", OldPassword = "pass3", NewPassword = "pass3b" };

            Assert.Equal("Password changed", (string)Call(Api.ChangePassword, change)["responsemsg"]);
            // The same request a second time fails, because the stored password is now pass3b and
            // no longer matches OldPassword.
            Assert.Equal("Invalid old password", (string)Call(Api.ChangePassword, change)["responsemsg"]);
            Assert.Equal("Login successful", (string)Call(Api.DoLogin, Login("5550100003", "pass3b", "IMEI-3"))["responsemsg"]);
        }

        [Fact]
        public void GetUserInfo_JSON_answers_the_parents_account()
        {
            JObject answer = Call(Api.GetUserInfo_JSON, new { MobileNo = "5550100001", IMEINo = "IMEI-1", SchoolCode = "A001" });

            Assert.Equal("Success", (string)answer["responsemsg"]);
            Assert.Equal("Android", (string)answer["userinfo"][0]["ostype"]);
            Assert.Equal("1.0", (string)answer["userinfo"][0]["appversion"]);
        }

        [Fact]
        public void GetPackageTypes_JSON_lists_the_packages()
        {
            // GetPackageTypes_JSON takes no request, so it is called directly; the PackageType key
            // keeps its casing and the rows their order.
            JObject answer = JObject.Parse(Api.GetPackageTypes_JSON());

            Assert.Equal(new[] { "MONTHLY", "YEARLY" }, answer["packages"].Select(row => (string)row["PackageType"]));
        }

        [Fact]
        public void GetUpdatePaymentStatus_JSON_records_the_package_seen_in_the_user_info()
        {
            // The payment model also carries MobileNo, IMEINo and SchoolCode, so it doubles as the
            // GetUserInfo_JSON request below; its extra members go along in the JSON.
            var payment = new { MobileNo = "5550100004", IMEINo = "IMEI-4", PackageType = "YEARLY", Amount = "1000", SchoolCode = "A001" };

            Assert.Equal("Payment status updated", (string)Call(Api.GetUpdatePaymentStatus_JSON, payment)["responsemsg"]);
            JToken account = Call(Api.GetUserInfo_JSON, payment)["userinfo"][0];
            Assert.Equal("YEARLY", (string)account["packagetype"]);
            Assert.Equal("1000", (string)account["amount"]);
            // Only checks that a payment time was set, not its value.
            Assert.NotEqual("", (string)account["paidon"]);
        }
    }
}
