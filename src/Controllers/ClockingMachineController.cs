/*
 * Serves the clocking machines of the signed-in user's company, behind authorization. Every action
 * first finds the company Guid by scanning all Identity users in ApplicationDbContext for the
 * current user name. It then reads or writes ClockingMachines in GardenServicesContext, filtered
 * by that Guid. Index hands the list to the view through ViewBag.datasource, while Insert, Update
 * and Delete are anti-forgery-checked posts that answer with JSON. Both contexts live as long as
 * the controller instance and are released together in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using WebGardenService.Models;

namespace WebGardenService.Controllers
{
    [Authorize]
    public class ClockingMachineController : Controller
    {
        //
        // GET: /ClockingMachine/
       
        private readonly ApplicationDbContext _db = new ApplicationDbContext();
        private readonly GardenServicesContext _dbContext = new GardenServicesContext();

        /// <summary>
        /// Returns the assigned manager if there is one, otherwise the instance registered in the
        /// request's OWIN context.
        /// </summary>
        public ApplicationUserManager UserManager
        {
            get
            {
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

        private ApplicationSignInManager _signInManager;
        private ApplicationUserManager _userManager;

        public ActionResult Index()
        {
            Guid companyGuid = Guid.Empty;
            string userName = HttpContext.User.Identity.Name;
            // Every user row is read; if several rows share the name the last one wins, and an
            // unknown name leaves Guid.Empty.
            foreach (ApplicationUser user in _db.Users)
            {
                if (user.UserName == userName)
                {
                    companyGuid = user.CompanyGuid;
                }
            }

            if (companyGuid != Guid.Empty)
            {
                // ToList loads the whole table before the company filter runs in memory; when no
                // company is found, ViewBag.datasource is never set.
                ViewBag.datasource = _dbContext.ClockingMachines.ToList().Where(v => v.CompanyGuid == companyGuid).ToList();
            }

            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Insert(ClockingMachine value)
        {
            Guid companyGuid = Guid.Empty;
            string userName = HttpContext.User.Identity.Name;
            foreach (ApplicationUser user in _db.Users)
            {
                if (user.UserName == userName)
                {
                    companyGuid = user.CompanyGuid;
                }
            }

            if (companyGuid != Guid.Empty)
            {
                _dbContext.ClockingMachines.Add(value);
                // The Guid is stamped after Add but before SaveChanges, so the stored row carries
                // the caller's company whatever value the client posted.
                value.CompanyGuid = companyGuid;
                _dbContext.Entry(value).State = System.Data.Entity.EntityState.Added;
                _dbContext.SaveChanges();

                return Json(value, JsonRequestBehavior.AllowGet);
            }

            // With no company found, nothing is saved and the posted value is echoed back as
            // received.
            return Json(value, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Update(ClockingMachine value)
        {
            Guid companyGuid = GetCompanyGuid();
            // Single throws unless exactly one row matches both the posted id and the caller's
            // company, so no change is saved for any other row.
            ClockingMachine item = _dbContext.ClockingMachines.Single(v => v.ClockingMachineId == value.ClockingMachineId && v.CompanyGuid == companyGuid);
            // Overwriting CompanyGuid before SetValues keeps the edited row in the caller's
            // company.
            value.CompanyGuid = companyGuid;
            _dbContext.Entry(item).CurrentValues.SetValues(value);
            _dbContext.Entry(item).State = System.Data.Entity.EntityState.Modified;
            _dbContext.SaveChanges();

            // Replies with the company's whole refreshed list rather than just the edited item.
            var data = _dbContext.ClockingMachines.Where(v => v.CompanyGuid == companyGuid).ToList();
            return Json(data, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int key)
        {
            Guid companyGuid = GetCompanyGuid();
            // As in Update, Single throws before anything is removed unless the key belongs to the
            // caller's company.
            _dbContext.ClockingMachines.Remove(_dbContext.ClockingMachines.Single(v => v.ClockingMachineId == key && v.CompanyGuid == companyGuid));
            _dbContext.SaveChanges();

            var data = _dbContext.ClockingMachines.Where(v => v.CompanyGuid == companyGuid).ToList();
            return Json(data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Same lookup as Index and Insert: the last matching user wins, and Guid.Empty is returned
        /// when none matches.
        /// </summary>
        private Guid GetCompanyGuid()
        {
            Guid companyGuid = Guid.Empty;
            string userName = HttpContext.User.Identity.Name;
            foreach (ApplicationUser user in _db.Users)
            {
                if (user.UserName == userName)
                {
                    companyGuid = user.CompanyGuid;
                }
            }
            return companyGuid;
        }

        /// <summary>
        /// Both contexts are owned by this controller, so they are disposed here only on the
        /// managed path.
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
