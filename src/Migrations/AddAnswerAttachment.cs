namespace DrateNo.ZENMEZO.ProofOfIdea.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddAnswerAttachment : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddAnswerAttachment));
        
        string IMigrationMetadata.Id
        {
            get { return "201602161333522_AddAnswerAttachment"; }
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
                "dbo.AnswerAttachments",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        ProposalAnswerId = c.Int(nullable: false),
                        MimeType = c.String(),
                        Url = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ProposalAnswers", t => t.ProposalAnswerId, cascadeDelete: true)
                .Index(t => t.ProposalAnswerId);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.AnswerAttachments", "ProposalAnswerId", "dbo.ProposalAnswers");
            DropIndex("dbo.AnswerAttachments", new[] { "ProposalAnswerId" });
            DropTable("dbo.AnswerAttachments");
        }
    }
}
