/*
 * Lets a signed-in user manage their company record and that company's users. Both are scoped by
 * the company Guid of the current Identity user, which is found by scanning ApplicationDbContext
 * for the user name. Company and Users rows live in GardenServicesContext. Index fills
 * ViewBag.datasource with companies and ViewBag.datasource1 with users. The plain Insert, Update
 * and Delete posts edit companies, the Child-prefixed posts edit Users rows, and all of them
 * answer with JSON. ChildInsert also creates a matching Identity login through UserManager, so a
 * new user resolves to the same company on later requests.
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
    public class CompanyController : Controller
    {
        //
        // GET: /Company/

        private readonly ApplicationDbContext _db = new ApplicationDbContext();
        private readonly GardenServicesContext _dbContext = new GardenServicesContext();

        /// <summary>
        /// Returns the assigned manager or, failing that, the one from the OWIN context;
        /// ChildInsert relies on it to create logins.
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
            // The last user row whose name matches wins; an unknown name leaves Guid.Empty, and
            // both ViewBag entries then stay unset.
            foreach (ApplicationUser user in _db.Users)
            {
                if (user.UserName == userName)
                {
                    companyGuid = user.CompanyGuid;
                }
            }

            if (companyGuid != Guid.Empty)
            {
                // Companies and Users are each loaded in full, then filtered in memory to the
                // caller's company.
                ViewBag.datasource = _dbContext.Companies.ToList().Where(c => c.CompanyGuid == companyGuid).ToList();

                ViewBag.datasource1 = _dbContext.Userses.ToList().Where(u => u.CompanyGuid == companyGuid).ToList();
            }

            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Insert(Company value)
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
                _dbContext.Companies.Add(value);
                // Stamping the Guid before SaveChanges ties the new company to the caller,
                // whatever the client posted.
                value.CompanyGuid = companyGuid;
                _dbContext.Entry(value).State = System.Data.Entity.EntityState.Added;
                _dbContext.SaveChanges();

                return Json(value, JsonRequestBehavior.AllowGet);
            }

            // With no company found, nothing is saved and the posted value is returned unchanged.
            return Json(value, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Update(Company value)
        {
            Guid companyGuid = GetCompanyGuid();
            // Single throws unless exactly one row matches both the id and the caller's company,
            // so only the caller's own rows can be edited.
            Company item = _dbContext.Companies.Single(v => v.CompanyId == value.CompanyId && v.CompanyGuid == companyGuid);
            value.CompanyGuid = companyGuid;
            _dbContext.Entry(item).CurrentValues.SetValues(value);
            _dbContext.Entry(item).State = System.Data.Entity.EntityState.Modified;
            _dbContext.SaveChanges();

            // The reply is the company's full refreshed list, not the single edited record.
            var data = _dbContext.Companies.Where(c => c.CompanyGuid == companyGuid).ToList();
            return Json(data, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int key)
        {
            Guid companyGuid = GetCompanyGuid();
            // Single throws before Remove unless the key belongs to the caller's company.
            _dbContext.Companies.Remove(_dbContext.Companies.Single(v => v.CompanyId == key && v.CompanyGuid == companyGuid));
            _dbContext.SaveChanges();

            var data = _dbContext.Companies.Where(c => c.CompanyGuid == companyGuid).ToList();
            return Json(data, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ChildUpdate(Users value)
        {
            Guid companyGuid = GetCompanyGuid();
            // Same guard as Update, applied to Users rows: Single throws unless the UserId belongs
            // to the caller's company.
            Users item = _dbContext.Userses.Single(v => v.UserId == value.UserId && v.CompanyGuid == companyGuid);
            // Forcing the caller's Guid before SetValues keeps the edited user inside the same
            // company.
            value.CompanyGuid = companyGuid;
            _dbContext.Entry(item).CurrentValues.SetValues(value);
            _dbContext.Entry(item).State = System.Data.Entity.EntityState.Modified;
            _dbContext.SaveChanges();

            var data = _dbContext.Userses.Where(u => u.CompanyGuid == companyGuid).ToList();
            return Json(data, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ChildInsert(Users value)
        {
            Guid companyGuid = Guid.Empty;
            string userName = HttpContext.User.Identity.Name;
            foreach (ApplicationUser currentUser in _db.Users)
            {
                if (currentUser.UserName == userName)
                {
                    companyGuid = currentUser.CompanyGuid;
                }
            }

            if (companyGuid != Guid.Empty)
            {
                // The login uses the posted Email as both user name and email, and carries the
                // caller's company Guid, so the new user's own requests resolve to this company.
                var user = new ApplicationUser { UserName = value.Email, Email = value.Email, CompanyGuid = companyGuid };
                // If Create fails, for example on a duplicate name or a rejected password, no
                // Users row is written.
                var result = UserManager.Create(user, value.Password);
                if (result.Succeeded)
                {
                    // The Users row is added only after the Identity login exists.
                    value.CompanyGuid = companyGuid;
                    _dbContext.Userses.Add(value);
                    _dbContext.SaveChanges();

                    return Json(value, JsonRequestBehavior.AllowGet);
                }
            }

            // Returns null both when no company is found and when login creation fails; MVC turns
            // a null result into an empty response.
            return null;
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ChildDelete(int key)
        {
            Guid companyGuid = GetCompanyGuid();
            // Removes only the Users row; the Identity login created by ChildInsert is not touched
            // here.
            _dbContext.Userses.Remove(_dbContext.Userses.Single(v => v.UserId == key && v.CompanyGuid == companyGuid));
            _dbContext.SaveChanges();

            var data = _dbContext.Userses.Where(u => u.CompanyGuid == companyGuid).ToList();
            return Json(data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The last matching user wins, and Guid.Empty is returned when no user name matches.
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
        /// Releases both contexts owned by this controller instance.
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
