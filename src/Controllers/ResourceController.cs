/*
 * Serves a view and JSON insert, update and delete actions for Resource rows, limited to the
 * signed-in user's company. Each action maps the identity name to a CompanyGuid through the
 * Identity users in ApplicationDbContext, then works on Resources in GardenServicesContext. Both
 * contexts live as long as the controller and are released in Dispose.
 */
using System.Linq;
using System.Web;
using System.Web.Mvc;
using WebGardenService.Models;
using System;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using System.Data;
using System.Data.Entity;

namespace WebGardenService.Controllers
{
    public class ResourceController : Controller
    {
        /// <summary>
        /// Identity store, read here only to find the current user's CompanyGuid; Resources
        /// themselves live in the other context.
        /// </summary>
        private readonly ApplicationDbContext _db = new ApplicationDbContext();
        private readonly GardenServicesContext _dbContext = new GardenServicesContext();
        private ApplicationSignInManager _signInManager;
        private ApplicationUserManager _userManager;

        public ApplicationUserManager UserManager
        {
            get
            {
                // Returns the field when one was set, otherwise the per-request manager registered
                // in the OWIN context.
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
        //
        // GET: /Resource/
        public ActionResult Index()
        {
            var uname = HttpContext.User.Identity.Name;
            Guid companyGuid = Guid.Empty;
            var users = _db.Users;
            // Every user is scanned, and the CompanyGuid of the last one whose UserName equals the
            // identity name wins; with no match it stays Guid.Empty.
            foreach (ApplicationUser user in users)
            {
                if (user.UserName == uname)
                {
                    companyGuid = user.CompanyGuid;
                }
            }
            if (companyGuid != Guid.Empty)
            {
                // ToList loads the whole Resources table first, so the company filter runs in
                // memory rather than in the SQL query.
                var resources =
                    _dbContext.Resources.ToList()
                        .Where(r => r.CompanyGuid == companyGuid);
                ViewBag.datasource =
                    resources.ToList();
            }
            return View();
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Insert([System.Web.Http.FromBody] Resource value)
        {
            Guid companyGuid = Guid.Empty;
            var uname = HttpContext.User.Identity.Name;
            var users = _db.Users;
            foreach (ApplicationUser user in users)
            {
                if (user.UserName == uname)
                {
                    companyGuid = user.CompanyGuid;
                }
            }
            if (companyGuid != Guid.Empty)
            {

                _dbContext.Resources.Add(value);
                // The server-side company replaces any CompanyGuid carried in the posted body, and
                // the entity is marked Added before saving.
                value.CompanyGuid = companyGuid;
                _dbContext.Entry(value).State = EntityState.Added;
                _dbContext.SaveChanges();

                return Json(value, JsonRequestBehavior.AllowGet);
            }
            // With no company found, the posted value is echoed back unsaved and without a
            // generated id.
            return Json(value, JsonRequestBehavior.AllowGet);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Update([System.Web.Http.FromBody] Resource value)
        {
            Guid companyGuid = GetCompanyGuid();
            // Single throws unless exactly one row has this id inside the user's company, so an id
            // from another company cannot be edited.
            var original = _dbContext.Resources.Single(v => v.ResourceId == value.ResourceId && v.CompanyGuid == companyGuid);
            value.CompanyGuid = companyGuid;
            // Copies the posted scalar values onto the tracked row; the Modified state then makes
            // SaveChanges write every column.
            _dbContext.Entry(original).CurrentValues.SetValues(value);
            _dbContext.Entry(original).State = EntityState.Modified;
            _dbContext.SaveChanges();
            var resources = _dbContext.Resources.Where(r => r.CompanyGuid == companyGuid).ToList();
            return Json(resources, JsonRequestBehavior.AllowGet);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int key)
        {
            Guid companyGuid = GetCompanyGuid();
            _dbContext.Resources.Remove(_dbContext.Resources.Single(v => v.ResourceId == key && v.CompanyGuid == companyGuid));
            _dbContext.SaveChanges();
            var resources = _dbContext.Resources.Where(r => r.CompanyGuid == companyGuid).ToList();
            return Json(resources, JsonRequestBehavior.AllowGet);
        }
        private Guid GetCompanyGuid()
        {
            var uname = HttpContext.User.Identity.Name;
            Guid companyGuid = Guid.Empty;
            foreach (ApplicationUser user in _db.Users)
            {
                if (user.UserName == uname)
                {
                    companyGuid = user.CompanyGuid;
                }
            }
            return companyGuid;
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
