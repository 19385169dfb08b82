/*
 * Renders the default job view, with no model or data.
 */
using System.Web.Mvc;

namespace WebGardenService.Controllers
{
    public class JobController : Controller
    {
        // GET: Job
        public ActionResult Index()
        {
            return View();
        }
    }
}
