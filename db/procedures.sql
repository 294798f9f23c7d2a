DELIMITER //
CREATE OR REPLACE PROCEDURE usp_BusApp_GetFAQ()
BEGIN
    SELECT f.question AS Question, f.answer AS Answer FROM faq f ORDER BY f.faq_id;
END//
CREATE OR REPLACE PROCEDURE t2(MobileNo VARCHAR(20), Mode CHAR(1))
BEGIN
    SELECT 'ok' AS ResponseMsg, MobileNo AS ReturnMobileNo, Mode AS M, 7 AS N;
    SELECT f.question AS Question, f.answer AS Answer FROM faq f ORDER BY f.faq_id;
END//
DELIMITER ;
