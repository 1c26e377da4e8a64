-- The tables that the queries of data.cs read, with only the columns they read.
CREATE TABLE StudentMaster (studentid INT, studentname NVARCHAR(100), branchid INT, status INT);
CREATE TABLE StudentMaster_promotion (student_id INT, ClassStrucID INT, status INT, session_id_fk INT);
CREATE TABLE class_structure (clsstrucId INT, fk_clsid INT, BranchIDFK INT, Fk_sessionid INT);
CREATE TABLE ClassMaster (classid INT, classnm NVARCHAR(100));
CREATE TABLE PaymentReceipt (PayReceiptID INT, DateofPayment DATETIME, SessionID INT, Branchidfk INT);
CREATE TABLE paymentreceiptdetail (PaymentRecptIDFK INT, TotalAmt DECIMAL(18,2));
CREATE TABLE TransportGenMain (StudentID INT, sessionid INT, branchid INT);
CREATE TABLE EmpMaster (id INT, staff_id_fk INT, BranchID INT, status INT);
CREATE TABLE School_Staff (Staff_PKId INT, Staff_Name NVARCHAR(100));
CREATE TABLE Student_Attandence (stuRefIDFK INT, punchdate DATE);
CREATE TABLE Staff_Attandence (UserRefId INT, PunchDate DATE, PunchTime TIME);
CREATE TABLE FeeTermSchedule (FeeReceiptTermID INT, FeeTermName NVARCHAR(50), SessionID INT, branchid INT);
CREATE TABLE FeeGeneration_master (StudentID INT, ClassStrID INT, FeePeriodId INT, TotfeeAmt DECIMAL(18,2), BranchID INT, Scl_SessionID INT);
CREATE TABLE FeeReceipts (studentid INT, Termid_FK INT, TotalReceiptAmt DECIMAL(18,2), Branchidfk INT);
