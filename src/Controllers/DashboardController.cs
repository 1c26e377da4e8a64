/*
 * Serves twelve GET endpoints under api/dashboard/, each named by its method through the [action]
 * token. Every action builds a fresh data object, passes its query-string arguments on unchanged
 * and returns that call's result, which Program's JSON setup writes out with dasboard's own
 * property names.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using API.Models;

namespace API.Controllers
{
    /// <summary>
    /// One GET action per query of data. Each call uses a new data instance.
    /// </summary>
    [Route("api/dashboard/[action]")]
    public class DashboardController : ControllerBase
    {
        /// <summary>
        /// Query names bind without regard to case, so branchId=1 and branchid=1 both reach
        /// branchId. The class has no [ApiController], so a missing or unparsable value runs the
        /// action with 0 or null rather than answering 400.
        /// </summary>
        [HttpGet]
        public List<dasboard> Get_Total_Student(int branchId, string sessid) => new data().Get_Total_Student(branchId, sessid);

        [HttpGet]
        public List<dasboard> Get_Total_Fees_Monthwise(int branchid, string sessid) => new data().Get_Total_Fees_Monthwise(branchid, sessid);

        [HttpGet]
        public List<dasboard> Get_Total_Trasnport(int branchid, string sessionid) => new data().Get_Total_Trasnport(branchid, sessionid);

        [HttpGet]
        public List<dasboard> Get_Total_Teacher(int branchid) => new data().Get_Total_Teacher(branchid);

        [HttpGet]
        public List<dasboard> stud_attendance_Daywise(int branchid, string sessid) => new data().stud_attendance_Daywise(branchid, sessid);

        [HttpGet]
        public List<dasboard> tot_staff_atten_daywise(int branchId) => new data().tot_staff_atten_daywise(branchId);

        [HttpGet]
        public List<dasboard> get_att_staff_day_graphwise(int branchId) => new data().get_att_staff_day_graphwise(branchId);

        [HttpGet]
        public List<dasboard> total_fees_deaulter_curmnth(int branchid, string sessid) => new data().total_fees_deaulter_curmnth(branchid, sessid);

        [HttpGet]
        public List<dasboard> defaulter_graphwise(int branchid, string sessid) => new data().defaulter_graphwise(branchid, sessid);

        [HttpGet]
        public List<dasboard> feescollect_pending_allmonths(int branchid, string sessid) => new data().feescollect_pending_allmonths(branchid, sessid);

        /// <summary>
        /// Unlike the other actions, this one returns a single object that holds two lists,
        /// FeeTerms and Classes, so callers must deserialise it as dasboard.DashboardData.
        /// </summary>
        [HttpGet]
        public dasboard.DashboardData get_classname_Month(int branchid, string sessid) => new data().get_classname_Month(branchid, sessid);

        [HttpGet]
        public List<dasboard> feerec_pending_parm(int classid, int branchid, string sessid) => new data().feerec_pending_parm(classid, branchid, sessid);
    }
}
