/*
 * Adds a nullable string TaskCost column to JobTasks on upgrade, and drops it along with its
 * stored values on rollback.
 */
namespace WebGardenService.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Taskupdate : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.JobTasks", "TaskCost", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.JobTasks", "TaskCost");
        }
    }
}
