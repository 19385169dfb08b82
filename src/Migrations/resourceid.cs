/*
 * Both steps are empty, so applying or reverting this migration leaves the schema unchanged.
 */
namespace WebGardenService.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class resourceid : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
