/*
 * Drives each company screen's controller through one generic routine, building rows by reflection
 * and calling Insert, Update, Delete and Index through dynamic, so one routine serves controllers
 * whose methods take different row types. Each run registers fresh companies, so the owner's
 * listing holds only rows made in that run. A separate test adds accounts as users of a company
 * and checks refusals, login and the user grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using WebGardenService.Controllers;
using WebGardenService.Models;
using Xunit;

namespace WebGardenService.Tests
{
    // Insert, list, update and delete of each company screen; another company sees none of it.
    public class RowsTests
    {
        [Fact]
        public void CompanyRows()
        {
            CheckRows<CompanyController, Company>("CompanyId", "CompanyName");
        }

        [Fact]
        public void ClockingMachineRows()
        {
            CheckRows<ClockingMachineController, ClockingMachine>("ClockingMachineId", "CellNo");
        }

        [Fact]
        public void ResourceRows()
        {
            CheckRows<ResourceController, Resource>("ResourceId", "ResourceName");
        }

        [Fact]
        public void TaskRows()
        {
            CheckRows<TaskController, JobTask>("TaskId", "Name");
        }

        [Fact]
        public void JobRows()
        {
            CheckRows<JobCostingController, Job>("JobId", "JobDescription");
        }

        [Fact]
        public async Task CompanyUsersGetAnAccountOfTheCompany()
        {
            var owner = Site.Register();
            var email = Guid.NewGuid() + "@example.com";
            var insert = Site.Controller<CompanyController>(owner);
            // ChildInsert returns a non-null result on success and null when it refuses, as for
            // the repeated email and the empty password below.
            Assert.NotNull(insert.ChildInsert(new Users { Email = email, Password = "secret" }));
            // Adding a user must not sign the new account in on the owner's request.
            Assert.Null(Site.SignedIn(insert));
            Assert.Null(Site.Controller<CompanyController>(owner).ChildInsert(new Users { Email = email, Password = "other" }));
            Assert.Null(Site.Controller<CompanyController>(owner).ChildInsert(new Users { Email = "new-" + email, Password = "" }));
            // The new account belongs to the owner's company.
            Assert.Equal(Site.CompanyGuid(owner), Site.CompanyGuid(email));
            var login = Site.Controller<AccountController>(null);
            // The stored password works: a successful login redirects.
            Assert.IsType<RedirectToRouteResult>(await login.Login(email, "secret", null));

            var user = Assert.Single(Rows<CompanyController, Users>(owner, "datasource1"));
            Assert.Equal(email, user.Email);
            Assert.Empty(Rows<CompanyController, Users>(Site.Register(), "datasource1"));
            Site.Controller<CompanyController>(owner).ChildUpdate(new Users { UserId = user.UserId, Email = "changed-" + email });
            Assert.Equal("changed-" + email, Rows<CompanyController, Users>(owner, "datasource1").Single().Email);
            Site.Controller<CompanyController>(owner).ChildDelete(user.UserId);
            Assert.Empty(Rows<CompanyController, Users>(owner, "datasource1"));
        }

        /// <summary>
        /// key names the integer identity property and field a string property; TRow needs a
        /// parameterless constructor so Row can build instances.
        /// </summary>
        private static void CheckRows<TController, TRow>(string key, string field) where TController : Controller, new() where TRow : new()
        {
            var owner = Site.Register();
            var other = Site.Register();
            var row = Row(0, "first");
            ((dynamic)Site.Controller<TController>(owner)).Insert(row);
            // Insert fills the key on the passed row, so the new identity is read back from the
            // same object.
            var id = (int)typeof(TRow).GetProperty(key).GetValue(row);
            // Lists a user's rows through Index and the "datasource" ViewData entry, projecting
            // the text field.
            Func<string, IEnumerable<string>> texts = user => Rows<TController, TRow>(user, "datasource").Select(r => (string)typeof(TRow).GetProperty(field).GetValue(r));
            Assert.Equal(new[] { "first" }, texts(owner));
            Assert.Empty(texts(other));

            // Another company's update and delete fail with InvalidOperationException instead of
            // touching the row.
            Assert.Throws<InvalidOperationException>(() => ((dynamic)Site.Controller<TController>(other)).Update(Row(id, "theirs")));
            Assert.Throws<InvalidOperationException>(() => ((dynamic)Site.Controller<TController>(other)).Delete(id));
            ((dynamic)Site.Controller<TController>(owner)).Update(Row(id, "second"));
            Assert.Equal(new[] { "second" }, texts(owner));
            ((dynamic)Site.Controller<TController>(owner)).Delete(id);
            Assert.Empty(texts(owner));

            // Builds a row with only the key and text field set, everything else left at its
            // defaults.
            TRow Row(int rowId, string text)
            {
                var newRow = new TRow();
                typeof(TRow).GetProperty(key).SetValue(newRow, rowId);
                typeof(TRow).GetProperty(field).SetValue(newRow, text);
                return newRow;
            }
        }

        /// <summary>
        /// Calls Index as the given user and returns the list it puts in ViewData under datasource;
        /// a missing entry gives null.
        /// </summary>
        private static List<TRow> Rows<TController, TRow>(string user, string datasource) where TController : Controller, new()
        {
            var controller = Site.Controller<TController>(user);
            ((dynamic)controller).Index();
            return (List<TRow>)controller.ViewData[datasource];
        }
    }
}
