/*
 * Serves Job records scoped to the signed-in user's company: each action maps the identity name to
 * a company Guid through the users table, then reads, adds, updates or removes jobs carrying that
 * Guid. Index fills the view's data source, while Insert, Update and Delete reply with JSON, the
 * last two returning the company's full job list. PhoneCosting instead finds the company from a
 * clocking machine's cell number and builds task and job dropdown lists.
 */
using System.Linq;
using System.Web;
using System.Web.Mvc;
using WebGardenService.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
namespace WebGardenService.Controllers
{
    [Authorize]
    public class JobCostingController : Controller
    {
        private ApplicationSignInManager _signInManager;
        private ApplicationUserManager _userManager;

        public ApplicationUserManager UserManager
        {
            get
            {
                // Falls back to the manager stored in the request's OWIN context when no instance
                // has been assigned.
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
            private set { _signInManager = value; }
        }
        /// <summary>
        /// Identity store, consulted here only to map the user name to a company Guid.
        /// </summary>
        private readonly ApplicationDbContext _db = new ApplicationDbContext();
        private readonly GardenServicesContext _dbContext = new GardenServicesContext();
        public ActionResult Index()
        {

            var companyGuid = Guid.Empty;
            string userName = HttpContext.User.Identity.Name;
            // Scans every user; if several share the name, the last one's company wins, and with
            // no match the Guid stays empty.
            foreach (ApplicationUser u in _db.Users)
            {
                if(u.UserName == userName)
                {
                    companyGuid = u.CompanyGuid;
                }
            }
            // With no company found, ViewBag.datasource is left unset and the view renders without
            // data.
            if(companyGuid != Guid.Empty)
            {
                // All jobs are loaded first, then filtered by company in memory.
                var data = _dbContext.Jobs.ToList().Where(v => v.CompanyGuid == companyGuid);


                ViewBag.datasource = data.ToList();
            }
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Insert(Job value)
        {
            var companyGuid = Guid.Empty;
            string userName = HttpContext.User.Identity.Name;
            foreach (ApplicationUser u in _db.Users)
            {
                if (u.UserName == userName)
                {
                    companyGuid = u.CompanyGuid;
                }
            }
            if (companyGuid != Guid.Empty)
            {
                _dbContext
                    .Jobs
                    .Add(value);
                // The company is stamped after Add but before SaveChanges, so the stored row
                // carries it whatever the client posted.
                value.CompanyGuid = companyGuid;
                _dbContext.Entry(value).State = EntityState.Added;

                _dbContext
                    .SaveChanges();


                    return Json(value, JsonRequestBehavior.AllowGet);
            }
            // No company resolved: nothing is saved and the posted job is echoed back unchanged.
            return Json(value, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Same lookup as in Index and Insert; returns Guid.Empty when no user name matches.
        /// </summary>
        private Guid CurrentCompanyGuid()
        {
            var companyGuid = Guid.Empty;
            string userName = HttpContext.User.Identity.Name;
            foreach (ApplicationUser u in _db.Users)
            {
                if (u.UserName == userName)
                {
                    companyGuid = u.CompanyGuid;
                }
            }
            return companyGuid;
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Update(Job value)
        {
            var companyGuid = CurrentCompanyGuid();

            // Single throws unless exactly one job has this id and belongs to the caller's
            // company, so another company's job cannot be updated.
            var original = _dbContext
                        .Jobs
                        .Single(v => v.JobId == value.JobId && v.CompanyGuid == companyGuid);

            // Set before SetValues so the copied values keep the caller's company rather than one
            // sent by the client.
            value.CompanyGuid = companyGuid;

            _dbContext
                .Entry(original)
                .CurrentValues
                .SetValues(value);

            _dbContext.Entry(original).State = EntityState.Modified;

            _dbContext
                .SaveChanges();

            // Returns the company's whole job list after the save.
            var data = _dbContext
                        .Jobs
                        .Where(v => v.CompanyGuid == companyGuid)
                        .ToList();
            return Json(data, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int key)
        {
            var companyGuid = CurrentCompanyGuid();

            // Single throws when the key is missing or belongs to another company, so nothing is
            // removed in that case.
            _dbContext
                .Jobs
                .Remove(_dbContext
                        .Jobs
                        .Single(v => v.JobId == key && v.CompanyGuid == companyGuid));

            _dbContext
                .SaveChanges();

            var data = _dbContext
                        .Jobs
                        .Where(v => v.CompanyGuid == companyGuid)
                        .ToList();
            return Json(data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// AllowAnonymous lifts the class-level Authorize, so the company is resolved from the cell
        /// number instead of a signed-in user.
        /// </summary>
        [AllowAnonymous]
        public ActionResult PhoneCosting(string cellno)
        {
            var companyGuid = Guid.Empty;
            if (cellno != null && cellno != string.Empty)
            {
                // The query argument is trimmed but stored CellNo values are compared as they are;
                // with several matches, the last machine's company is used.
                var cm = _dbContext
                    .ClockingMachines
                    .ToList()
                    .Where(v => v.CellNo == cellno.Trim());
                foreach (ClockingMachine p in cm)
                    companyGuid = p.CompanyGuid;
                if (companyGuid != Guid.Empty)
                {
                    var tasks = _dbContext
                    .Tasks
                    .ToList()
                    .Where(g => g.CompanyGuid == companyGuid);
                    var results = new List<object>();
                    foreach (JobTask v in tasks)
                        results.Add(new
                        {
                            TaskId = v.TaskId,
                            Name = v.Name
                        });

                    ViewData["DropDownTask"] = results;

                    var jobs = _dbContext
                    .Jobs
                    .ToList().Where(v => v.CompanyGuid == companyGuid);

                    var result = new List<object>();
                    foreach (Job v in jobs)
                        result.Add(new
                        {
                            JobId = v.JobId,
                            Name = v.JobDescription
                        });

                    ViewData["DropDownJob"] = result;
                }
            }
            return View();
        }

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
