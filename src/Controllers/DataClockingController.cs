/*
 * Accepts the location, phone, job, task, employee and address fields of a clocking event as
 * request values. It always replies with the fixed string "Good", without storing, checking or
 * using any of the values.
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
    public class DataClockingController : Controller
    {
        //
        // GET: /DataClocking/
        public String MyDataIn(
            string latitude,
            string longitude,
            string cellno,
            string locdate,
            string job,
            string task,
            string employeeno,
            string address)
        {
            return "Good";
        }

    }
}
