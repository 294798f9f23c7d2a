-- Back end's stored procedures (MariaDB), with the parameters in the order the web service passes them.
-- Columns are qualified with their table's alias: a parameter hides a column of its name.
DELIMITER //

-- Account

CREATE OR REPLACE PROCEDURE usp_BusApp_Registration_SendOTP(Mode CHAR(1), MobileNo VARCHAR(20), Password VARCHAR(50), IMEINo VARCHAR(50),
    RegID_PushNotification VARCHAR(255), AppVersionNo VARCHAR(20), OsType VARCHAR(20), SchoolCode VARCHAR(20))
BEGIN
    DECLARE known INT DEFAULT EXISTS (SELECT 1 FROM student s WHERE s.mobile_no = MobileNo AND s.school_code = SchoolCode);
    IF known THEN
        -- sending the OTP by SMS is outside this program
        INSERT INTO parent (mobile_no, school_code, otp_code) VALUES (MobileNo, SchoolCode, LPAD(FLOOR(RAND() * 1000000), 6, '0'))
            ON DUPLICATE KEY UPDATE otp_code = VALUES(otp_code);
    END IF;
    SELECT IF(known, 'OTP sent', 'Mobile number is not on the school records') AS ResponseMsg, MobileNo AS ReturnMobileNo;
END//

CREATE OR REPLACE PROCEDURE usp_BusApp_Registration_VerifyOTP(Mode CHAR(1), MobileNo VARCHAR(20), Password VARCHAR(50), IMEINo VARCHAR(50),
    RegID_PushNotification VARCHAR(255), OTP VARCHAR(6), AppVersion VARCHAR(20), OsType VARCHAR(20), SchoolCode VARCHAR(20))
BEGIN
    DECLARE ok INT DEFAULT EXISTS (SELECT 1 FROM parent p WHERE p.mobile_no = MobileNo AND p.school_code = SchoolCode AND p.otp_code = OTP);
    IF ok THEN
        UPDATE parent p SET p.pwd = Password, p.imei_no = IMEINo, p.push_id = RegID_PushNotification, p.app_version = AppVersion,
            p.os_type = OsType, p.registered = 1, p.otp_code = NULL
        WHERE p.mobile_no = MobileNo AND p.school_code = SchoolCode;
    END IF;
    SELECT IF(ok, 'Registration successful', 'Invalid OTP') AS ResponseMsg, MobileNo AS ReturnMobileNo;
    SELECT m.menu_id AS MenuID, m.menu_name AS MenuName FROM menu m WHERE ok ORDER BY m.menu_id;
END//

CREATE OR REPLACE PROCEDURE usp_BusApp_Registration_VerifyOTP_ForMenu(Mode CHAR(1), MobileNo VARCHAR(20), Password VARCHAR(50), IMEINo VARCHAR(50),
    RegID_PushNotification VARCHAR(255), OTP VARCHAR(6), AppVersion VARCHAR(20), OsType VARCHAR(20), SchoolCode VARCHAR(20))
BEGIN
    CALL usp_BusApp_Registration_VerifyOTP(Mode, MobileNo, Password, IMEINo, RegID_PushNotification, OTP, AppVersion, OsType, SchoolCode);
END//

CREATE OR REPLACE PROCEDURE usp_BusApp_Registration(Mode CHAR(1), MobileNo VARCHAR(20), Password VARCHAR(50), IMEINo VARCHAR(50),
    RegID_PushNotification VARCHAR(255), SchoolCode VARCHAR(20))
BEGIN
    DECLARE known INT DEFAULT EXISTS (SELECT 1 FROM student s WHERE s.mobile_no = MobileNo AND s.school_code = SchoolCode);
    IF known THEN
        INSERT INTO parent (mobile_no, school_code, pwd, imei_no, push_id, registered) VALUES (MobileNo, SchoolCode, Password, IMEINo, RegID_PushNotification, 1)
            ON DUPLICATE KEY UPDATE pwd = VALUES(pwd), imei_no = VALUES(imei_no), push_id = VALUES(push_id), registered = 1;
    END IF;
    SELECT IF(known, 'Registration successful', 'Mobile number is not on the school records') AS ResponseMsg, MobileNo AS ReturnMobileNo;
