namespace WebGardenService.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class resourceid : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(resourceid));
        
        string IMigrationMetadata.Id
        {
            get { return "201512231420286_resourceid"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
