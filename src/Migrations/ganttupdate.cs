/*
 * Adds a nullable string EndDate column to the GanttDatas table on upgrade, and drops it along
 * with its values on rollback.
 */
namespace WebGardenService.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ganttupdate : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.GanttDatas", "EndDate", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.GanttDatas", "EndDate");
        }
    }
}
