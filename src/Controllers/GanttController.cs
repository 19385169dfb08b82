/*
 * Serves the Gantt page and its JSON and post endpoints, limiting task reads and writes to the
 * company of the signed-in user. Each action finds that company by matching the identity name
 * against users in the identity context, then queries or changes GanttData rows in the garden
 * context. Stored tasks become TaskData objects whose resource list keeps only ids found among the
 * company's resources from dropdown(). Add and update store posted resources as comma-terminated
 * strings of ids and names, and both contexts live and are disposed with the controller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using WebGardenService.Models;
using Microsoft.CSharp.RuntimeBinder;
using System.Data.Entity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.AspNet.Identity;
using System.Security.Claims;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace WebGardenService.Controllers
{
    [Authorize]
    public class GanttController : Controller
    {
        /// <summary>
        /// Identity data (users and their company) comes from this context, while jobs, resources
        /// and Gantt rows come from the one below; Dispose releases both.
        /// </summary>
        public readonly ApplicationDbContext _db = new ApplicationDbContext();
        public readonly GardenServicesContext _dbContext = new GardenServicesContext();
        public ApplicationSignInManager _signInManager;
        public ApplicationUserManager _userManager;
      

        public ApplicationUserManager UserManager
        {
            get
            {
                // Uses the assigned manager if there is one, otherwise fetches it from the OWIN
                // context on every access.
                return _userManager ?? HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>();
            }
            private set
            {
                _userManager = value;
            }
        }

        public ApplicationSignInManager SignInManager
        {

            get
            {

                return _signInManager ?? HttpContext.GetOwinContext().Get<ApplicationSignInManager>();
            }
            private set
            {
                _signInManager = value;
            }
        }
        /// <summary>
        /// Shape sent to the chart; the mappings below copy StartDate and EndDate as stored strings
        /// and fill only the listed fields.
        /// </summary>
        public class TaskData
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string StartDate { get; set; }
            public string EndDate { get; set; }
            public int Progress { get; set; }
            public int Duration { get; set; }
            public string JobNo { get; set; }
            public Guid CompanyGuid { get; set; }
            public string ParentId { get; set; }
            public List<string> ResourceID { get; set; }
            public string ResourceName { get; set; }
            public List<Array> Resource { get; set; }
        }
        /// <summary>
        /// Ids are kept as strings, so GetResourceValues compares them as text against the pieces
        /// of the stored comma list.
        /// </summary>
        public class myDropDown
        {
            public string ResourceID { get; set; }
            public string ddtext { get; set; }
        }
       
        public class Resource
        {
            public int ResourceId { get; set; }
            public string ddtext { get; set; }
        }
        /// <summary>
        /// Returns a fixed text whatever jobno is.
        /// </summary>
        public string MyDataIn(string jobno)
        {

            return "Good Job";
        }
        /// <summary>
        /// Same view data as Index, but the tasks are limited to one job and returned as JSON.
        /// </summary>
        public JsonResult GetJob(string jobno)
        {
            Guid companyGuid = Guid.Empty;
            String name = HttpContext.User.Identity.Name;

            IDbSet<ApplicationUser> users = _db.Users;
            // If several users share the name the last one wins; if none match, the Guid keeps its
            // initial value.
            foreach (var applicationUser in users.Where(user => user.UserName == name))
            {
                companyGuid = applicationUser.CompanyGuid;
            }
            // ToList loads every job and the company filter then runs in memory.
            var jobs = _dbContext.Jobs.ToList().Where(f => f.CompanyGuid == companyGuid);
            List<object> jobsList = new List<object>();

            foreach (var item in jobs)
            {
                jobsList.Add(new { id = item.JobId, ddtext = item.JobDescription });

            }
            ViewData["DropDownJob"] = jobsList;
            var data = GetDataSourceJob(jobno);
            ViewBag.datasource1 = data;
            ViewBag.resources = dropdown();
            return Json(data, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Fills the job dropdown, every task of the company and the resource list for the view.
        /// </summary>
        public ActionResult Index()
        {

            Guid companyGuid = Guid.Empty;
            String name = HttpContext.User.Identity.Name;

            IDbSet<ApplicationUser> users = _db.Users;
            foreach (var applicationUser in users.Where(user => user.UserName == name))
            {
                companyGuid = applicationUser.CompanyGuid;
            }
            var jobs = _dbContext.Jobs.ToList().Where(f => f.CompanyGuid == companyGuid);
            List<object> jobsList = new List<object>();

            foreach (var item in jobs)
            {
                jobsList.Add(new { id = item.JobId, ddtext = item.JobDescription});

            }
            ViewData["DropDownJob"] = jobsList;
            var data = GetDataSource();
            ViewBag.datasource1 = data;
            ViewBag.resources = dropdown();
            return View();
        }

        /// <summary>
        /// Same lookup as the actions inline: the last user with a matching name decides the
        /// company.
        /// </summary>
        private Guid CurrentCompanyGuid()
        {
            Guid companyGuid = Guid.Empty;
            String name = HttpContext.User.Identity.Name;

            IDbSet<ApplicationUser> users = _db.Users;
            foreach (var applicationUser in users.Where(user => user.UserName == name))
            {
                companyGuid = applicationUser.CompanyGuid;
            }
            return companyGuid;
        }

        private List<TaskData> GetDataSource()
        {
            Guid companyGuid = CurrentCompanyGuid();
            var tasks = _dbContext.GanttDatas.Where(h => h.CompanyGuid == companyGuid).ToList();
            // The query is materialized first because GetResourceValues is a C# method; it runs
            // per task and each call queries users and resources again.
            return tasks.Select(t => new TaskData()
            {
                Id = t.Id,
                Name = t.Name,
                StartDate = t.StartDate,
                EndDate = t.EndDate,
                JobNo = t.JobNo,
                Duration = t.Duration,
                Progress = t.PercentDone,
                CompanyGuid = t.CompanyGuid,
                ResourceID = GetResourceValues(t.ResourceID)

            }).ToList();
        }
        /// <summary>
        /// Matches both job number and company, so another company's tasks under the same job
        /// number are excluded.
        /// </summary>
        private List<TaskData> GetDataSourceJob(string jobno)
        {
            Guid companyGuid = CurrentCompanyGuid();
            var tasks = _dbContext.GanttDatas.Where(h => h.JobNo == jobno && h.CompanyGuid == companyGuid).ToList();
            return tasks.Select(t => new TaskData()
            {
                Id = t.Id,
                Name = t.Name,
                JobNo = t.JobNo,
                StartDate = t.StartDate,
                EndDate = t.EndDate,
                Duration = t.Duration,
                Progress = t.PercentDone,
                CompanyGuid = t.CompanyGuid,
                ResourceID = GetResourceValues(t.ResourceID)
            }).ToList();
        }
        /// <summary>
        /// The result is really a List&lt;myDropDown&gt;; GetResourceValues depends on that
        /// concrete type through its cast.
        /// </summary>
        public IEnumerable<object> dropdown()
        {
            Guid companyGuid = Guid.Empty;
            String name = HttpContext.User.Identity.Name;

            IDbSet<ApplicationUser> users = _db.Users;
            foreach (var applicationUser in users.Where(user => user.UserName == name))
            {
                companyGuid = applicationUser.CompanyGuid;
            }

            var resources = _dbContext.Resources.ToList().Where(j => j.CompanyGuid == companyGuid);
            
            return resources.Select(item => new myDropDown()
                { ResourceID = item.ResourceId.ToString(CultureInfo.InvariantCulture), ddtext = item.ResourceName }).ToList();
        }
        /// <summary>
        /// Splits the stored comma list and keeps each piece equal to a company resource id; for
        /// "3,7," with resources "3" and "5" the pieces are "3", "7" and "", giving ["3"]. A
        /// repeated id in the list appears repeatedly in the result.
        /// </summary>
        public List<string> GetResourceValues(string resourceArr)
        {
            List<string> ids = new List<string>();
            // The as cast only works because dropdown() builds a List<myDropDown>.
            List<myDropDown> resources = dropdown() as List<myDropDown>;
            foreach (var s in resourceArr.Split(','))
            {
                ids.AddRange(resources.Where(data => s == data.ResourceID).Select(data => data.ResourceID));
            }
            return ids;
        }
        /// <summary>
        /// The lookup matches both id and company, so Single throws when the task is missing or
        /// belongs to another company. Then nothing is deleted and the answer is status 500.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public void Delete(GanttData Task)
        {
            try
            {
                var idNumber = Task.Id;
                Guid companyGuid = CurrentCompanyGuid();
                _dbContext.GanttDatas.Remove(_dbContext.GanttDatas.Single(v => v.Id == idNumber && v.CompanyGuid == companyGuid));
                _dbContext.SaveChanges();
            }
            catch (Exception)
            {
                // Errors from SaveChanges land here too, so the caller learns of any failure only
                // from the status code.
                Response.StatusCode = 500;
            }
            
        }

        /// <summary>
        /// Overwrites company, job and resource fields of the posted task with server-side values
        /// before inserting it.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public void AddRecord(string jobno, GanttData Task, List<myDropDown> Resource)
        {
            Guid companyGuid = Guid.Empty;
            String name = HttpContext.User.Identity.Name;

            IDbSet<ApplicationUser> users = _db.Users;
            foreach (var applicationUser in users.Where(user => user.UserName == name))
            {
                companyGuid = applicationUser.CompanyGuid;
            }
            // With no matching user nothing is saved and the void action gives no sign of it; the
            // braced block below runs only when a company was found.
            if (companyGuid == Guid.Empty) return;
            {
                Task.CompanyGuid = companyGuid;
                Task.JobNo = jobno;
                // Posted resources {"3","Crew"} and {"5","Van"} become ResourceID "3,5," and
                // ResourceName "Crew,Van,".
                Task.ResourceID = GetResourceId(Resource);
                Task.ResourceName = GetResourceValue(Resource);
                _dbContext.GanttDatas.Add(Task);
                _dbContext.Entry(Task).State = EntityState.Added;
                _dbContext.SaveChanges();
            }

        }
        /// <summary>
        /// Answers "good" in every case, whether a row was updated, skipped or belongs to another
        /// company.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult UpdateRecord(string jobno, GanttData Task, List<myDropDown> Resource)
        {
            Guid companyGuid = Guid.Empty;
            String name = HttpContext.User.Identity.Name;

            IDbSet<ApplicationUser> users = _db.Users;
            // Enumerates every user and compares names in memory; the last match wins.
            foreach (var applicationUser in users)
            {
                if (applicationUser.UserName == name)
                {
                    companyGuid = applicationUser.CompanyGuid;
                }
            }
            if (companyGuid != Guid.Empty)
            {
                // The count guard makes the Single below safe from a missing id, since Single
                // throws when no row matches.
                var count = _dbContext.GanttDatas.Count(j => j.Id == Task.Id);
                if (count <= 0)
                    return Json("good", JsonRequestBehavior.AllowGet);
                var d = _dbContext.GanttDatas.Single(v => v.Id == Task.Id);
                if (d == null)
                    return Json("good", JsonRequestBehavior.AllowGet);
                // A task of another company is left unchanged and the caller gets the same reply
                // as on success.
                if (d.CompanyGuid != companyGuid)
                    return Json("good", JsonRequestBehavior.AllowGet);
                Task.CompanyGuid = companyGuid;
                Task.JobNo = jobno;
                Task.ResourceID = GetResourceId(Resource);
                Task.ResourceName = GetResourceValue(Resource);
                // SetValues copies every scalar property of the posted object by name onto the
                // tracked row, so fields the client omitted overwrite stored values with their
                // defaults; the key stays the same because Task.Id equalled d.Id in the lookup.
                _dbContext.Entry(d).CurrentValues.SetValues(Task);
                _dbContext.Entry(d).State = EntityState.Modified;
                _dbContext.SaveChanges();
            }
            return Json("good", JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Returns "" when the list is null, empty or starts with a null entry; otherwise each
        /// non-null entry's id is appended with a trailing comma, which GetResourceValues later
        /// splits.
        /// </summary>
        public string GetResourceId(List<myDropDown> resources)
        {
            var resourceId = "";
            bool hasResources = true;
            if (resources == null)
                hasResources = false;
            // A list whose first entry is null counts as empty even when later entries exist.
            if (resources != null && (resources.Count == 0 || resources[0] == null))
                hasResources = false;
            if (hasResources)
            {
                resourceId = resources
                    .Where(i => i != null)
                    .Select(i => i.ResourceID)
                    .Aggregate(resourceId, (current, id) => current + id + ",");
            }
            return resourceId;
        }
        /// <summary>
        /// Mirrors GetResourceId but joins the display texts, so the two strings line up entry by
        /// entry.
        /// </summary>
        public string GetResourceValue(List<myDropDown> resources)
        {

            var resourceValue = "";
            bool hasResources = true;
            if (resources == null)
                hasResources = false;
            if (resources != null && (resources.Count == 0 || resources[0] == null))
                hasResources = false;
            if (hasResources)
            {
                resourceValue = resources
                    .Where(i => i != null)
                    .Select(i => i.ddtext)
                    .Aggregate(resourceValue, (current, name) => current + name + ",");
            }
            return resourceValue;
        }

        /// <summary>
        /// Releases only the two contexts this controller created; the managers come from the OWIN
        /// context and are not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _db.Dispose();
                _dbContext.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
