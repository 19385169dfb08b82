/*
 * Handles registering, signing in and signing out. Both manager properties fetch from the
 * request's OWIN context on every access, so within one request they share a database context and
 * an authentication manager. The email doubles as the Identity user name: Register stores it in
 * both fields, and Login passes it where the sign-in manager expects a user name. A successful
 * register signs the new user in at once. Login follows a return URL only when it is local.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity.Owin;
using WebGardenService.Models;

namespace WebGardenService.Controllers
{
    /// <summary>
    /// Authorize covers the whole controller, so LogOff needs a signed-in user, while the actions
    /// marked AllowAnonymous do not.
    /// </summary>
    [Authorize]
    public class AccountController : Controller
    {
        public ApplicationUserManager UserManager
        {
            get
            {
                return HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>();
            }
        }

        public ApplicationSignInManager SignInManager
        {
            get
            {
                return HttpContext.GetOwinContext().Get<ApplicationSignInManager>();
            }
        }

        [AllowAnonymous]
        public ActionResult Login(string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        [HttpPost]
        [AllowAnonymous]
        public async Task<ActionResult> Login(string email, string password, string returnUrl)
        {
            // Lockout is off and the cookie is not persistent. Every status but Success, including
            // an unknown email, gets the same message, so the page does not reveal which emails
            // exist.
            var result = await SignInManager.PasswordSignInAsync(email, password, false, false);
            if (result == SignInStatus.Success)
            {
                // IsLocalUrl keeps the redirect on this site. An empty or external returnUrl falls
                // back to Home/Index.
                if (!string.IsNullOrEmpty(returnUrl) && Url.IsLocalUrl(returnUrl))
                {
                    return Redirect(returnUrl);
                }
                return RedirectToAction("Index", "Home");
            }
            ViewBag.ReturnUrl = returnUrl;
            ViewBag.Message = "Invalid login attempt.";
            return View();
        }

        [AllowAnonymous]
        public ActionResult Register()
        {
            return View();
        }

        [HttpPost]
        [AllowAnonymous]
        public async Task<ActionResult> Register(string email, string password)
        {
            // Every new account starts a company of its own.
            var user = new ApplicationUser { UserName = email, Email = email, CompanyGuid = Guid.NewGuid() };
            // A taken email makes Succeeded false. The errors are then joined with spaces into one
            // message, for example two errors become "A. B.".
            var result = await UserManager.CreateAsync(user, password);
            if (result.Succeeded)
            {
                // The new user gets a session cookie, not a persistent one.
                await SignInManager.SignInAsync(user, false, false);
                return RedirectToAction("Index", "Home");
            }
            ViewBag.Message = string.Join(" ", result.Errors);
            return View();
        }

        [HttpPost]
        public ActionResult LogOff()
        {
            HttpContext.GetOwinContext().Authentication.SignOut();
            return RedirectToAction("Index", "Home");
        }
    }
}