END//

CREATE OR REPLACE PROCEDURE USP_BusApp_DoLogin(MobileNo VARCHAR(20), Password VARCHAR(50), IMEINo VARCHAR(50), RegID_PushNotification VARCHAR(255), SchoolCode VARCHAR(20))
BEGIN
    DECLARE device VARCHAR(50) DEFAULT (SELECT p.imei_no FROM parent p
        WHERE p.mobile_no = MobileNo AND p.school_code = SchoolCode AND p.registered = 1 AND p.pwd = Password);
    DECLARE msg VARCHAR(100) DEFAULT 'Invalid mobile number or password';
    IF device = IMEINo THEN
        UPDATE parent p SET p.push_id = RegID_PushNotification WHERE p.mobile_no = MobileNo AND p.school_code = SchoolCode;
        SET msg = 'Login successful';
    ELSEIF device IS NOT NULL THEN
        SET msg = 'Registered on another device, please change device';
    END IF;
    SELECT msg AS ResponseMsg, MobileNo AS ReturnMobileNo;
    SELECT m.menu_id AS MenuID, m.menu_name AS MenuName FROM menu m WHERE msg = 'Login successful' ORDER BY m.menu_id;
END//

CREATE OR REPLACE PROCEDURE USP_BusApp_ChangeDevice(MobileNo VARCHAR(20), Password VARCHAR(50), IMEINo VARCHAR(50), RegID_PushNotification VARCHAR(255), SchoolCode VARCHAR(20))
BEGIN
    DECLARE ok INT DEFAULT EXISTS (SELECT 1 FROM parent p WHERE p.mobile_no = MobileNo AND p.school_code = SchoolCode AND p.registered = 1 AND p.pwd = Password);
    IF ok THEN
        UPDATE parent p SET p.imei_no = IMEINo, p.push_id = RegID_PushNotification WHERE p.mobile_no = MobileNo AND p.school_code = SchoolCode;
    END IF;
    SELECT IF(ok, 'Device changed', 'Invalid mobile number or password') AS ResponseMsg, MobileNo AS ReturnMobileNo;
END//

CREATE OR REPLACE PROCEDURE USP_BusApp_GetPassword(MobileNo VARCHAR(20), IMEINo VARCHAR(50), SchoolCode VARCHAR(20))
BEGIN
    SELECT IF(p.pwd IS NULL, 'Not registered on this device', 'Success') AS ResponseMsg, MobileNo AS ReturnMobileNo, p.pwd AS Password
    FROM (SELECT 1) x LEFT JOIN parent p
        ON p.mobile_no = MobileNo AND p.school_code = SchoolCode AND p.registered = 1 AND p.imei_no = IMEINo;
END//

CREATE OR REPLACE PROCEDURE USP_BusApp_ChangePassword(MobileNo VARCHAR(20), IMEINo VARCHAR(50), SchoolCode VARCHAR(20), OldPassword VARCHAR(50), NewPassword VARCHAR(50))
BEGIN
    DECLARE ok INT DEFAULT EXISTS (SELECT 1 FROM parent p WHERE p.mobile_no = MobileNo AND p.school_code = SchoolCode AND p.registered = 1 AND p.pwd = OldPassword);
    IF ok THEN
        UPDATE parent p SET p.pwd = NewPassword WHERE p.mobile_no = MobileNo AND p.school_code = SchoolCode;
    END IF;
    SELECT IF(ok, 'Password changed', 'Invalid old password') AS ResponseMsg, MobileNo AS ReturnMobileNo;
END//

