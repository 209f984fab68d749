namespace DrateNo.ZENMEZO.ProofOfIdea.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddCommentToProposalAnswer : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddCommentToProposalAnswer));
        
        string IMigrationMetadata.Id
        {
            get { return "201603220828439_AddCommentToProposalAnswer"; }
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
            AddColumn("dbo.ProposalAnswers", "Comment", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ProposalAnswers", "Comment");
        }
    }
}
