/*
 * An MVC controller whose only action, Index, renders its default view with no data, no model and
 * no authorization attribute.
 */
using System;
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
    public class ClockingController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

    }
}
