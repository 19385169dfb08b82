/*
 * Exposes one controller action that takes location, employee, date and direction values but uses
 * only the address, returning "Address: " followed by it as plain text.
 */
using System.Web;
using System.Web.Mvc;
using System.Data.Entity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using WebGardenService.Models;

namespace WebGardenService.Controllers
{
    public class ClockController : Controller
    {
        public string MyDataIn(string latitude, string longitude, string employeeno, string locdate, string direction, string address)
        {
            return "Address: " + address;
        }
    }
}
