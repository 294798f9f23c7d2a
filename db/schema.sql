-- Back end's tables (MariaDB). A parent is known by mobile number and school code;
-- a student carries the parent's mobile number.
CREATE TABLE IF NOT EXISTS school (school_code VARCHAR(20) PRIMARY KEY, school_name VARCHAR(100), address VARCHAR(200), phone VARCHAR(20), email VARCHAR(100));
CREATE TABLE IF NOT EXISTS route_stop (stop_id INT PRIMARY KEY, route_id INT, stop_order INT, stop_name VARCHAR(100), latitude VARCHAR(20), longitude VARCHAR(20), pickup_time VARCHAR(10));
CREATE TABLE IF NOT EXISTS bus (bus_id INT PRIMARY KEY, school_code VARCHAR(20), bus_no VARCHAR(20), driver_name VARCHAR(100), driver_mobile VARCHAR(20), route_id INT);
CREATE TABLE IF NOT EXISTS student (reg_id VARCHAR(20) PRIMARY KEY, school_code VARCHAR(20), mobile_no VARCHAR(20), student_name VARCHAR(100),
    class_id INT, class_name VARCHAR(20), gr_number VARCHAR(20), bus_id INT, stop_id INT, acd_year_id INT);
CREATE TABLE IF NOT EXISTS parent (mobile_no VARCHAR(20), school_code VARCHAR(20), pwd VARCHAR(50), imei_no VARCHAR(50), push_id VARCHAR(255),
    otp_code VARCHAR(6), registered INT NOT NULL DEFAULT 0, app_version VARCHAR(20), os_type VARCHAR(20),
    package_type VARCHAR(20), paid_amount VARCHAR(20), paid_on DATETIME, PRIMARY KEY (mobile_no, school_code));
CREATE TABLE IF NOT EXISTS menu (menu_id INT PRIMARY KEY, menu_name VARCHAR(50));
CREATE TABLE IF NOT EXISTS package (package_type VARCHAR(20) PRIMARY KEY, description VARCHAR(100), amount INT, days INT);
CREATE TABLE IF NOT EXISTS attendance (reg_id VARCHAR(20), att_date DATE, status VARCHAR(10), PRIMARY KEY (reg_id, att_date));
CREATE TABLE IF NOT EXISTS message (sms_id INT PRIMARY KEY, school_code VARCHAR(20), mobile_no VARCHAR(20), kind VARCHAR(10),
    message_text VARCHAR(500), sent_on DATETIME, received_on DATETIME);
CREATE TABLE IF NOT EXISTS faq (faq_id INT PRIMARY KEY, question VARCHAR(200), answer VARCHAR(500));
CREATE TABLE IF NOT EXISTS about_us (about_id INT PRIMARY KEY, about_text VARCHAR(1000));
CREATE TABLE IF NOT EXISTS homework (hw_id INT PRIMARY KEY, hw_date DATE, class_id INT, period_subject_id INT, title VARCHAR(100),
    hw_content VARCHAR(1000), doc_link VARCHAR(255), acd_year_id INT);
CREATE TABLE IF NOT EXISTS classwork (cw_id INT PRIMARY KEY, cw_date DATE, class_id INT, period_subject_id INT, title VARCHAR(100),
    cw_content VARCHAR(1000), doc_link VARCHAR(255), acd_year_id INT);

-- The app's menus and the packages a parent can pay for
INSERT IGNORE INTO menu VALUES (1, 'Student Details'), (2, 'Bus Details'), (3, 'Route Map'), (4, 'Attendance'), (5, 'Messages'), (6, 'Homework');
INSERT IGNORE INTO package VALUES ('MONTHLY', 'One month', 100, 30), ('YEARLY', 'One year', 1000, 365);
