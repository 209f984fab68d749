namespace DrateNo.ZENMEZO.ProofOfIdea.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddBusinessProposalsToCompany : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddBusinessProposalsToCompany));
        
        string IMigrationMetadata.Id
        {
            get { return "201602081936500_AddBusinessProposalsToCompany"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            CreateTable(
                "dbo.BusinessProposals",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        BusinessAreaId = c.Int(nullable: false),
                        Status = c.Int(nullable: false),
                        Company_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Company", t => t.Company_Id)
                .Index(t => t.Company_Id);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.BusinessProposals", "Company_Id", "dbo.Company");
            DropIndex("dbo.BusinessProposals", new[] { "Company_Id" });
            DropTable("dbo.BusinessProposals");
        }
    }
}