CREATE OR REPLACE PROCEDURE USP_BusApp_GetUserInfo(MobileNo VARCHAR(20), IMEINo VARCHAR(50), SchoolCode VARCHAR(20))
BEGIN
    SELECT IF(p.registered = 1, 'Success', 'Invalid mobile number') AS ResponseMsg, MobileNo AS ReturnMobileNo
    FROM (SELECT 1) x LEFT JOIN parent p ON p.mobile_no = MobileNo AND p.school_code = SchoolCode;
    SELECT p.mobile_no AS MobileNo, p.package_type AS PackageType, p.paid_amount AS Amount, DATE_FORMAT(p.paid_on, '%Y-%m-%d %H:%i:%s') AS PaidOn,
        p.app_version AS AppVersion, p.os_type AS OsType
    FROM parent p WHERE p.mobile_no = MobileNo AND p.school_code = SchoolCode AND p.registered = 1;
END//

CREATE OR REPLACE PROCEDURE USP_BusApp_GetPackageTypes()
BEGIN
    SELECT k.package_type AS PackageType, k.description AS Description, k.amount AS Amount, k.days AS Days FROM package k ORDER BY k.amount;
END//

CREATE OR REPLACE PROCEDURE USP_BusApp_UpdatePaymentStatus(MobileNo VARCHAR(20), IMEINo VARCHAR(50), PackageType VARCHAR(20), Amount VARCHAR(20), SchoolCode VARCHAR(20))
BEGIN
    DECLARE ok INT DEFAULT EXISTS (SELECT 1 FROM parent p WHERE p.mobile_no = MobileNo AND p.school_code = SchoolCode AND p.registered = 1);
    IF ok THEN
        UPDATE parent p SET p.package_type = PackageType, p.paid_amount = Amount, p.paid_on = NOW() WHERE p.mobile_no = MobileNo AND p.school_code = SchoolCode;
    END IF;
    SELECT IF(ok, 'Payment status updated', 'Invalid mobile number') AS ResponseMsg, MobileNo AS ReturnMobileNo;
END//

-- Information: the status row, then the rows of the parent's children

CREATE OR REPLACE PROCEDURE usp_BusApp_ChildrenStatus(MobileNo VARCHAR(20), SchoolCode VARCHAR(20))
BEGIN
    SELECT IF(EXISTS (SELECT 1 FROM student s WHERE s.mobile_no = MobileNo AND s.school_code = SchoolCode), 'Success', 'No record found') AS ResponseMsg,
        MobileNo AS ReturnMobileNo;
END//

CREATE OR REPLACE PROCEDURE USP_BusApp_GetStudentDetails(MobileNo VARCHAR(20), strAppVersionNo VARCHAR(20), SchoolCode VARCHAR(20))
BEGIN
    CALL usp_BusApp_ChildrenStatus(MobileNo, SchoolCode);
    SELECT s.reg_id AS RegID, s.student_name AS StudentName, s.class_name AS ClassName, s.gr_number AS GRNumber, s.acd_year_id AS ACDYEARID
    FROM student s WHERE s.mobile_no = MobileNo AND s.school_code = SchoolCode ORDER BY s.student_name;
END//

CREATE OR REPLACE PROCEDURE usp_BusApp_GetBusDetails(MobileNo VARCHAR(20), SchoolCode VARCHAR(20))
BEGIN
    CALL usp_BusApp_ChildrenStatus(MobileNo, SchoolCode);
    SELECT s.student_name AS StudentName, b.bus_no AS BusNo, b.driver_name AS DriverName, b.driver_mobile AS DriverMobile
    FROM student s JOIN bus b ON b.bus_id = s.bus_id WHERE s.mobile_no = MobileNo AND s.school_code = SchoolCode ORDER BY s.student_name;
END//

CREATE OR REPLACE PROCEDURE usp_BusApp_GetRouteMap(MobileNo VARCHAR(20), SchoolCode VARCHAR(20))
BEGIN
    CALL usp_BusApp_ChildrenStatus(MobileNo, SchoolCode);
    SELECT DISTINCT b.bus_no AS BusNo, r.stop_order AS StopOrder, r.stop_name AS StopName, r.latitude AS Latitude, r.longitude AS Longitude
    FROM student s JOIN bus b ON b.bus_id = s.bus_id JOIN route_stop r ON r.route_id = b.route_id
    WHERE s.mobile_no = MobileNo AND s.school_code = SchoolCode ORDER BY b.bus_no, r.stop_order;
