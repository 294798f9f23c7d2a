/*
 * Exposes ASMX web operations that each take a JSON string from a mobile client, deserialize it
 * into the Parent model and run one stored procedure, usually against a database picked from the
 * first letter of the school code. get_DataSet_In_JSON_Formatted or
 * get_DataSet_In_JSON_JUSTFORMessage turns the resulting DataSet into JSON. A single row becomes
 * one object, and several rows become a named array. Most operations then compare every
 * ReturnMobileNo the procedure echoes with the requested number and swap the reply for
 * errorString's fixed error object on any mismatch. Each web method opens its own connection and
 * closes it in a finally block, so no connection is shared across calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Services;
using Helper;
using Newtonsoft.Json;
using AppHelper;
using System.Web.Script.Serialization;

namespace ValdeTia
{
    /// <summary>
    /// Summary description for app_json_param
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class app_json_param : System.Web.Services.WebService
    {
        /// <summary>
        /// Maps a school code to a connection key by its first character, compared after ToUpper:
        /// "c102" gives "Server3", "A…" gives "Server1", and "B" and "D" give "Server2" and
        /// "Server4". Any other first letter keeps the "Server2" default. A null or empty code
        /// makes Substring throw, and the catch returns that same default, so the method itself
        /// never throws.
        /// </summary>
        string GetKeyName(string schoolCode)
        {
            string KeyName = "Server2";
            try
            {
                if (schoolCode.Substring(0, 1).ToUpper() == "A") { KeyName = "Server1"; }
                else if (schoolCode.Substring(0, 1).ToUpper() == "B") { KeyName = "Server2"; }
                else if (schoolCode.Substring(0, 1).ToUpper() == "C") { KeyName = "Server3"; }
                else if (schoolCode.Substring(0, 1).ToUpper() == "D") { KeyName = "Server4"; }

                return KeyName;

            }
            catch (Exception)
            {
                return KeyName;
            }
        }
        /// <summary>
        /// Sends mobile number, password, IMEI, push registration id and school code to the
        /// change-device procedure. The array carries no parameter names, so its order is the only
        /// thing pairing each value with a procedure parameter. The reply is replaced by the error
        /// object when any echoed ReturnMobileNo differs from the requested number.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string ChangeDevice(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            // Deserialization sits before the try, so malformed JSON raises from the web method
            // itself rather than coming back as the error object.
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {

                // The connection key comes from the school code, so requests for different schools
                // can reach different databases; OpenConnection must accept each key GetKeyName
                // can return.
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));

                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[USP_BusApp_ChangeDevice]", new object[] { model.MobileNo, model.Password, model.IMEINo, model.RegID_PushNotification, model.SchoolCode });

                // The array name is used only when the result has several rows or several tables;
                // a single-row reply is a bare object with no name around it.
                result = get_DataSet_In_JSON_Formatted(ds, "ChangeDevice");

                // Runs after formatting so that a mismatch overrides an already-built reply. The
                // error object is built with an empty exception message, so nothing is traced in
                // that case.
                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }

                return result;

            }
            catch (Exception ex)
            {
                // Only the mobile number reaches the client; the exception text goes to the trace
                // log inside errorString.
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                // Runs on success and on failure, including when OpenConnection threw and conn is
                // still null, so the helper receives null in that case.
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Same flow as ChangeDevice with the login procedure and the same five arguments in the
        /// same order, returning the rows under "menus".
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string DoLogin(string jsonString)
        {
            string returnresult = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);
            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));

                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[USP_BusApp_DoLogin]", new object[] { model.MobileNo, model.Password, model.IMEINo, model.RegID_PushNotification, model.SchoolCode });
                returnresult = get_DataSet_In_JSON_Formatted(ds, "menus");


                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    returnresult = errorString("", model.MobileNo);
                }

                return returnresult;

            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Registration passes the literal char 'A' ahead of the client values, so the procedure
        /// receives six positional arguments; the reply array is "registrations".
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string DoRegistration(string jsonString)
        {
            SqlConnection conn = null;
            string result = string.Empty;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);
            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_Registration]", new object[] { 'A', model.MobileNo, model.Password, model.IMEINo, model.RegID_PushNotification, model.SchoolCode });
                result = get_DataSet_In_JSON_Formatted(ds, "Registrations");

                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }

                return result;
            }

            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Verifies the OTP with nine positional arguments: 'A', then mobile, password, IMEI, push
        /// id, OTP, AppVersion, OsType and school code. This method reads the client's AppVersion
        /// key, while DoRegistrationWithOTP_V2 and ReSendOTPForRegistration read AppVersionNo. A
        /// client must send the key each method reads, or that property stays null.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string DoRegistrationWithOTP(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_Registration_VerifyOTP]", new object[] { 'A', model.MobileNo, model.Password, model.IMEINo, model.RegID_PushNotification, model.OTP, model.AppVersion, model.OsType, model.SchoolCode });
                result = get_DataSet_In_JSON_Formatted(ds, "menus");

                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }

                return result;
            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }

        }

        public string DoRegistrationWithOTP_V1(string jsonString)
        {
            string result = string.Empty;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            return result;
        }

        /// <summary>
        /// Like DoRegistrationWithOTP but calls the ForMenu variant of the verify procedure, fills
        /// the version slot from AppVersionNo and names the reply array "registrations".
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string DoRegistrationWithOTP_V2(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_Registration_VerifyOTP_ForMenu]", new object[] { 'A', model.MobileNo, model.Password, model.IMEINo, model.RegID_PushNotification, model.OTP, model.AppVersionNo, model.OsType, model.SchoolCode });
                result = get_DataSet_In_JSON_Formatted(ds, "Registrations");

                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }

                return result;
            }

            catch (Exception ex)
            {

                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Looks up bus details by mobile number and school code only; the reply array is
        /// "busdetails", replaced by the error object on a mobile mismatch.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetBusDetails_JSON(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {

                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_GetBusDetails]", new object[] { model.MobileNo, model.SchoolCode });
                result = get_DataSet_In_JSON_Formatted(ds, "BusDetails");

                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }

                return result;
            }

            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// The FAQ procedure takes no arguments, so the JSON is parsed only to pick the database
        /// from SchoolCode. No mobile check runs, and failures report the literal "No_MobileParam",
        /// which errorString lowercases to "no_mobileparam".
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetFAQ_JSON(string jsonString)
        {
            string result = string.Empty;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);
            SqlConnection conn = null;

            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_GetFAQ]");
                result = get_DataSet_In_JSON_Formatted(ds, "Questions");
                return result;
            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), "No_MobileParam");
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        public string GetMessages_JSON(string jsonString)
        {
            string result = string.Empty;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            return result;
        }

        public string GetMessages_Test_JSON(string jsonString)
        {
            string result = string.Empty;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            return result;

        }

        /// <summary>
        /// Unlike the other lookups, this uses get_DataSet_In_JSON_JUSTFORMessage, which serializes
        /// multi-table results with DataSet_To_JSON instead of CustomDataSetConverter. The mobile
        /// check still runs afterwards on the raw DataSet.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetMessages_V1_JSON(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {

                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_GetAttdMessages]", new object[] { model.MobileNo, model.SchoolCode });
                result = get_DataSet_In_JSON_JUSTFORMessage(ds, "Messages");


                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }

                return result;
            }

            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Takes no input and opens the connection with the fixed key "1" rather than one derived
        /// from a school code, so every caller reads the same database. With no mobile number
        /// available, errors carry "no_mobileparam".
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetPackageTypes_JSON()
        {
            string result = string.Empty;
            SqlConnection conn = null;

            try
            {
                conn = SqlHelper.OpenConnection("1");
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[USP_BusApp_GetPackageTypes]");

                result = get_DataSet_In_JSON_Formatted(ds, "Packages");
                return result;
            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), "No_MobileParam");
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Passes mobile, IMEI and school code, but no password, and returns rows under
        /// "passwords", subject to the usual mobile check.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetPassword(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[USP_BusApp_GetPassword]", new object[] { model.MobileNo, model.IMEINo, model.SchoolCode });
                result = get_DataSet_In_JSON_Formatted(ds, "Passwords");

                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }
                return result;
            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Route map lookup by mobile and school code, replying under "routemapdetails" with the
        /// usual mobile check.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetRouteMap_JSON(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {

                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_GetRouteMap]", new object[] { model.MobileNo, model.SchoolCode });

                result = get_DataSet_In_JSON_Formatted(ds, "RouteMapDetails");

                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }

                return result;
            }

            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Same inputs, array name and mobile check as GetRouteMap_JSON, but calls the _V1
        /// procedure.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetRouteMap_V1_JSON(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_GetRouteMap_V1]", new object[] { model.MobileNo, model.SchoolCode });

                result = get_DataSet_In_JSON_Formatted(ds, "RouteMapDetails");
                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }

                return result;
            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// School details by mobile and school code under "schooldetails", with the usual mobile
        /// check.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetSchoolDetails_JSON(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_SchoolDetails]", new object[] { model.MobileNo, model.SchoolCode });
                result = get_DataSet_In_JSON_Formatted(ds, "SchoolDetails");

                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }
                return result;
            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        public string GetStudentDetails_JSON(string jsonString)
        {
            string result = string.Empty;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            return result;
        }

        public string GetStudentDetails_V1_JSON(string jsonString)
        {
            string result = string.Empty;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            return result;

        }

        public string GetStudentDetails_V2_JSON(string jsonString)
        {
            string result = string.Empty;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            return result;

        }

        public string GetStudentDetails_V3_JSON(string jsonString)
        {
            string result = string.Empty;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            return result;

        }


        [WebMethod(EnableSession = true)]
        public string GetStudentDetails_V4_JSON(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {
                GC.Collect();
                DataSet ds = new DataSet();

                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                SqlCommand cmd = new SqlCommand("[dbo].[USP_BusApp_GetStudentDetails]", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@MobileNo", model.MobileNo);
                cmd.Parameters.AddWithValue("@strAppVersionNo", model.AppVersion);
                cmd.Parameters.AddWithValue("@SchoolCode", model.SchoolCode);

                SqlDataAdapter oDa = new SqlDataAdapter(cmd);
                // Fill puts each result set the procedure returns into ds as Table, Table1 and so
                // on, and that count decides whether the formatter takes its multi-table path.
                oDa.Fill(ds);

                result = get_DataSet_In_JSON_Formatted(ds, "StudentDetails");

                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }

                // The result is already a separate string by this point, so clearing the DataSet
                // does not change what is returned.
                ds.Clear();

                return result;
            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        public string GetStudentDetails_XML(string jsonString)
        {
            string result = string.Empty;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            return result;
        }

        /// <summary>
        /// School attendance by mobile and school code under "schoolattendance", with the usual
        /// mobile check.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetStudentSchoolAttd_JSON(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[USP_BusApp_GetSchoolAttd]", new object[] { model.MobileNo, model.SchoolCode });
                result = get_DataSet_In_JSON_Formatted(ds, "SchoolAttendance");

                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }
                return result;
            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Records a payment from mobile, IMEI, PackageType, Amount and school code, with Amount
        /// arriving as a string from the JSON. No mobile check is applied, so the reply under
        /// "paymentstatus" is returned as formatted.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetUpdatePaymentStatus_JSON(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[USP_BusApp_UpdatePaymentStatus]", new object[] { model.MobileNo, model.IMEINo, model.PackageType, model.Amount, model.SchoolCode });
                result = get_DataSet_In_JSON_Formatted(ds, "PaymentStatus");


                return result;
            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// User info by mobile, IMEI and school code under "userinfo", with the usual mobile check.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetUserInfo_JSON(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);
            try
            {


                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[USP_BusApp_GetUserInfo]", new object[] { model.MobileNo, model.IMEINo, model.SchoolCode });


                result = get_DataSet_In_JSON_Formatted(ds, "UserInfo");

                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }

                return result;
            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Sends eight positional arguments: 'A', mobile, password, IMEI, push id, AppVersionNo,
        /// OsType and school code, with no OTP. The reply array is "otpforregistration".
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string ReSendOTPForRegistration(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {

                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_Registration_SendOTP]", new object[] { 'A', model.MobileNo, model.Password, model.IMEINo, model.RegID_PushNotification, model.AppVersionNo, model.OsType, model.SchoolCode });
                result = get_DataSet_In_JSON_Formatted(ds, "OTPForRegistration");

                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }
                return result;
            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Uses the same procedure, arguments and array name as ReSendOTPForRegistration, so both
        /// operations return the same output for the same input.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string ReSendOTPForRegistration_V1(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {

                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_Registration_SendOTP]", new object[] { 'A', model.MobileNo, model.Password, model.IMEINo, model.RegID_PushNotification, model.AppVersionNo, model.OsType, model.SchoolCode });
                result = get_DataSet_In_JSON_Formatted(ds, "OTPForRegistration");

                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }
                return result;
            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Stores a delivery acknowledgement, passing SMSID and ReceiveDateTime as the strings the
        /// client sent, along with the device identifiers. No mobile check runs, and the reply
        /// array is "delivery_reports".
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string SendDeliveryReport_JSON(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[USP_BusApp_UpdateDeliveryReport]", new object[] { model.MobileNo, model.IMEINo, model.RegID_PushNotification, model.SMSID, model.ReceiveDateTime, model.SchoolCode });
                result = get_DataSet_In_JSON_Formatted(ds, "Delivery_Reports");
                return result;
            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        public string SendOTPForRegistration(string jsonString)
        {
            string result = string.Empty;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            return result;

        }

        /// <summary>
        /// Calls the same send-OTP procedure as ReSendOTPForRegistration, but fills the version
        /// slot from AppVersion rather than AppVersionNo and names the reply "otp_registration".
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string SendOTPForRegistration_V1(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_Registration_SendOTP]", new object[] { 'A', model.MobileNo, model.Password, model.IMEINo, model.RegID_PushNotification, model.AppVersion, model.OsType, model.SchoolCode });
                result = get_DataSet_In_JSON_Formatted(ds, "OTP_Registration");

                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }
                return result;
            }

            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Has no WebMethod attribute, so ASMX does not expose it as an operation. It reads the
        /// message-test procedure through the fixed key "1" and formats it the way
        /// GetMessages_V1_JSON does.
        /// </summary>
        public string TestWebMethod(string jsonString)
        {
            SqlConnection conn = null;
            string mobileNo = "5550100000";

            try
            {
                string result = string.Empty;
                result = errorString("", mobileNo);
                conn = SqlHelper.OpenConnection("1");

                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_MessageTest]");
                result = get_DataSet_In_JSON_JUSTFORMessage(ds, "Messages");
                return result;

            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), mobileNo);
            }
        }

        /// <summary>
        /// Takes no input and always reads through the fixed key "SERVER3", regardless of any
        /// school code; errors carry "no_mobileparam".
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetAboutUs_JSON()
        {
            string result = string.Empty;
            SqlConnection conn = null;


            try
            {
                conn = SqlHelper.OpenConnection("SERVER3");
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_GetAboutUs]");
                result = get_DataSet_In_JSON_Formatted(ds, "AboutUs_Details");


                return result;
            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), "No_MobileParam");
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Transport info by mobile and school code under "transportinfo", with the usual mobile
        /// check.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetTransportInfo_JSON(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);
            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_GetTransportInfo]", new object[] { model.MobileNo, model.SchoolCode });
                result = get_DataSet_In_JSON_Formatted(ds, "TransportInfo");
                if (!Check_ReturnMobile_IsEqual(ds, model.MobileNo))
                {
                    result = errorString("", model.MobileNo);
                }
                return result;

            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }


        /// <summary>
        /// CHANGE PASSWORD
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public string ChangePassword(string jsonString)
        {
            // Old and new passwords come from the top-level OldPassword and NewPassword keys and
            // follow mobile, IMEI and school code in the argument order. The reply under
            // "password" skips the mobile check.
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[USP_BusApp_ChangePassword]",
                    new object[] { model.MobileNo, model.IMEINo, model.SchoolCode, model.OldPassword, model.NewPassword });
                result = get_DataSet_In_JSON_Formatted(ds, "Password");
                return result;

            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// GET ACDYEAR
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public string GetACDYear(string jsonString)
        {
            // Passes mobile, school code and the top-level RegID to a StaffApp procedure; the
            // reply under "acdyear" skips the mobile check.
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_StaffApp_Get_ACDYearID]",
                    new object[] {  model.MobileNo, model.SchoolCode, model.RegID });
                result = get_DataSet_In_JSON_Formatted(ds, "ACDYear");
                return result;

            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Reads the date from the nested homework object's DT, but RegID and ACDYEARID from the
        /// top level of Parent, so the nested homework.ACDYEARID is not sent. Because Parent
        /// initialises homework, an omitted homework key yields a null date rather than a
        /// NullReferenceException.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetHomeWork(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_Get_HomeWork]",
                    new object[] { model.MobileNo, model.SchoolCode, model.homework.DT, model.RegID, model.ACDYEARID});

                result = get_DataSet_In_JSON_Formatted(ds, "HomeWork");
                return result;

            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Mirrors GetHomeWork, taking DT from the classwork object and calling the class-work
        /// procedure, and replies under "classwork" without a mobile check.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetClassWork(string jsonString)
        {
            string result = string.Empty;
            SqlConnection conn = null;
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Parent model = jss.Deserialize<Parent>(jsonString);

            try
            {
                conn = SqlHelper.OpenConnection(GetKeyName(model.SchoolCode));
                DataSet ds = SqlHelper.ExecuteDataset(conn, null, "[dbo].[usp_BusApp_GET_ClassWork]",
                    new object[] { model.MobileNo, model.SchoolCode, model.classwork.DT, model.RegID, model.ACDYEARID });

                result = get_DataSet_In_JSON_Formatted(ds, "ClassWork");
                return result;

            }
            catch (Exception ex)
            {
                return errorString(ex.Message.ToString(), model.MobileNo);
            }
            finally
            {
                SqlHelper.CloseConnection(conn);
            }
        }
        /// <summary>
        /// Turns a one-row JSON array into a bare object. The ResponseMsg and ReturnMobileNo keys
        /// are lowercased, then the outer brackets are cut off, so "[{\"ResponseMsg\":\"OK\"}]"
        /// becomes "{\"responsemsg\":\"OK\"}". An empty array "[]" becomes "{}". Input shorter than
        /// two characters makes Substring throw. Public but without WebMethod, so it is not an
        /// exposed operation.
        /// </summary>
        public string Format_JSON_String(string json_result)
        {
            json_result = json_result.Replace("ResponseMsg", "responsemsg");
            json_result = json_result.Replace("ReturnMobileNo", "returnmobileno");
            json_result = json_result == "[]" ? "{}" : json_result.Substring(1, json_result.Length - 2);

            return json_result;
        }

        /// <summary>
        /// Chooses a JSON shape by result size. With two or more tables, Newtonsoft serializes the
        /// whole DataSet through CustomDataSetConverter with the array name and indentation. With
        /// one table of several rows, the array is wrapped: "BusDetails" and three rows give
        /// {"busdetails":[…three objects…]}. With one table of zero or one row, Format_JSON_String
        /// flattens it. A DataSet with no tables makes Tables[0] throw, which each caller's catch
        /// turns into the error object.
        /// </summary>
        public string get_DataSet_In_JSON_Formatted(DataSet ds, string arrayName)
        {
            string jsonResult = string.Empty;
            // Lowercasing here means every array name reaches the client in lower case, whatever
            // casing the caller passed.
            arrayName = arrayName.ToLower();
            if (ds.Tables.Count > 1)
            {
                JsonSerializerSettings oSetting = new JsonSerializerSettings();
                CustomDataSetConverter converter = new CustomDataSetConverter();
                converter.arrayname = arrayName;
                oSetting.Converters.Add(converter);
                oSetting.Formatting = Newtonsoft.Json.Formatting.Indented;
                jsonResult = JsonConvert.SerializeObject(ds, oSetting);
                jsonResult = jsonResult.Replace("responsemsg", "responsemsg");

                jsonResult = jsonResult.Replace("ReturnMobileno", "returnmobileNo");
                jsonResult = jsonResult.Replace("StudentDetails", "studentdetails");
            }
            else
            {
                // Zero or one row falls to the else branch, so a single-row reply is an object
                // while two or more rows form a named array; clients must accept both shapes from
                // the same operation.
                if (ds.Tables[0].Rows.Count > 1)
                {
                    CommonFunctions objCommonFunction = new CommonFunctions();
                    jsonResult = objCommonFunction.SerializeToJson(ds.Tables[0]);
                    // The array text is spliced in as plain string content, so arrayName is not
                    // escaped; the names passed in this class are letters and underscores only.
                    jsonResult = "{\"" + arrayName + "\":" + jsonResult + "}";
                }
                else
                {
                    CommonFunctions objCommonFunction = new CommonFunctions();
                    jsonResult = objCommonFunction.SerializeToJson(ds.Tables[0]);

                    jsonResult = Format_JSON_String(jsonResult);
                }
            }
            return jsonResult;
        }

        /// <summary>
        /// Builds the fixed error reply and logs the exception text through Trace.TraceError when
        /// it is non-empty; callers pass "" for mobile mismatches, so nothing is logged then. The
        /// mobile number is escaped for a JavaScript string and the whole text is lowercased. For
        /// mobile "Ab1" the result is {"errorno":"1","responsemsg":
        /// "error","returnmobileno":"ab1"}. The exception text never appears in the reply.
        /// </summary>
        public string errorString(string exMessage, string mobileno)
        {
            if (!exMessage.Equals(""))
            {
                System.Diagnostics.Trace.TraceError(exMessage);
            }
            string errorJson = "{\"ErrorNo\":\"1\",\"ResponseMsg\": \"Error\",\"ReturnMobileNo\":\"" + HttpUtility.JavaScriptStringEncode(mobileno) + "\"}";
            return errorJson.ToLower();
        }

        /// <summary>
        /// Deserialization target for every request body. All scalar values are strings, a key
        /// missing from the JSON leaves its property null, and each operation reads only the subset
        /// it passes to its procedure.
        /// </summary>
        public class Parent
        {
            public string Amount { get; set; }
            public string AppVersion { get; set; }
            public string AppVersionNo { get; set; }
            /// <summary>
            /// Initialised here so GetClassWork can read classwork.DT without a null check when the
            /// client omits the classwork key; JavaScriptSerializer fills public fields as well as
            /// properties.
            /// </summary>
            public ClassWorkModel classwork = new ClassWorkModel();

            /// <summary>
            /// Initialised for the same reason as classwork, for GetHomeWork's read of homework.DT.
            /// </summary>
            public HomeWorkModel homework = new HomeWorkModel();

            public string IMEINo { get; set; }
            public string MobileNo { get; set; }
            public string OsType { get; set; }
            public string OTP { get; set; }
            public string PackageType { get; set; }
            public string Password { get; set; }
            public string ReceiveDateTime { get; set; }
            public string RegID_PushNotification { get; set; }

            public string SMSID { get; set; }

            public string FullGRNumber { get; set; }
            public string GRNumber { get; set; }
            public string SchoolCode { get; set; }
            public string OldPassword { get; set; }
            public string NewPassword { get; set; }

            public string RegID { get; set; }
            public string ACDYEARID { get; set; }

        }

        /// <summary>
        /// Nested request shape for class work; of its members, only DT is read by the operations
        /// in this class.
        /// </summary>
        public class ClassWorkModel
        {
            public string CWID { get; set; }
            public string DT { get; set; }
            public string ClassID { get; set; }
            public string PeriodSubjectID { get; set; }
            public string Title { get; set; }
            public string CWContent { get; set; }
            public string DocLink { get; set; }

            public string ACDYEARID { get; set; }
        }

        /// <summary>
        /// Nested request shape for homework; as with ClassWorkModel, only DT is read here.
        /// </summary>
        public class HomeWorkModel
        {
            public string HWID { get; set; }
            public string DT { get; set; }
            public string ClassID { get; set; }
            public string PeriodSubjectID { get; set; }
            public string Title { get; set; }
            public string HWContent { get; set; }
            public string DocLink { get; set; }

            public string ACDYEARID { get; set; }
        }

        /// <summary>
        /// Returns false when any table with a ReturnMobileNo column has a first row whose value
        /// differs from the requested number. Only the first row of each table is compared, and
        /// tables without that column or without rows are skipped. A null DataSet, or one where no
        /// table carries the column, yields true. Example: tables echoing "111" and "222" for
        /// request "111" bring the counter to 1, so the result is false.
        /// </summary>
        public bool Check_ReturnMobile_IsEqual(DataSet ds_allTables, string MobileNo)
        {
            bool result = true;
            int CheckFor_MobileNo_Equal_Counter = 0;
            if (ds_allTables != null)
            {
                foreach (DataTable dt in ds_allTables.Tables)
                {

                    if (dt.Columns.Contains("ReturnMobileNo") == true)
                    {
                        if (dt.Rows.Count < 1) { continue; }
                        // The comparison is ordinal and case-sensitive, and a DBNull value becomes
                        // "" through ToString, so it fails against any non-empty requested number.
                        if (dt.Rows[0]["ReturnMobileNo"].ToString() != MobileNo)
                        {
                            CheckFor_MobileNo_Equal_Counter = CheckFor_MobileNo_Equal_Counter + 1;
                        }
                    }
                }
            }
            result = CheckFor_MobileNo_Equal_Counter > 0 ? false : true;
            return result;
        }

        /// <summary>
        /// Makes the same three-way shape choice as get_DataSet_In_JSON_Formatted and differs only
        /// on the multi-table path. There it uses the DataSet_To_JSON converter, then lowercases
        /// the ResponseMsg and ReturnMobileNo keys in the resulting text.
        /// </summary>
        public string get_DataSet_In_JSON_JUSTFORMessage(DataSet ds, string arrayName)
        {
            string jsonResult = string.Empty;
            arrayName = arrayName.ToLower();
            if (ds.Tables.Count > 1)
            {
                JsonSerializerSettings oSetting = new JsonSerializerSettings();
                DataSet_To_JSON converter = new DataSet_To_JSON();
                converter.arrayname = arrayName;
                oSetting.Converters.Add(converter);
                oSetting.Formatting = Newtonsoft.Json.Formatting.Indented;
                jsonResult = JsonConvert.SerializeObject(ds, oSetting);
                jsonResult = jsonResult.Replace("ResponseMsg", "responsemsg");
                jsonResult = jsonResult.Replace("ReturnMobileNo", "returnmobileno");
            }
            else
            {
                // Single-table results follow the general formatter's rules: two or more rows
                // become a named array, and zero or one row a bare object through
                // Format_JSON_String.
                if (ds.Tables[0].Rows.Count > 1)
                {
                    CommonFunctions objCommonFunction = new CommonFunctions();
                    jsonResult = objCommonFunction.SerializeToJson(ds.Tables[0]);
                    jsonResult = "{\"" + arrayName + "\":" + jsonResult + "}";
                }
                else
                {
                    CommonFunctions objCommonFunction = new CommonFunctions();
                    jsonResult = objCommonFunction.SerializeToJson(ds.Tables[0]);

                    jsonResult = Format_JSON_String(jsonResult);
                }
            }
            return jsonResult;
        }
    }
}
