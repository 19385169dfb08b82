/*
 * Checks that a request with no signed-in user, carrying only a cell number, gets the drop-down
 * tasks and jobs of the company that registered that number as a clocking machine, and gets
 * nothing for a number no company registered.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using WebGardenService.Controllers;
using WebGardenService.Models;
using Xunit;

namespace WebGardenService.Tests
{
    public class PhoneCostingTests
    {
        [Fact]
        public void ListsTheTasksAndJobsOfTheCompanyWhosePhoneItIs()
        {
            var owner = Site.Register();
            var cellNo = Guid.NewGuid().ToString("N");
            Site.Controller<ClockingMachineController>(owner).Insert(new ClockingMachine { CellNo = cellNo });
            Site.Controller<TaskController>(owner).Insert(new JobTask { Name = "Mow" });
            Site.Controller<JobCostingController>(owner).Insert(new Job { JobDescription = "Park" });
            Site.Controller<TaskController>(Site.Register()).Insert(new JobTask { Name = "Other company" });

            // A null user name gives a request with no signed-in user.
            var phone = Site.Controller<JobCostingController>(null);
            // Spaces around the number must not stop the match.
            phone.PhoneCosting(" " + cellNo + " ");
            // Exactly one task, the owner's, appears; another company's task is left out, and
            // items are read by property name.
            Assert.Equal("Mow", DataBinder.Eval(Assert.Single((List<object>)phone.ViewData["DropDownTask"]), "Name"));
            Assert.Equal("Park", DataBinder.Eval(Assert.Single((List<object>)phone.ViewData["DropDownJob"]), "Name"));

            var unknown = Site.Controller<JobCostingController>(null);
            unknown.PhoneCosting("unknown-" + cellNo);
            Assert.Null(unknown.ViewData["DropDownTask"]);
            Assert.Null(unknown.ViewData["DropDownJob"]);
        }
    }
}
