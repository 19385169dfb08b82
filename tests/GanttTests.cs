/*
 * Adds Gantt tasks through the controller as a registered company and reads them back both from
 * the database and through Index and GetJob. The first test follows resource choices from the
 * drop-down list into comma-joined stored columns and back into per-task ID lists. The second has
 * another company update and delete the owner's task first, then the owner, so the row must
 * survive the first pair for the later checks to pass.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using WebGardenService.Controllers;
using WebGardenService.Models;
using Xunit;
using Choice = WebGardenService.Controllers.GanttController.myDropDown;

namespace WebGardenService.Tests
{
    public class GanttTests
    {
        [Fact]
        public void TasksAreStoredUnderTheCompanyAndJobWithTheirResources()
        {
            var owner = Site.Register();
            var ann = new Resource { ResourceName = "Ann" };
            var bo = new Resource { ResourceName = "Bo" };
            var theirs = new Resource { ResourceName = "Theirs" };
            Site.Controller<ResourceController>(owner).Insert(ann);
            Site.Controller<ResourceController>(owner).Insert(bo);
            Site.Controller<ResourceController>(Site.Register()).Insert(theirs);
            var ids = new[] { ann.ResourceId.ToString(), bo.ResourceId.ToString() };
            // The third choice is another company's resource, passed in to show what storage and
            // listing do with it.
            var chosen = new List<Choice> { new Choice { ResourceID = ids[0], ddtext = "Ann" }, new Choice { ResourceID = ids[1], ddtext = "Bo" }, new Choice { ResourceID = theirs.ResourceId.ToString(), ddtext = "Theirs" } };
            Site.Controller<GanttController>(owner).AddRecord("1", new GanttData { Name = "Cut", StartDate = "2026-12-01", EndDate = "2026-12-03", Duration = 2, PercentDone = 50 }, chosen);
            // A null resource list is accepted; this task lists later with no resources.
            Site.Controller<GanttController>(owner).AddRecord("2", new GanttData { Name = "Rake" }, null);

            var companyGuid = Site.CompanyGuid(owner);
            var stored = new GardenServicesContext().GanttDatas.Single(t => t.CompanyGuid == companyGuid && t.JobNo == "1");
            // Every chosen ID is stored, the other company's included, each followed by a comma,
            // e.g. "5,6,9," for IDs 5, 6 and 9.
            Assert.Equal(ids[0] + "," + ids[1] + "," + theirs.ResourceId + ",", stored.ResourceID);
            Assert.Equal("Ann,Bo,Theirs,", stored.ResourceName);

            var index = Site.Controller<GanttController>(owner);
            index.Index();
            var tasks = (List<GanttController.TaskData>)index.ViewBag.datasource1;
            Assert.Equal(new[] { "Cut", "Rake" }, tasks.Select(t => t.Name).OrderBy(n => n));
            // Listing drops the other company's ID stored above and returns only the owner's two.
            Assert.Equal(ids, tasks.Single(t => t.Name == "Cut").ResourceID);
            Assert.Empty(tasks.Single(t => t.Name == "Rake").ResourceID);
            var job = (List<GanttController.TaskData>)Site.Controller<GanttController>(owner).GetJob("1").Data;
            Assert.Equal("Cut", Assert.Single(job).Name);
        }

        [Fact]
        public void UpdateAndDeleteTouchOnlyTheCompanysOwnTasks()
        {
            var owner = Site.Register();
            var other = Site.Register();
            Site.Controller<GanttController>(owner).AddRecord("1", new GanttData { Name = "Cut" }, null);
            var companyGuid = Site.CompanyGuid(owner);
            var id = new GardenServicesContext().GanttDatas.Single(t => t.CompanyGuid == companyGuid).Id;

            // Another company's update still answers "good", yet the next lines show the row
            // unchanged and its delete without effect.
            Assert.Equal("good", Site.Controller<GanttController>(other).UpdateRecord("1", new GanttData { Id = id, Name = "Theirs" }, null).Data);
            Site.Controller<GanttController>(other).Delete(new GanttData { Id = id });
            Assert.Equal("Cut", new GardenServicesContext().GanttDatas.Single(t => t.Id == id).Name);

            Site.Controller<GanttController>(owner).UpdateRecord("2", new GanttData { Id = id, Name = "Rake", Duration = 3 }, new List<Choice>());
            var updated = new GardenServicesContext().GanttDatas.Single(t => t.Id == id);
            // An empty choice list stores an empty ResourceID, the job number becomes "2", and the
            // company GUID stays the owner's.
            Assert.Equal(new object[] { "Rake", "2", 3, companyGuid, "" }, new object[] { updated.Name, updated.JobNo, updated.Duration, updated.CompanyGuid, updated.ResourceID });
            Site.Controller<GanttController>(owner).Delete(new GanttData { Id = id });
            Assert.Null(new GardenServicesContext().GanttDatas.FirstOrDefault(t => t.Id == id));
        }
    }
}
