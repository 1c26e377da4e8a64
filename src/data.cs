/*
 * Runs read-only SQL Server queries for a school dashboard and returns the rows as lists of
 * dasboard objects whose fields all hold strings. Each public method takes the branch, and usually
 * the session, as SQL parameters, runs one batch through a SqlDataAdapter and copies the named
 * columns of each result row into a new dasboard. Most figures are tied to the server clock
 * through GETDATE(), so the same arguments give different results on different days or months. No
 * state is kept between calls except the connection string. get_classname_Month is the only method
 * that returns two lists, wrapped in a DashboardData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using API.Models;
using static API.Models.dasboard;

namespace API.Models
{
    /// <summary>
    /// Each query method reads from a new connection that con gives on each use, except
    /// get_att_staff_day_graphwise, which opens its own. Results come back as lists of dasboard
    /// rows with every value converted to a string.
    /// </summary>
    public class data { 
         /// <summary>
         /// Reads the SCHOOLDB environment variable each time the property is read, and falls back
         /// to the built-in string only when that variable is not set. Each using block that takes
         /// con owns the connection and disposes it at the end.
         /// </summary>
         SqlConnection con => new SqlConnection(Environment.GetEnvironmentVariable("SCHOOLDB") ?? @"data source=203.0.113.10;initial catalog=schooldb;user id=school;password=<db-password>");
         /// <summary>
         /// Returns a single-element list whose student field holds the count. COUNT(*) without
         /// GROUP BY always yields exactly one row, so the list has one item even for an empty
         /// branch, with student "0".
         /// </summary>
         public List<dasboard> Get_Total_Student(int branchId,string sessid)
        {

            List<dasboard> lc = new List<dasboard>();
            using (SqlConnection con1 = con)
            {
                // Counts promotion rows with status '1' in the given session whose student belongs
                // to the branch. The inner joins to class_structure and ClassMaster drop any
                // promotion row that has no matching class. Rows are not made distinct, so a
                // student with two active promotion rows in the session is counted twice.
                string str = "select COUNT(*) as totalstudent from StudentMaster_promotion smp inner join StudentMaster sm on sm.studentid=smp.student_id inner join class_structure cs on cs.clsstrucId=smp.ClassStrucID inner join ClassMaster cm on cm.classid= cs.fk_clsid where sm.branchid=@branchid and smp.status='1' and smp.session_id_fk=@sessid";
                using (SqlCommand cmd = new SqlCommand(str, con1))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchId);
                    cmd.Parameters.AddWithValue("@sessid", sessid);
                    cmd.CommandText = str;
                    // Fill opens the closed connection, reads the result and closes it again, so
                    // no explicit Open is needed here.
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Plain ToString is used on the column here, while the other methods use
                        // Convert.ToString; COUNT(*) is never NULL, so both give the same text.
                        lc.Add(new dasboard()
                        {
                            student = dr["totalstudent"].ToString()
                        });
                    }

                }
                return lc;

            }

        }
        /// <summary>
        /// Despite the name, the WHERE clause limits payments to the current year and month of the
        /// database server, so the result has at most one row. The list is empty when no payment
        /// receipt was dated in the current month.
        /// </summary>
        public List<dasboard> Get_Total_Fees_Monthwise(int branchid, string sessid)
        {
            List<dasboard> lc = new List<dasboard>();

            using (SqlConnection con1 = con)
            {
                // Totals receipt detail amounts by month for the session and branch. FORMAT with
                // 'N2' turns the sum into text on the server, with two decimals and digit
                // grouping, so 12345.5 comes back as something like "12,345.50" and totalFees is
                // display text rather than a number to add up.
                string str = @"
            			 SELECT 
    DATENAME(MONTH, pr.DateofPayment) AS MonthName, 
    FORMAT(SUM(prd.TotalAmt), 'N2') AS TotalFees -- Format to two decimal places
FROM 
    paymentreceiptdetail prd  
INNER JOIN 
    PaymentReceipt pr ON pr.PayReceiptID = prd.PaymentRecptIDFK 
WHERE 
    pr.SessionID = @sessid 
    AND pr.Branchidfk = @branchid
    AND YEAR(pr.DateofPayment) = YEAR(GETDATE()) 
    AND MONTH(pr.DateofPayment) = MONTH(GETDATE())  
GROUP BY 
    DATENAME(MONTH, pr.DateofPayment), 
    MONTH(pr.DateofPayment)
ORDER BY 
    MONTH(pr.DateofPayment)";

                using (SqlCommand cmd = new SqlCommand(str, con1))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);
                    cmd.Parameters.AddWithValue("@sessid", sessid);

                    cmd.CommandText = str;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        // MonthName comes from DATENAME, so its spelling follows the language
                        // setting of the server session.
                        lc.Add(new dasboard()
                        {
                            Monthname = Convert.ToString(dr["MonthName"]),

                            totalFees = Convert.ToString(dr["TotalFees"]),

                        });
                    }

                }
                return lc;

            }

        }

            /// <summary>
            /// Returns at most one element whose totaltransport field holds the count of distinct
            /// students with a transport record in the session and branch.
            /// </summary>
            public List<dasboard> Get_Total_Trasnport(int branchid, string sessionid)
        {
            List<dasboard> lc = new List<dasboard>();

            using (SqlConnection con1 = con)
            {
                // COUNT(DISTINCT StudentID) counts a student with several TransportGenMain rows
                // once. The HAVING clause removes the single aggregate row when the count is 0, so
                // a branch with no transport students returns an empty list rather than an item
                // holding "0".
                string str = @"
            
SELECT COUNT(DISTINCT(StudentID)) AS TotTransport
FROM [dbo].[TransportGenMain]
WHERE sessionid = @sessid
  AND branchid = @branchid 

HAVING COUNT(DISTINCT(StudentID)) > 0		 

";

                using (SqlCommand cmd = new SqlCommand(str, con1))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);
                    cmd.Parameters.AddWithValue("@sessid", sessionid);

                    cmd.CommandText = str;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        lc.Add(new dasboard()
                        {
                            totaltransport = Convert.ToString(dr["TotTransport"]),

                            

                        });
                    }

                }
                return lc;

            }

        }

        /// <summary>
        /// Has no session parameter; the count covers every active employee of the branch at the
        /// time of the call.
        /// </summary>
        public List<dasboard> Get_Total_Teacher(int branchid)
        {
            List<dasboard> lc = new List<dasboard>();

            using (SqlConnection con1 = con)
            {
                // Counts distinct EmpMaster ids with status '1' whose School_Staff name contains
                // TEACHER anywhere, so a staff name such as "Head Teacher" is included. As with
                // the transport count, HAVING turns a count of 0 into no row, and the method then
                // returns an empty list.
                string str = @"
            

Select
  
   count(distinct id) as teacher
    FROM
        EmpMaster em
        INNER JOIN School_Staff ss ON ss.Staff_PKId = em.staff_id_fk
    WHERE
        em.BranchID = @branchid
        AND em.status = '1'
	
  and ss.Staff_Name like '%TEACHER%'		 
 having count(distinct (id))>0
";

                using (SqlCommand cmd = new SqlCommand(str, con1))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);

                    cmd.CommandText = str;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        lc.Add(new dasboard()
                        {
                            countteacher = Convert.ToString(dr["teacher"]),



                        });
                    }

                }
                return lc;

            }

        }

        /// <summary>
        /// Returns one element per class that has at least one attendance punch today, with Date,
        /// ClassName, total, present and absent counts. A class where nobody punched today does not
        /// appear at all, because the outer query starts from Student_Attandence.
        /// </summary>
        public List<dasboard> stud_attendance_Daywise(int branchid, string sessid)
        {
            List<dasboard> lc = new List<dasboard>();

            using (SqlConnection con1 = con)
            {
                // TotalStudents counts distinct active students per class structure for the
                // session and branch. The main query counts distinct students who punched today
                // per class and subtracts. For example, a class with TotalCount 30 and 24 distinct
                // punching students gives PresentCount 24 and AbsentCount 6. Style 23 in CONVERT
                // gives yyyy-mm-dd, so comparing the converted punchdate with the converted
                // GETDATE() ignores the time of day.
                string str = @"

WITH TotalStudents AS (
    SELECT 
        smp.ClassStrucID,
        COUNT(DISTINCT sm.studentid) AS TotalCount
    FROM 
        StudentMaster_Promotion smp
    JOIN 
        StudentMaster sm ON smp.Student_ID = sm.studentid
    JOIN 
        Class_Structure cs ON smp.ClassStrucID = cs.clsstrucId
    WHERE 
        smp.Session_Id_FK = @sessid
        AND smp.Status = 1
        AND sm.BranchID = @branchid
        AND cs.BranchIDFK = @branchid
    GROUP BY 
        smp.ClassStrucID
)
SELECT 
    CONVERT(VARCHAR, sa.punchdate, 23) AS Date,
          -- Include Class ID in the SELECT statement
    cm.classnm AS ClassName,
    ts.TotalCount AS TotalStudents,  -- Add total students column
    COUNT(DISTINCT sa.stuRefIDFK) AS PresentCount,
    (ts.TotalCount - COUNT(DISTINCT sa.stuRefIDFK)) AS AbsentCount

FROM 
    Student_Attandence sa
JOIN 
    StudentMaster_Promotion smp ON sa.stuRefIDFK = smp.Student_ID
JOIN 
    StudentMaster sm ON smp.Student_ID = sm.studentid
JOIN 
    Class_Structure cs ON smp.ClassStrucID = cs.clsstrucId
JOIN 
    ClassMaster cm ON cs.fk_clsid = cm.classid
JOIN 
    TotalStudents ts ON smp.ClassStrucID = ts.ClassStrucID  -- Join with ClassStrucID to get correct total students for each class
WHERE 
    CONVERT(VARCHAR, sa.punchdate, 23) = CONVERT(VARCHAR, GETDATE(), 23)  -- Compare punchdate with current date
    AND smp.Session_Id_FK = @sessid
    AND smp.Status = 1
    AND sm.BranchID = @branchid
    AND cs.BranchIDFK = @branchid

GROUP BY 
    sa.punchdate, cm.classid, cm.classnm, ts.TotalCount  -- Include Class ID in GROUP BY
ORDER BY 
    cm.classid;   -- Order by Class ID


";

                using (SqlCommand cmd = new SqlCommand(str, con1))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);
                    cmd.Parameters.AddWithValue("@sessid", sessid);
                cmd.CommandText = str;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Every column is converted to a string; the counts arrive as text such as
                        // "24" and must be parsed by callers that need numbers.
                        lc.Add(new dasboard()
                        {
                            Date = Convert.ToString(dr["Date"]),
                            Present = Convert.ToString(dr["PresentCount"]),
                            Absent = Convert.ToString(dr["AbsentCount"]),
                            Classname = Convert.ToString(dr["ClassName"]),
                            totalstudent = Convert.ToString(dr["TotalStudents"])

                        });
                    }

                }
            }
            return lc;

        }

        /// <summary>
        /// Returns at most one element with total, present and absent staff counts for today across
        /// the whole branch.
        /// </summary>
        public List<dasboard> tot_staff_atten_daywise(int branchId)
        {
            List<dasboard> lc = new List<dasboard>();

            using (SqlConnection con1 = con)
            {
                // RankedPunches numbers each employee's punches today in time order, AccPunch
                // being PunchDate and PunchTime joined into one datetime, and rn = 1 keeps only
                // the first punch. PresentStaff therefore counts each employee who punched at
                // least once today, once. TotalStaff counts active employees; its HAVING removes
                // the row when there are none, and then the LEFT JOIN has nothing to attach to and
                // no row is returned. For example, 40 active staff with 35 who punched gives Total
                // 40, Present 35, Absent 5.
                string str = @"
	
	WITH RankedPunches AS (
    SELECT 
        CONVERT(DATETIME, CONVERT(CHAR(8), PunchDate, 112) + ' ' + CONVERT(CHAR(8), PunchTime, 108)) AS AccPunch,
        Staff_Attandence.PunchDate, 
        PunchTime, 
        Staff_Name, 
        UserRefId,
        ss.Staff_PKId,
        ROW_NUMBER() OVER (PARTITION BY UserRefId, CAST(PunchDate AS DATE) ORDER BY CONVERT(DATETIME, CONVERT(CHAR(8), PunchDate, 112) + ' ' + CONVERT(CHAR(8), PunchTime, 108))) AS rn
    FROM 
        Staff_Attandence 
        INNER JOIN EmpMaster em ON Staff_Attandence.UserRefId = em.id 
        INNER JOIN School_Staff ss ON ss.Staff_PKId = em.Staff_Id_Fk
    WHERE     CAST(Staff_Attandence.PunchDate AS DATE) = CAST(GETDATE() AS DATE)
        AND em.branchid =@branchid
        AND YEAR(Staff_Attandence.PunchDate) = YEAR(GETDATE())
),
TotalStaff AS (
    SELECT 
        COUNT(*) AS Total_Staff
    FROM 
        EmpMaster em
        INNER JOIN School_Staff ss ON ss.Staff_PKId = em.staff_id_fk
    WHERE 
        em.BranchID = @branchid
        AND em.status = '1'
having count(*)>0
),
PresentStaff AS (
    SELECT 
        COUNT(RankedPunches.Staff_Name) AS Present_Staff
    FROM 
        RankedPunches
    WHERE 
        rn = 1
)
SELECT 
    TotalStaff.Total_Staff,
    ISNULL(PresentStaff.Present_Staff, 0) AS Present_Staff,
    TotalStaff.Total_Staff - ISNULL(PresentStaff.Present_Staff, 0) AS Absent_Staff
FROM 
    TotalStaff
LEFT JOIN 
    PresentStaff ON 1 = 1
ORDER BY 
    TotalStaff.Total_Staff



";

                using (SqlCommand cmd = new SqlCommand(str, con1))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchId);
                    cmd.CommandText = str;
                    
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        lc.Add(new dasboard()
                        {
                           tot_staff = Convert.ToString(dr["Total_Staff"]),
                           staff_presnt = Convert.ToString(dr["Present_Staff"]),
                           staff_absent = Convert.ToString(dr["Absent_Staff"])

                        });
                    }
                    // Returning inside the using blocks still disposes the command and the
                    // connection before the list reaches the caller.
                    return lc;
                }
            }
        }
    
        /// <summary>
        /// Splits today's staff attendance into groups derived from School_Staff names and returns
        /// one element per group, largest group first.
        /// </summary>
        public List<dasboard> get_att_staff_day_graphwise(int branchId)
        {
            List<dasboard> lc = new List<dasboard>();

            // Builds its connection directly from the same environment variable and fallback as
            // con, but with a differently spaced fallback string.
            using (SqlConnection conn = new SqlConnection(Environment.GetEnvironmentVariable("SCHOOLDB") ?? @"data source = 203.0.113.10; initial catalog = schooldb; user id = school; password = <db-password>"))
            {
                // The same CASE expression appears four times and must stay identical in all of
                // them, or the LEFT JOIN between TotalStaff and PresentStaff will stop matching
                // groups. CASE takes the first WHEN that matches, so a name containing both
                // Teacher and Admin falls in Teacher. Driver, Guard and Sweeper map to 'Other',
                // the same label as the ELSE branch, so they share one group with any unmatched
                // name. A group with staff but no punches today gets Present 0 through ISNULL; for
                // example, Teacher with 20 total and 18 punching gives Absent 2. Here PunchDate
                // itself is compared to today's date, without the cast used in
                // tot_staff_atten_daywise.
                string str = @"


WITH RankedPunches AS (
    SELECT 
        CONVERT(DATETIME, CONVERT(CHAR(8), PunchDate, 112) + ' ' + CONVERT(CHAR(8), PunchTime, 108)) AS AccPunch,
        Staff_Attandence.PunchDate, 
        PunchTime, 
        Staff_Name, 
        UserRefId,
        ss.Staff_PKId,
        ROW_NUMBER() OVER (PARTITION BY UserRefId, CAST(PunchDate AS DATE) ORDER BY CONVERT(DATETIME, CONVERT(CHAR(8), PunchDate, 112) + ' ' + CONVERT(CHAR(8), PunchTime, 108))) AS rn
    FROM 
        Staff_Attandence 
        INNER JOIN EmpMaster em ON Staff_Attandence.UserRefId = em.id 
        INNER JOIN School_Staff ss ON ss.Staff_PKId = em.Staff_Id_Fk
    WHERE 
        Staff_Attandence.PunchDate = CAST(GETDATE() AS DATE)  -- Current date used here
        AND em.branchid = @branchid
        AND YEAR(Staff_Attandence.PunchDate) = YEAR(GETDATE())  -- Automatically filter by current year
),
TotalStaff AS (
    SELECT 
        CASE 
            WHEN Staff_Name LIKE '%Teacher%' THEN 'Teacher'
            WHEN Staff_Name LIKE '%Principal%' 
                OR Staff_Name LIKE '%Admin%' 
                OR Staff_Name LIKE '%Coordinator%' 
                OR Staff_Name LIKE '%M.D.%' 
                OR Staff_Name LIKE '%Office incharge%' 
                OR Staff_Name LIKE '%Education%' 
                THEN 'Admin/Principal'
            WHEN Staff_Name LIKE '%Ayah%' OR Staff_Name LIKE '%Ayaa%' THEN 'Ayah/Aayah'
            WHEN Staff_Name LIKE '%Driver%' OR Staff_Name LIKE '%Guard%' OR Staff_Name LIKE '%Sweeper%' THEN 'Other'
            ELSE 'Other'
        END AS Staff_Group,
        COUNT(*) AS Total_Staff
    FROM 
        EmpMaster em
        INNER JOIN School_Staff ss ON ss.Staff_PKId = em.staff_id_fk
    WHERE 
        em.BranchID = @branchid
        AND em.status = '1'
    GROUP BY
        CASE 
            WHEN Staff_Name LIKE '%Teacher%' THEN 'Teacher'
            WHEN Staff_Name LIKE '%Principal%' 
                OR Staff_Name LIKE '%Admin%' 
                OR Staff_Name LIKE '%Coordinator%' 
                OR Staff_Name LIKE '%M.D.%' 
                OR Staff_Name LIKE '%Office incharge%' 
                OR Staff_Name LIKE '%Education%' 
                THEN 'Admin/Principal'
            WHEN Staff_Name LIKE '%Ayah%' OR Staff_Name LIKE '%Ayaa%' THEN 'Ayah/Aayah'
            WHEN Staff_Name LIKE '%Driver%' OR Staff_Name LIKE '%Guard%' OR Staff_Name LIKE '%Sweeper%' THEN 'Other'
            ELSE 'Other'
        END
),
PresentStaff AS (
    SELECT 
        CASE 
            WHEN Staff_Name LIKE '%Teacher%' THEN 'Teacher'
            WHEN Staff_Name LIKE '%Principal%' 
                OR Staff_Name LIKE '%Admin%' 
                OR Staff_Name LIKE '%Coordinator%' 
                OR Staff_Name LIKE '%M.D.%' 
                OR Staff_Name LIKE '%Office incharge%' 
                OR Staff_Name LIKE '%Education%' 
                THEN 'Admin/Principal'
            WHEN Staff_Name LIKE '%Ayah%' OR Staff_Name LIKE '%Ayaa%' THEN 'Ayah/Aayah'
            WHEN Staff_Name LIKE '%Driver%' OR Staff_Name LIKE '%Guard%' OR Staff_Name LIKE '%Sweeper%' THEN 'Other'
            ELSE 'Other'
        END AS Staff_Group,
        COUNT(RankedPunches.Staff_Name) AS Present_Staff
    FROM 
        RankedPunches
    WHERE 
        rn = 1
    GROUP BY 
        CASE 
            WHEN Staff_Name LIKE '%Teacher%' THEN 'Teacher'
            WHEN Staff_Name LIKE '%Principal%' 
                OR Staff_Name LIKE '%Admin%' 
                OR Staff_Name LIKE '%Coordinator%' 
                OR Staff_Name LIKE '%M.D.%' 
                OR Staff_Name LIKE '%Office incharge%' 
                OR Staff_Name LIKE '%Education%' 
                THEN 'Admin/Principal'
            WHEN Staff_Name LIKE '%Ayah%' OR Staff_Name LIKE '%Ayaa%' THEN 'Ayah/Aayah'
            WHEN Staff_Name LIKE '%Driver%' OR Staff_Name LIKE '%Guard%' OR Staff_Name LIKE '%Sweeper%' THEN 'Other'
            ELSE 'Other'
        END
)
SELECT 
    ts.Staff_Group,
    SUM(ts.Total_Staff) AS Total_Staff,
    ISNULL(SUM(ps.Present_Staff), 0) AS Present_Staff,
    SUM(ts.Total_Staff) - ISNULL(SUM(ps.Present_Staff), 0) AS Absent_Staff
FROM 
    TotalStaff ts
LEFT JOIN 
    PresentStaff ps ON ts.Staff_Group = ps.Staff_Group
GROUP BY 
    ts.Staff_Group
ORDER BY 
    SUM(ts.Total_Staff) DESC 


";

                using (SqlCommand cmd = new SqlCommand(str, conn))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchId);
                    cmd.CommandText = str;

                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        // staff_group carries one of the labels produced by the CASE expression:
                        // Teacher, Admin/Principal, Ayah/Aayah or Other.
                        lc.Add(new dasboard()
                        {
                            staff_group=Convert.ToString(dr["Staff_Group"]),
                            tot_staff = Convert.ToString(dr["Total_Staff"]),
                            staff_presnt = Convert.ToString(dr["Present_Staff"]),
                            staff_absent = Convert.ToString(dr["Absent_Staff"])

                        });
                    }

                }
                return lc;

            }

        }

        /// <summary>
        /// Returns at most one element whose totaldefaulter field holds the count of unpaid
        /// generated fee entries for terms before the current month's term.
        /// </summary>
        public List<dasboard> total_fees_deaulter_curmnth(int branchid,string sessid) 
  
         {

            List<dasboard> lc = new List<dasboard>();
            using (SqlConnection con1 = con)
            {
                // The batch first finds the FeeTermSchedule id whose term name equals the current
                // month name, then stores in #storetermid every generated fee period of the
                // session with a smaller id. It counts FeeGeneration_master rows for active
                // students that have no FeeReceipts row for the same student, branch and term. The
                // count is per fee entry, not per student: one student unpaid for three earlier
                // terms adds 3. If no term carries the month name, @currentFeeReceiptId stays
                // NULL, the comparison matches nothing, the count is 0 and HAVING removes the row,
                // giving an empty list.
                string str = @"


DECLARE @monthstore VARCHAR(50);
DECLARE @currentFeeReceiptId INT;

-- Get the current month name
SET @monthstore = FORMAT(GETDATE(), 'MMMM');

-- Get the current FeeReceiptTermId for the current month
SELECT 
    @currentFeeReceiptId = feereceipttermid
FROM 
    [FeeTermSchedule]
WHERE 
    branchid = @branchid
    AND sessionid = @sessid 
    AND feetermname = @monthstore;

-- Create a temporary table to store FeePeriodIds
CREATE TABLE #storetermid (FeePeriodID INT);

-- Insert distinct FeePeriodId values into the temporary table
INSERT INTO #storetermid
SELECT DISTINCT 
    fg.FeePeriodId
FROM 
    [FeeGeneration_master] fg
WHERE 
    fg.BranchID =@branchid
    AND fg.Scl_SessionID = @sessid
    AND fg.FeePeriodId IN (
        SELECT 
            ft.feereceipttermid
        FROM 
            [FeeTermSchedule] ft
        WHERE 
            ft.branchid =@branchid
            AND ft.sessionid = @sessid
            AND ft.feereceipttermid < @currentFeeReceiptId -- IDs less than current month
    );

-- Select all values from the temporary table to verify

			SELECT 
 count(*) as Defaulter
FROM 
    [FeeGeneration_master] fgm
inner join 
    StudentMaster sm ON  fgm.StudentID=sm.studentid 
LEFT JOIN 
    FeeReceipts fr
ON 
    fgm.StudentID = fr.StudentID 
    AND fgm.BranchID = fr.Branchidfk 
    AND fgm.FeePeriodId = fr.Termid_FK
WHERE 
    fr.StudentID IS    NULL  and fgm.BranchID=@branchid	and fgm.FeePeriodId in(SELECT * FROM #storetermid)  and sm.status=1 
 having count(*)>0	 
-- Drop the temporary table (optional if not needed further)
DROP TABLE #storetermid;
	 
";
                using (SqlCommand cmd = new SqlCommand(str, con1))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);
                    cmd.Parameters.AddWithValue("@sessid", sessid);

                    cmd.CommandText = str;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    // Fill reads the first result set the batch returns, which is the Defaulter
                    // count; the variable assignment and the temporary table statements return no
                    // rows to it.
                    foreach (DataRow dr in dt.Rows)
                    {
                        lc.Add(new dasboard()
                        {
                            totaldefaulter = Convert.ToString(dr["Defaulter"])

                        });
                    }
                    return lc;
                }
            }
        }


        /// <summary>
        /// Returns one element per class, in ClassID order, with the total, paid and unpaid student
        /// counts for the term named after the current month.
        /// </summary>
        public List<dasboard> defaulter_graphwise(int branchid, string sessid)
        
        {

            // The term id comes from matching the FeeTermName with DATENAME(MONTH, GETDATE()), so
            // it depends on term names spelled the way the server spells month names. If no term
            // matches, @feereceiptid is NULL, the LEFT JOIN to FeeReceipts finds nothing, every
            // PaidStatus is 0, and each class reports all its students as unpaid. The LEFT JOIN to
            // class_structure is followed by an inner join on one of its columns, so students
            // without a class structure still drop out.
            List<dasboard> lc = new List<dasboard>();
            using (SqlConnection con1 = con)
            {
                // PaidStatus is 1 when any receipt exists for the student in that term. DISTINCT
                // keeps one row per student when the term was paid in several receipts.
                string str = @"


	  DECLARE @feereceiptid INT;
DECLARE @storevar VARCHAR(50);

-- Get the current month name
SET @storevar = (SELECT DATENAME(MONTH, GETDATE()));

	   SET @feereceiptid = (
    SELECT FeeReceiptTermID
    FROM [dbo].[FeeTermSchedule]
    WHERE branchid = @branchid
      AND FeeTermName = @storevar
      AND SessionID = @sessid
);
	
WITH FeeStatus AS (
    SELECT DISTINCT sm.studentid, 
           sm.studentname, 
           cm.ClassNm,
           cm.ClassID,
           CASE 
               WHEN fs.studentid IS NOT NULL THEN 1 ELSE 0 
           END AS PaidStatus  -- 1 if paid, 0 if unpaid
    FROM StudentMaster_Promotion smp 
    INNER JOIN StudentMaster sm ON sm.studentid = smp.Student_ID
    LEFT JOIN class_structure cs ON smp.classStrucid = cs.clsstrucId
    INNER JOIN classmaster cm ON cm.ClassID = cs.Fk_clsid
    LEFT JOIN FeeReceipts fs ON fs.studentid = sm.studentid
     
        AND fs.termid_fk = @feereceiptid  -- Specific term ID
    WHERE smp.status = '1'
      AND sm.branchid = @branchid
      AND smp.Session_Id_FK = @sessid
	
)
SELECT ClassNm, 
       COUNT(studentid) AS TotalStudents,   -- Total number of students
       SUM(PaidStatus) AS PaidStudents,     -- Count of paid students
       COUNT(studentid) - SUM(PaidStatus) AS UnpaidStudents  -- Total minus paid gives unpaid
FROM FeeStatus
GROUP BY ClassNm,ClassID
order by ClassID
";
                using (SqlCommand cmd = new SqlCommand(str, con1))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);
                    cmd.Parameters.AddWithValue("@sessid", sessid);

                    cmd.CommandText = str;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    // Each row gives counts such as TotalStudents 30, PaidStudents 22 and
                    // UnpaidStudents 8, where unpaid is computed in SQL as total minus the sum of
                    // PaidStatus.
                    foreach (DataRow dr in dt.Rows)
                    {
                        lc.Add(new dasboard()
                        {
                            totalstudent = Convert.ToString(dr["TotalStudents"]),
                            paidfees = Convert.ToString(dr["PaidStudents"]),
                            unpaidfees = Convert.ToString(dr["UnpaidStudents"]),
                            Classname = Convert.ToString(dr["ClassNm"])

                        });
                    }
                    return lc;
                }
            }
        }

        /// <summary>
        /// Returns one element per class, fee term and class structure combination that has at
        /// least one receipt in the session, with paid and pending amounts.
        /// </summary>
        public List<dasboard> feescollect_pending_allmonths(int branchid,string sessid)
        {

            List<dasboard> lc = new List<dasboard>();
            using (SqlConnection con1 = con)
            {
                // The WHERE tests on frs.TotalReceiptAmt, fts.SessionID and fts.feetermname reject
                // rows where the LEFT JOINs found nothing, so only students who have a receipt for
                // a term of this session remain. total_class_fee multiplies the number of distinct
                // active students in a class by the TotfeeAmt of its generated fees; for example,
                // 30 students at 1500 gives 45000, and receipts totalling 30000 give PendingFees
                // 15000. Because that derived table groups by TotfeeAmt too, a class whose
                // generated fees carry two different amounts produces a separate output row for
                // each amount. TotalStudentsPerClass is counted per class structure by the
                // correlated subquery, independently of the receipts.
                string str = @"


SELECT  
    cm.ClassNm,
    
    COUNT(DISTINCT sm.studentid) AS StudentsPaidFeesCount,  -- Students who have paid fees
    SUM(frs.TotalReceiptAmt) AS TotalReceivedAmount,
    fts.FeeTermName,

    (SELECT COUNT(DISTINCT sm1.studentid)
     FROM StudentMaster_promotion smp1
     INNER JOIN StudentMaster sm1 ON sm1.studentid = smp1.student_id
     WHERE smp1.ClassStrucID = smp.ClassStrucID
       AND sm1.branchid = @branchid
       AND smp1.status = '1'
       AND smp1.session_id_fk = @sessid) AS TotalStudentsPerClass,  -- Total students in the class
    total_class_fee.total_fee AS TotalClassFee,  -- Added total class fee from Query 2
    (total_class_fee.total_fee - SUM(frs.TotalReceiptAmt)) AS PendingFees  -- Calculate pending fees
FROM 
    StudentMaster_promotion smp
INNER JOIN 
    StudentMaster sm ON sm.studentid = smp.student_id
INNER JOIN 
    class_structure cs ON cs.clsstrucId = smp.ClassStrucID
INNER JOIN 
    ClassMaster cm ON cm.classid = cs.fk_clsid
LEFT JOIN 
    FeeReceipts frs ON frs.studentid = smp.student_id
LEFT JOIN 
    FeeTermSchedule fts ON fts.feereceipttermid = frs.Termid_FK
LEFT JOIN 
    (
        SELECT 
            cm.classid,
            COUNT(DISTINCT sm.studentid) AS totalclass_wise_student,
            fgm.TotfeeAmt,
            COUNT(DISTINCT sm.studentid) * fgm.TotfeeAmt AS total_fee
        FROM 
            StudentMaster_promotion smp
        INNER JOIN 
            StudentMaster sm ON sm.studentid = smp.student_id
        INNER JOIN 
            class_structure cs ON cs.clsstrucId = smp.ClassStrucID
        INNER JOIN 
            ClassMaster cm ON cm.classid = cs.fk_clsid
        INNER JOIN 
            FeeGeneration_master fgm ON fgm.ClassStrID = cs.clsstrucId
        WHERE 
            sm.branchid = @branchid
            AND smp.status = '1'
            AND smp.session_id_fk = @sessid
        GROUP BY 
            cm.classid, 
            fgm.TotfeeAmt
    ) AS total_class_fee ON total_class_fee.classid = cm.classid
WHERE 
    sm.branchid = @branchid
    AND smp.status = '1'
    AND fts.SessionID = @sessid
    AND smp.session_id_fk = @sessid
    AND frs.TotalReceiptAmt IS NOT NULL
    AND fts.feetermname IS NOT NULL
GROUP BY 
    cm.ClassNm, fts.FeeTermName,  smp.ClassStrucID, total_class_fee.total_fee;

";
                using (SqlCommand cmd = new SqlCommand(str, con1))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);
                    cmd.Parameters.AddWithValue("@sessid", sessid);

                    cmd.CommandText = str;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        // The amount fields keep the SQL numeric values as text. A NULL
                        // TotalClassFee, from a class with no generated fees, makes PendingFees
                        // NULL as well, and both arrive as empty strings.
                        lc.Add(new dasboard()
                        {
                            totalstudent = Convert.ToString(dr["TotalStudentsPerClass"]),
                            nooffeespaidbystudent = Convert.ToString(dr["StudentsPaidFeesCount"]),
                            Monthname = Convert.ToString(dr["FeeTermName"]),
                            totalclassfees = Convert.ToString(dr["TotalClassFee"]),
                            pendingfees = Convert.ToString(dr["PendingFees"]),
                            paidfees = Convert.ToString(dr["TotalReceivedAmount"]),
                            Classname = Convert.ToString(dr["ClassNm"])

                        });
                    }
                    return lc;
                }
            }
        }

        /// <summary>
        /// Loads the fee terms and the classes of a session and branch for use as selection lists,
        /// returning them together as FeeTerms and Classes.
        /// </summary>
        public dasboard.DashboardData get_classname_Month(int branchid, string sessid)
        {
            List<dasboard> lc = new List<dasboard>();
            List<dasboard> cls = new List<dasboard>();

            using (SqlConnection con1 = con)
            {
                // Opening the connection here lets both Fill calls reuse it: Fill leaves an
                // already open connection open, and the explicit Close below ends it after the
                // second query.
                con1.Open();

                // First Query: Fetch Month Names
                string str = "SELECT FeeReceiptTermID, FeeTermName \r\n                          FROM FeeTermSchedule \r\n                          WHERE branchid = @branchid AND sessionid = @sessid";
                // No ORDER BY is given, so terms come back in whatever order the server returns
                // them. A NULL FeeReceiptTermID would make Convert.ToInt32 throw.
                using (SqlCommand cmd = new SqlCommand(str, con1))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);
                    cmd.Parameters.AddWithValue("@sessid", sessid);
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        lc.Add(new dasboard()
                        {
                            Monthname = Convert.ToString(dr["FeeTermName"]),
                            id = Convert.ToInt32(dr["FeeReceiptTermID"])
                        });
                    }
                }

                // Second Query: Fetch Class Names
                string clsname = "SELECT DISTINCT cm.ClassID, cm.ClassNm \r\n                          FROM class_structure cs \r\n                          INNER JOIN ClassMaster cm ON cs.fk_clsid = cm.classid  \r\n                          WHERE cs.BranchIDFK = @branchid AND Fk_sessionid = @sessid";
                // DISTINCT on ClassID and ClassNm keeps one entry per class even when the class
                // has several class structures in the session.
                using (SqlCommand cmd = new SqlCommand(clsname, con1))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);
                    cmd.Parameters.AddWithValue("@sessid", sessid);
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        cls.Add(new dasboard()
                        {
                            Classname = Convert.ToString(dr["ClassNm"]),
                            id = Convert.ToInt32(dr["ClassID"])
                        });
                    }
                }

                con1.Close();
            }

            // Return both lists as a single object
            return new dasboard.DashboardData
            {
                FeeTerms = lc,
                Classes = cls
            };
        }

        /// <summary>
        /// Same receipt and pending figures as feescollect_pending_allmonths, limited to terms up
        /// to and including the current month's term, optionally filtered to one class, and sorted
        /// by calendar month.
        /// </summary>
        public List<dasboard> feerec_pending_parm(int classid,int branchid, string sessid)
        {

            List<dasboard> lc = new List<dasboard>();
            using (SqlConnection con1 = con)
            {
                // #storetermid is filled with <=, so unlike total_fees_deaulter_curmnth the
                // current month's term is included. If no term name matches the current month, the
                // temporary table stays empty and the method returns no rows. @ClassID = 0
                // disables the class filter, so classid 0 returns every class. The ORDER BY maps
                // term names January to December onto 1 to 12 and sends any other name to 13, so a
                // term named "Admission" sorts after December.
                string str = @"
         

 DECLARE @monthstore VARCHAR(50);
DECLARE @currentFeeReceiptId INT;

-- Get the current month name
SET @monthstore = FORMAT(GETDATE(), 'MMMM');

-- Get the current FeeReceiptTermId for the current month
SELECT 
    @currentFeeReceiptId = feereceipttermid
FROM 
    [FeeTermSchedule]
WHERE 
    branchid = @branchid 
    AND sessionid = @sessid
    AND feetermname = @monthstore;

-- Create a temporary table to store FeePeriodIds
CREATE TABLE #storetermid (FeePeriodID INT);

-- Insert distinct FeePeriodId values into the temporary table
INSERT INTO #storetermid
SELECT DISTINCT 
    fg.FeePeriodId
FROM 
    [FeeGeneration_master] fg
WHERE 
    fg.BranchID =@branchid
    AND fg.Scl_SessionID = @sessid
    AND fg.FeePeriodId IN (
        SELECT 
            ft.feereceipttermid
        FROM 
            [FeeTermSchedule] ft
        WHERE 
            ft.branchid =@branchid
            AND ft.sessionid = @sessid
            AND ft.feereceipttermid <= @currentFeeReceiptId -- IDs less than current month
    );

 
 SELECT
      cm.ClassNm,
      COUNT(DISTINCT sm.studentid) AS StudentsPaidFeesCount,
      SUM(frs.TotalReceiptAmt) AS TotalReceivedAmount,
      fts.FeeTermName,
      (SELECT COUNT(DISTINCT sm1.studentid)
       FROM StudentMaster_promotion smp1
       INNER JOIN StudentMaster sm1 ON sm1.studentid = smp1.student_id
       WHERE smp1.ClassStrucID = smp.ClassStrucID
         AND sm1.branchid = @branchid
         AND smp1.status = '1'
         AND smp1.session_id_fk = @sessid) AS TotalStudentsPerClass,
      total_class_fee.total_fee AS TotalClassFee,
      (total_class_fee.total_fee - SUM(frs.TotalReceiptAmt)) AS PendingFees
  FROM 
      StudentMaster_promotion smp
  INNER JOIN 
      StudentMaster sm ON sm.studentid = smp.student_id
  INNER JOIN 
      class_structure cs ON cs.clsstrucId = smp.ClassStrucID
  INNER JOIN 
      ClassMaster cm ON cm.classid = cs.fk_clsid
  LEFT JOIN 
      FeeReceipts frs ON frs.studentid = smp.student_id
  LEFT JOIN 
      FeeTermSchedule fts ON fts.feereceipttermid = frs.Termid_FK
  LEFT JOIN 
      (
          SELECT 
              cm.classid,
              COUNT(DISTINCT sm.studentid) AS totalclass_wise_student,
              fgm.TotfeeAmt,
              COUNT(DISTINCT sm.studentid) * fgm.TotfeeAmt AS total_fee
          FROM 
              StudentMaster_promotion smp
          INNER JOIN 
              StudentMaster sm ON sm.studentid = smp.student_id
          INNER JOIN 
              class_structure cs ON cs.clsstrucId = smp.ClassStrucID
          INNER JOIN 
              ClassMaster cm ON cm.classid = cs.fk_clsid
          INNER JOIN 
              FeeGeneration_master fgm ON fgm.ClassStrID = cs.clsstrucId
          WHERE 
              sm.branchid = @branchid
              AND smp.status = '1'
              AND smp.session_id_fk = @sessid
          GROUP BY 
              cm.classid,
              fgm.TotfeeAmt
      ) AS total_class_fee ON total_class_fee.classid = cm.classid
  WHERE 
      sm.branchid = @branchid
      AND smp.status = '1'
      AND (@ClassID = 0 OR cm.ClassID = @ClassID)
    
      AND smp.session_id_fk = @sessid
      AND frs.TotalReceiptAmt IS NOT NULL
      AND fts.FeeReceiptTermID in(SELECT * FROM #storetermid)
  GROUP BY 
      cm.ClassNm, fts.FeeTermName, smp.ClassStrucID, total_class_fee.total_fee
	  order by

CASE
        WHEN fts.FeeTermName = 'January' THEN 1
        WHEN fts.FeeTermName = 'February' THEN 2
        WHEN fts.FeeTermName = 'March' THEN 3
        WHEN fts.FeeTermName = 'April' THEN 4
        WHEN fts.FeeTermName = 'May' THEN 5
        WHEN fts.FeeTermName = 'June' THEN 6
        WHEN fts.FeeTermName = 'July' THEN 7
        WHEN fts.FeeTermName = 'August' THEN 8
        WHEN fts.FeeTermName = 'September' THEN 9
        WHEN fts.FeeTermName = 'October' THEN 10
        WHEN fts.FeeTermName = 'November' THEN 11
        WHEN fts.FeeTermName = 'December' THEN 12
        ELSE 13 -- Default case for unrecognized terms
    END;
	  DROP TABLE #storetermid;
        ";

                using (SqlCommand cmd = new SqlCommand(str, con1))
                {
                    cmd.Parameters.AddWithValue("@branchid", branchid);
                    cmd.Parameters.AddWithValue("@sessid", sessid);
                    // Supplies the @ClassID value that the class filter in the query reads;
                    // passing 0 selects all classes.
                    cmd.Parameters.AddWithValue("@ClassID", classid);
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        lc.Add(new dasboard()
                        {
                            totalstudent = Convert.ToString(dr["TotalStudentsPerClass"]),
                            nooffeespaidbystudent = Convert.ToString(dr["StudentsPaidFeesCount"]),
                            totalclassfees = Convert.ToString(dr["TotalClassFee"]),
                            pendingfees = Convert.ToString(dr["PendingFees"]),
                            paidfees = Convert.ToString(dr["TotalReceivedAmount"]),
                            Classname = Convert.ToString(dr["ClassNm"]),
                            Monthname = Convert.ToString(dr["FeeTermName"])

                        });
                    }
                }

            }
            // The list is returned after the connection's using block has disposed it; an empty
            // list means no receipts matched the terms and class filter.
            return lc;

        }
    }

}
