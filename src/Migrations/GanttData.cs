/*
 * Creates the GanttDatas table when the migration is applied and drops it when it is rolled back,
 * so Down exactly undoes Up.
 */
namespace WebGardenService.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class GanttData : DbMigration
    {
        public override void Up()
        {
            // Id is an auto-incrementing primary key. Duration, Progress and JobId are
            // non-nullable, so inserts must supply them, while every string column accepts null.
            CreateTable(
                "dbo.GanttDatas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Title = c.String(),
                        ResourceId = c.String(),
                        TaskGroupId = c.String(),
                        LayerName = c.String(),
                        Duration = c.Int(nullable: false),
                        Unit = c.String(),
                        Progress = c.Int(nullable: false),
                        Note = c.String(),
                        NavigationName = c.String(),
                        NavigationURL = c.String(),
                        JobId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            // Dropping the table also discards every stored row, so a rollback loses its data.
            DropTable("dbo.GanttDatas");
        }
    }
}
