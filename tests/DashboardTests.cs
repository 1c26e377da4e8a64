using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using API.Models;
using Microsoft.AspNetCore.Mvc.Testing;
using SqlServerStandIn;
using Xunit;

namespace API.Tests
{
    /// <summary>The SQL Server stand-in with src/schema.sql and data.sql, and the service reading it.</summary>
    public class Service : IDisposable
    {
        readonly WebApplicationFactory<Program> factory = new WebApplicationFactory<Program>();
        readonly HttpClient client;

        public Service()
        {
            int port = new TdsServer(Path.Combine(AppContext.BaseDirectory, "schema.sql"), Path.Combine(AppContext.BaseDirectory, "data.sql")).Start(0);
            // This variable is set before CreateClient, the call that starts the host, so it
            // already exists when the host starts up.
            Environment.SetEnvironmentVariable("SCHOOLDB", $"data source=127.0.0.1,{port};initial catalog=schooldb;user id=school;password=school");
            client = factory.CreateClient();
        }

        /// <summary>
        /// System.Text.Json matches property names case-sensitively by default, so this depends on
        /// Program keeping dasboard's names unchanged in the JSON. The .Result call blocks until
        /// the response arrives.
        /// </summary>
        public T Get<T>(string request) => JsonSerializer.Deserialize<T>(client.GetStringAsync("/api/dashboard/" + request).Result);

        public void Dispose() => factory.Dispose();
    }

    public class DashboardTests : IClassFixture<Service>
    {
        /// <summary>
        /// Formatted as yyyy-MM-dd to match the Date text expected from stud_attendance_Daywise.
        /// </summary>
        static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");
        static readonly Func<dasboard, string> Fees = r => $"{r.Classname} {r.Monthname} {r.totalstudent} {r.nooffeespaidbystudent} {r.paidfees} {r.totalclassfees} {r.pendingfees}";
        readonly Service service;

        public DashboardTests(Service service) => this.service = service;

        /// <summary>
        /// Gives the full month name in the invariant culture, offset from today. In March,
        /// Month(-2) is January and Month(1) is April, and an offset may cross a year end.
        /// </summary>
        static string Month(int offset) => DateTime.Today.AddMonths(offset).ToString("MMMM", CultureInfo.InvariantCulture);

        /// <summary>
        /// Sorting both sides in ordinal order lets an assertion ignore the order in which rows
        /// come back.
        /// </summary>
        static string[] Sorted(IEnumerable<string> rows) => rows.OrderBy(row => row, StringComparer.Ordinal).ToArray();

        string[] Rows(string request, Func<dasboard, string> row) => service.Get<List<dasboard>>(request).Select(row).ToArray();

        [Fact]
        public void Get_Total_Student_counts_active_enrolments_of_the_session() =>
            Assert.Equal(new[] { "3" }, Rows("Get_Total_Student?branchId=1&sessid=1", r => r.student));

        [Fact]
        public void Get_Total_Fees_Monthwise_sums_this_months_payments() =>
            Assert.Equal(new[] { Month(0) + " 2,750.50" }, Rows("Get_Total_Fees_Monthwise?branchid=1&sessid=1", r => $"{r.Monthname} {r.totalFees}"));

        [Fact]
        public void Get_Total_Trasnport_counts_each_student_once() =>
            Assert.Equal(new[] { "2" }, Rows("Get_Total_Trasnport?branchid=1&sessionid=1", r => r.totaltransport));

        [Fact]
        public void Get_Total_Teacher_counts_active_teachers() =>
            Assert.Equal(new[] { "2" }, Rows("Get_Total_Teacher?branchid=1", r => r.countteacher));

        [Fact]
        public void One_data_instance_answers_more_than_one_query()
        {
            var school = new data();
            Assert.Equal("2", school.Get_Total_Teacher(1).Single().countteacher);
            Assert.Equal("3", school.Get_Total_Student(1, "1").Single().student);
        }

        [Fact]
        public void stud_attendance_Daywise_gives_todays_attendance_per_class() =>
            Assert.Equal(new[] { Today + " Nursery 2 1 1", Today + " KG 1 1 0" },
                Rows("stud_attendance_Daywise?branchid=1&sessid=1", r => $"{r.Date} {r.Classname} {r.totalstudent} {r.Present} {r.Absent}"));

        [Fact]
        public void tot_staff_atten_daywise_counts_each_punching_employee_once() =>
            Assert.Equal(new[] { "5 2 3" }, Rows("tot_staff_atten_daywise?branchId=1", r => $"{r.tot_staff} {r.staff_presnt} {r.staff_absent}"));

