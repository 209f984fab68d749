namespace DrateNo.ZENMEZO.ProofOfIdea.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddProposalAnswer : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddProposalAnswer));
        
        string IMigrationMetadata.Id
        {
            get { return "201602161318319_AddProposalAnswer"; }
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
            DropForeignKey("dbo.BusinessProposals", "Company_Id", "dbo.Company");
            DropIndex("dbo.BusinessProposals", new[] { "Company_Id" });
            RenameColumn(table: "dbo.BusinessProposals", name: "Company_Id", newName: "CompanyId");
            CreateTable(
                "dbo.ProposalAnswers",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        QuestionNo = c.Int(nullable: false),
                        BusinessProposalId = c.Int(nullable: false),
                        Answer = c.String(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.BusinessProposals", t => t.BusinessProposalId, cascadeDelete: true)
                .Index(t => new { t.QuestionNo, t.BusinessProposalId }, unique: true, name: "IX_QniqueAnswer");
            
            AlterColumn("dbo.BusinessProposals", "CompanyId", c => c.Int(nullable: false));
            CreateIndex("dbo.BusinessProposals", "CompanyId");
            AddForeignKey("dbo.BusinessProposals", "CompanyId", "dbo.Company", "Id", cascadeDelete: true);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.BusinessProposals", "CompanyId", "dbo.Company");
            DropForeignKey("dbo.ProposalAnswers", "BusinessProposalId", "dbo.BusinessProposals");
            DropIndex("dbo.ProposalAnswers", "IX_QniqueAnswer");
            DropIndex("dbo.BusinessProposals", new[] { "CompanyId" });
            AlterColumn("dbo.BusinessProposals", "CompanyId", c => c.Int());
            DropTable("dbo.ProposalAnswers");
            RenameColumn(table: "dbo.BusinessProposals", name: "CompanyId", newName: "Company_Id");
            CreateIndex("dbo.BusinessProposals", "Company_Id");
            AddForeignKey("dbo.BusinessProposals", "Company_Id", "dbo.Company", "Id");
        }
    }
}