END//

CREATE OR REPLACE PROCEDURE usp_BusApp_GetRouteMap_V1(MobileNo VARCHAR(20), SchoolCode VARCHAR(20))
BEGIN
    CALL usp_BusApp_ChildrenStatus(MobileNo, SchoolCode);
    SELECT DISTINCT b.bus_no AS BusNo, r.stop_order AS StopOrder, r.stop_name AS StopName, r.latitude AS Latitude, r.longitude AS Longitude,
        r.pickup_time AS PickupTime
    FROM student s JOIN bus b ON b.bus_id = s.bus_id JOIN route_stop r ON r.route_id = b.route_id
    WHERE s.mobile_no = MobileNo AND s.school_code = SchoolCode ORDER BY b.bus_no, r.stop_order;
END//

CREATE OR REPLACE PROCEDURE usp_BusApp_GetTransportInfo(MobileNo VARCHAR(20), SchoolCode VARCHAR(20))
BEGIN
    CALL usp_BusApp_ChildrenStatus(MobileNo, SchoolCode);
    SELECT s.student_name AS StudentName, b.bus_no AS BusNo, r.stop_name AS StopName, r.pickup_time AS PickupTime
    FROM student s JOIN bus b ON b.bus_id = s.bus_id JOIN route_stop r ON r.stop_id = s.stop_id
    WHERE s.mobile_no = MobileNo AND s.school_code = SchoolCode ORDER BY s.student_name;
END//

CREATE OR REPLACE PROCEDURE usp_BusApp_SchoolDetails(MobileNo VARCHAR(20), SchoolCode VARCHAR(20))
BEGIN
    CALL usp_BusApp_ChildrenStatus(MobileNo, SchoolCode);
    SELECT c.school_name AS SchoolName, c.address AS Address, c.phone AS Phone, c.email AS Email FROM school c WHERE c.school_code = SchoolCode;
END//

CREATE OR REPLACE PROCEDURE USP_BusApp_GetSchoolAttd(MobileNo VARCHAR(20), SchoolCode VARCHAR(20))
BEGIN
    CALL usp_BusApp_ChildrenStatus(MobileNo, SchoolCode);
    SELECT s.student_name AS StudentName, DATE_FORMAT(a.att_date, '%Y-%m-%d') AS AttDate, a.status AS Status
    FROM student s JOIN attendance a ON a.reg_id = s.reg_id
    WHERE s.mobile_no = MobileNo AND s.school_code = SchoolCode ORDER BY a.att_date DESC, s.student_name;
END//

-- The messages of one kind (circular, bus, school) for the parent, or for everyone when MobileNo is null
CREATE OR REPLACE PROCEDURE usp_BusApp_MessagesOfKind(MobileNo VARCHAR(20), SchoolCode VARCHAR(20), Kind VARCHAR(10))
BEGIN
    SELECT m.sms_id AS SMSID, m.message_text AS Message, DATE_FORMAT(m.sent_on, '%Y-%m-%d %H:%i:%s') AS SentOn,
        DATE_FORMAT(m.received_on, '%Y-%m-%d %H:%i:%s') AS ReceivedOn
    FROM message m WHERE m.kind = Kind AND (MobileNo IS NULL OR m.mobile_no = MobileNo AND m.school_code = SchoolCode)
    ORDER BY m.sent_on DESC;
END//

CREATE OR REPLACE PROCEDURE usp_BusApp_GetAttdMessages(MobileNo VARCHAR(20), SchoolCode VARCHAR(20))
BEGIN
    CALL usp_BusApp_ChildrenStatus(MobileNo, SchoolCode);
    CALL usp_BusApp_MessagesOfKind(MobileNo, SchoolCode, 'circular');
    CALL usp_BusApp_MessagesOfKind(MobileNo, SchoolCode, 'bus');
    CALL usp_BusApp_MessagesOfKind(MobileNo, SchoolCode, 'school');
