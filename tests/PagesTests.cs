/*
 * Calls page controllers bare, without a request context, and checks only fixed results: view
 * types, ViewBag messages, a view chosen by name, and the literal answers of the data-in endpoints
 * for sample readings.
 */
using System.Web.Mvc;
using WebGardenService.Controllers;
using Xunit;

namespace WebGardenService.Tests
{
    public class PagesTests
    {
        [Fact]
        public void HomePagesShowTheirMessages()
        {
            var home = new HomeController();
            Assert.IsType<ViewResult>(home.Index());
            Assert.Equal("Your application description page.", ((ViewResult)home.About()).ViewBag.Message);
            Assert.Equal("Your contact page.", ((ViewResult)home.Contact()).ViewBag.Message);
        }

        [Fact]
        public void LearnMoreOpensTheIndexView()
        {
            // More renders the view named Index rather than one named after itself.
            Assert.Equal("Index", ((ViewResult)new LearnMoreController().More()).ViewName);
            Assert.IsType<ViewResult>(new ClockingController().Index());
            Assert.IsType<ViewResult>(new JobController().Index());
        }

        [Fact]
        public void PhoneDataInAnswersAsWritten()
        {
            Assert.Equal("Good", new DataClockingController().MyDataIn("-33.9", "18.4", "0821234567", "2026-12-01", "1", "2", "7", "Main Rd"));
            // The clock endpoint answers with the address argument after an "Address: " prefix.
            Assert.Equal("Address: Main Rd", new ClockController().MyDataIn("-33.9", "18.4", "7", "2026-12-01", "in", "Main Rd"));
            Assert.Equal("Good Job", new GanttController().MyDataIn("1"));
        }
    }
}
