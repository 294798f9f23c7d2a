-- The tests' rows (school A001); loaded by ./run.sh test, replacing what these tables hold.
DELETE FROM school; DELETE FROM route_stop; DELETE FROM bus; DELETE FROM student; DELETE FROM parent; DELETE FROM attendance;
DELETE FROM message; DELETE FROM faq; DELETE FROM about_us; DELETE FROM homework; DELETE FROM classwork;
INSERT INTO school VALUES ('A001', 'Green Valley School', '1 Park Road', '5550109999', 'office@greenvalley.test');
INSERT INTO route_stop VALUES (1, 1, 1, 'Main Gate', '12.9701', '77.5901', '07:10'), (2, 1, 2, 'Lake View', '12.9750', '77.5950', '07:20'),
    (3, 2, 1, 'Hill Top', '12.9800', '77.6000', '07:05');
INSERT INTO bus VALUES (1, 'A001', 'BUS-11', 'Ravi', '5550108888', 1), (2, 'A001', 'BUS-12', 'Sam', '5550107777', 2);
-- 5550100001 has two children; 5550100002..4 one each; 5550100005..8 are not registered yet
INSERT INTO student VALUES ('R1', 'A001', '5550100001', 'Asha', 5, '5-A', 'GR1', 1, 2, 2026), ('R2', 'A001', '5550100001', 'Bala', 7, '7-B', 'GR2', 2, 3, 2026),
    ('R3', 'A001', '5550100002', 'Chitra', 5, '5-A', 'GR3', 1, 1, 2026), ('R4', 'A001', '5550100003', 'Dev', 5, '5-A', 'GR4', 1, 1, 2026),
    ('R5', 'A001', '5550100004', 'Esha', 7, '7-B', 'GR5', 2, 3, 2026), ('R6', 'A001', '5550100005', 'Farid', 7, '7-B', 'GR6', 2, 3, 2026),
    ('R7', 'A001', '5550100006', 'Gita', 5, '5-A', 'GR7', 1, 2, 2026), ('R8', 'A001', '5550100007', 'Hari', 5, '5-A', 'GR8', 1, 2, 2026),
    ('R9', 'A001', '5550100008', 'Isha', 5, '5-A', 'GR9', 1, 2, 2026);
INSERT INTO parent (mobile_no, school_code, pwd, imei_no, push_id, registered, app_version, os_type) VALUES
    ('5550100001', 'A001', 'pass1', 'IMEI-1', 'PUSH-1', 1, '1.0', 'Android'), ('5550100002', 'A001', 'pass2', 'IMEI-2', 'PUSH-2', 1, '1.0', 'Android'),
    ('5550100003', 'A001', 'pass3', 'IMEI-3', 'PUSH-3', 1, '1.0', 'Android'), ('5550100004', 'A001', 'pass4', 'IMEI-4', 'PUSH-4', 1, '1.0', 'iOS');
INSERT INTO attendance VALUES ('R1', '2026-12-01', 'Present'), ('R1', '2026-12-02', 'Absent'), ('R2', '2026-12-01', 'Present');
-- 5550100002 has only a circular message
INSERT INTO message VALUES (1, 'A001', '5550100001', 'circular', 'School closed on Friday', '2026-12-01 09:00:00', NULL),
    (2, 'A001', '5550100001', 'bus', 'Bus BUS-11 is late', '2026-12-02 07:30:00', NULL),
    (3, 'A001', '5550100001', 'school', 'Asha was absent today', '2026-12-02 10:00:00', NULL),
    (4, 'A001', '5550100002', 'circular', 'Sports day on Monday', '2026-12-03 09:00:00', NULL);
INSERT INTO faq VALUES (1, 'How do I register?', 'With the OTP sent to your mobile.'), (2, 'Who sees the bus?', 'Registered parents.');
INSERT INTO about_us VALUES (1, 'School bus app for parents.');
INSERT INTO homework VALUES (1, '2026-12-01', 5, 11, 'Maths', 'Page 12, sums 1-5', NULL, 2026), (2, '2026-12-01', 5, 12, 'English', 'Read chapter 3', NULL, 2026),
    (3, '2026-12-02', 5, 11, 'Maths', 'Page 13', NULL, 2026);
INSERT INTO classwork VALUES (1, '2026-12-01', 5, 11, 'Maths', 'Fractions', 'http://docs.test/cw1.pdf', 2026);
