-- Branch 1, session 1. Dates and the terms around the current month come from GETDATE().
INSERT INTO ClassMaster VALUES (1, 'Nursery'), (2, 'KG');
INSERT INTO class_structure VALUES (10, 1, 1, 1), (11, 1, 1, 1), (20, 2, 1, 1);
INSERT INTO StudentMaster VALUES (1, 'Asha', 1, 1), (2, 'Ravi', 1, 1), (3, 'Meena', 1, 1), (4, 'Kabir', 1, 1);
INSERT INTO StudentMaster_promotion VALUES (1, 10, 1, 1), (2, 10, 1, 1), (3, 20, 1, 1), (4, 20, 0, 1);
INSERT INTO TransportGenMain VALUES (1, 1, 1), (1, 1, 1), (2, 1, 1);
INSERT INTO PaymentReceipt VALUES (1, GETDATE(), 1, 1), (2, GETDATE(), 1, 1), (3, '2020-01-15', 1, 1);
INSERT INTO paymentreceiptdetail VALUES (1, 1500), (1, 250.50), (2, 1000), (3, 999);
INSERT INTO School_Staff VALUES (1, 'Teacher'), (2, 'Asst. teacher'), (3, 'Principal'), (4, 'Driver'), (5, 'Ayah');
INSERT INTO EmpMaster VALUES (1, 1, 1, 1), (2, 2, 1, 1), (3, 1, 1, 0), (4, 3, 1, 1), (5, 4, 1, 1), (6, 5, 1, 1);
INSERT INTO Staff_Attandence VALUES (1, CAST(GETDATE() AS DATE), '13:00:00'), (1, CAST(GETDATE() AS DATE), '08:00:00'),
    (4, CAST(GETDATE() AS DATE), '09:00:00'), (2, '2020-01-01', '08:00:00');
INSERT INTO Student_Attandence VALUES (1, CAST(GETDATE() AS DATE)), (1, CAST(GETDATE() AS DATE)), (3, CAST(GETDATE() AS DATE)), (2, '2020-01-01');

-- Terms 1 and 2: the two months before this one; 3: this month; 4: next month.
CREATE TABLE #months (n INT, name NVARCHAR(20));
INSERT INTO #months VALUES (1, 'January'), (2, 'February'), (3, 'March'), (4, 'April'), (5, 'May'), (6, 'June'),
    (7, 'July'), (8, 'August'), (9, 'September'), (10, 'October'), (11, 'November'), (12, 'December');
INSERT INTO FeeTermSchedule SELECT 1, name, 1, 1 FROM #months WHERE n = (MONTH(GETDATE()) + 9) % 12 + 1;
INSERT INTO FeeTermSchedule SELECT 2, name, 1, 1 FROM #months WHERE n = (MONTH(GETDATE()) + 10) % 12 + 1;
INSERT INTO FeeTermSchedule SELECT 3, name, 1, 1 FROM #months WHERE n = MONTH(GETDATE());
INSERT INTO FeeTermSchedule SELECT 4, name, 1, 1 FROM #months WHERE n = MONTH(GETDATE()) % 12 + 1;
DROP TABLE #months;

INSERT INTO FeeGeneration_master VALUES (1, 10, 1, 1000, 1, 1), (1, 10, 2, 1000, 1, 1), (1, 10, 3, 1000, 1, 1), (1, 10, 4, 1000, 1, 1),
    (2, 10, 1, 1000, 1, 1), (2, 10, 2, 1000, 1, 1), (2, 10, 3, 1000, 1, 1), (2, 10, 4, 1000, 1, 1),
    (3, 20, 1, 1200, 1, 1), (3, 20, 2, 1200, 1, 1), (3, 20, 3, 1200, 1, 1), (3, 20, 4, 1200, 1, 1);
-- Student 1 pays this month's term in two receipts.
INSERT INTO FeeReceipts VALUES (1, 1, 1000, 1), (1, 2, 1000, 1), (1, 3, 600, 1), (1, 3, 400, 1), (1, 4, 1000, 1),
    (2, 1, 1000, 1), (3, 1, 1200, 1), (3, 3, 1200, 1);