        [Fact]
        public void get_att_staff_day_graphwise_splits_attendance_by_staff_group()
        {
            string[] rows = Rows("get_att_staff_day_graphwise?branchId=1", r => $"{r.staff_group} {r.tot_staff} {r.staff_presnt} {r.staff_absent}");
            // Teacher must come first, and the remaining groups are checked in any order.
            Assert.Equal("Teacher 2 1 1", rows[0]);
            Assert.Equal(new[] { "Admin/Principal 1 1 0", "Ayah/Aayah 1 0 1", "Other 1 0 1", "Teacher 2 1 1" }, Sorted(rows));
        }

        [Fact]
        public void total_fees_deaulter_curmnth_counts_unpaid_fees_of_earlier_terms() =>
            Assert.Equal(new[] { "2" }, Rows("total_fees_deaulter_curmnth?branchid=1&sessid=1", r => r.totaldefaulter));

        [Fact]
        public void defaulter_graphwise_gives_this_months_paid_and_unpaid_per_class() =>
            Assert.Equal(new[] { "Nursery 2 1 1", "KG 1 1 0" },
                Rows("defaulter_graphwise?branchid=1&sessid=1", r => $"{r.Classname} {r.totalstudent} {r.paidfees} {r.unpaidfees}"));

        // Collected and pending fees per class and term, up to this month.
        static readonly string[] FeesUpToThisMonth =
        {
            $"KG {Month(-2)} 1 1 1200 1200 0", $"KG {Month(0)} 1 1 1200 1200 0",
            $"Nursery {Month(-2)} 2 2 2000 2000 0", $"Nursery {Month(-1)} 2 1 1000 2000 1000", $"Nursery {Month(0)} 2 1 1000 2000 1000",
        };

        [Fact]
        public void feescollect_pending_allmonths_gives_collected_and_pending_per_class_and_term() =>
            Assert.Equal(Sorted(FeesUpToThisMonth.Append($"Nursery {Month(1)} 2 1 1000 2000 1000")),
                Sorted(Rows("feescollect_pending_allmonths?branchid=1&sessid=1", Fees)));

        [Fact]
        public void feerec_pending_parm_gives_terms_up_to_this_month_in_month_order_for_all_classes_or_one()
        {
            List<dasboard> all = service.Get<List<dasboard>>("feerec_pending_parm?classid=0&branchid=1&sessid=1");
            Assert.Equal(Sorted(FeesUpToThisMonth), Sorted(all.Select(Fees)));
            // Month names are parsed back into numbers to check that the rows come in month order.
            int[] months = all.Select(r => DateTime.ParseExact(r.Monthname, "MMMM", CultureInfo.InvariantCulture).Month).ToArray();
            Assert.Equal(months.OrderBy(month => month), months);
            // classid=2 narrows the answer to KG, which has id 2 in get_classname_Month, while
            // classid=0 above gives every class.
            Assert.Equal(Sorted(FeesUpToThisMonth.Where(row => row.StartsWith("KG "))), Sorted(Rows("feerec_pending_parm?classid=2&branchid=1&sessid=1", Fees)));
        }

        [Fact]
        public void get_classname_Month_lists_the_terms_and_each_class_once()
        {
            var lists = service.Get<dasboard.DashboardData>("get_classname_Month?branchid=1&sessid=1");
            // Term ids 1 to 4 run from two months ago to next month, and single-digit ids keep the
            // ordinal sort in id order.
            Assert.Equal(new[] { "1 " + Month(-2), "2 " + Month(-1), "3 " + Month(0), "4 " + Month(1) }, Sorted(lists.FeeTerms.Select(r => $"{r.id} {r.Monthname}")));
            Assert.Equal(new[] { "1 Nursery", "2 KG" }, Sorted(lists.Classes.Select(r => $"{r.id} {r.Classname}")));
        }

        /// <summary>
        /// Branch 9 has no rows, and each of these endpoints must then give an empty list rather
        /// than a row of zeros or nulls.
        /// </summary>
        [Theory]
        [InlineData("Get_Total_Trasnport?branchid=9&sessionid=1")]
        [InlineData("Get_Total_Teacher?branchid=9")]
        [InlineData("tot_staff_atten_daywise?branchId=9")]
        [InlineData("total_fees_deaulter_curmnth?branchid=9&sessid=1")]
        public void A_branch_with_nothing_to_count_gives_an_empty_list(string request) =>
            Assert.Empty(service.Get<List<dasboard>>(request));
    }
}
