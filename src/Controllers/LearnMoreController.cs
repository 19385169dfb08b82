/*
 * More renders the controller's Index view rather than a view named More.
 */
using System.Web.Mvc;

namespace WebGardenService.Controllers
{
    public class LearnMoreController : Controller
    {
        public ActionResult More()
        {
            return View("Index");
        }
    }
}
