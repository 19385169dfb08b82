using System;
using System.Collections;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using WebGardenService.Controllers;
using WebGardenService.Models;

namespace WebGardenService.Tests
{
    // Calls the controllers as the site does, for one user's request, against the real database.
    public static class Site
    {
        // The virtual path the host gives the site; forms authentication maps its URLs under it.
        static Site()
        {
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
        }

        public static T Controller<T>(string userName) where T : Controller, new()
        {
            var controller = new T();
            controller.ControllerContext = new ControllerContext(new Context(userName), new RouteData(), controller);
            return controller;
        }

        // A new account, and so a new company of its own; returns its user name.
        public static string Register()
        {
            var email = Guid.NewGuid() + "@example.com";
            Controller<AccountController>(null).Register(email, "secret").Wait();
            return email;
        }

        public static Guid CompanyGuid(string userName)
        {
            return new ApplicationDbContext().Users.Single(u => u.UserName == userName).CompanyGuid;
        }

        // The user name in the sign-in cookie the request sent back, or null.
        public static string SignedIn(Controller controller)
        {
            var cookie = controller.Response.Cookies[FormsAuthentication.FormsCookieName];
            return cookie == null || cookie.Value == "" ? null : FormsAuthentication.Decrypt(cookie.Value).Name;
        }

        private class Context : HttpContextBase
        {
            private readonly Hashtable _items = new Hashtable();
            private readonly HttpResponseBase _response = new Response();

            public Context(string userName)
            {
                User = new GenericPrincipal(new GenericIdentity(userName ?? ""), new string[0]);
            }

            public override IDictionary Items
            {
                get { return _items; }
            }

            public override IPrincipal User { get; set; }

            public override HttpResponseBase Response
            {
                get { return _response; }
            }
        }

        private class Response : HttpResponseBase
        {
            private readonly HttpCookieCollection _cookies = new HttpCookieCollection();

            public override HttpCookieCollection Cookies
            {
                get { return _cookies; }
            }

            public override int StatusCode { get; set; }
        }
    }
}