END//

CREATE OR REPLACE PROCEDURE usp_BusApp_MessageTest()
BEGIN
    SELECT 'Success' AS ResponseMsg;
    CALL usp_BusApp_MessagesOfKind(NULL, NULL, 'circular');
    CALL usp_BusApp_MessagesOfKind(NULL, NULL, 'bus');
    CALL usp_BusApp_MessagesOfKind(NULL, NULL, 'school');
END//

CREATE OR REPLACE PROCEDURE USP_BusApp_UpdateDeliveryReport(MobileNo VARCHAR(20), IMEINo VARCHAR(50), RegID_PushNotification VARCHAR(255),
    SMSID VARCHAR(20), ReceiveDateTime VARCHAR(30), SchoolCode VARCHAR(20))
BEGIN
    DECLARE ok INT DEFAULT EXISTS (SELECT 1 FROM message m WHERE m.sms_id = SMSID AND m.mobile_no = MobileNo AND m.school_code = SchoolCode);
    IF ok THEN
        UPDATE message m SET m.received_on = ReceiveDateTime WHERE m.sms_id = SMSID;
    END IF;
    SELECT IF(ok, 'Delivery report updated', 'Message not found') AS ResponseMsg, MobileNo AS ReturnMobileNo;
END//

CREATE OR REPLACE PROCEDURE usp_BusApp_GetFAQ()
BEGIN
    SELECT f.question AS Question, f.answer AS Answer FROM faq f ORDER BY f.faq_id;
END//

CREATE OR REPLACE PROCEDURE usp_BusApp_GetAboutUs()
BEGIN
    SELECT a.about_text AS AboutUs FROM about_us a ORDER BY a.about_id;
END//

CREATE OR REPLACE PROCEDURE usp_StaffApp_Get_ACDYearID(MobileNo VARCHAR(20), SchoolCode VARCHAR(20), RegID VARCHAR(20))
BEGIN
    SELECT s.acd_year_id AS ACDYEARID FROM student s WHERE s.reg_id = RegID AND s.mobile_no = MobileNo AND s.school_code = SchoolCode;
END//

CREATE OR REPLACE PROCEDURE usp_BusApp_Get_HomeWork(MobileNo VARCHAR(20), SchoolCode VARCHAR(20), DT VARCHAR(20), RegID VARCHAR(20), ACDYEARID VARCHAR(20))
BEGIN
    SELECT h.hw_id AS HWID, DATE_FORMAT(h.hw_date, '%Y-%m-%d') AS DT, h.class_id AS ClassID, h.period_subject_id AS PeriodSubjectID, h.title AS Title,
        h.hw_content AS HWContent, h.doc_link AS DocLink, h.acd_year_id AS ACDYEARID
    FROM student s JOIN homework h ON h.class_id = s.class_id
    WHERE s.reg_id = RegID AND s.mobile_no = MobileNo AND s.school_code = SchoolCode AND h.hw_date = DT AND h.acd_year_id = ACDYEARID
    ORDER BY h.hw_id;
END//

CREATE OR REPLACE PROCEDURE usp_BusApp_GET_ClassWork(MobileNo VARCHAR(20), SchoolCode VARCHAR(20), DT VARCHAR(20), RegID VARCHAR(20), ACDYEARID VARCHAR(20))
BEGIN
    SELECT c.cw_id AS CWID, DATE_FORMAT(c.cw_date, '%Y-%m-%d') AS DT, c.class_id AS ClassID, c.period_subject_id AS PeriodSubjectID, c.title AS Title,
        c.cw_content AS CWContent, c.doc_link AS DocLink, c.acd_year_id AS ACDYEARID
    FROM student s JOIN classwork c ON c.class_id = s.class_id
    WHERE s.reg_id = RegID AND s.mobile_no = MobileNo AND s.school_code = SchoolCode AND c.cw_date = DT AND c.acd_year_id = ACDYEARID
    ORDER BY c.cw_id;
END//

DELIMITER ;
