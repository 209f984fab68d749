namespace DrateNo.ZENMEZO.ProofOfIdea.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class ChangeAttachmentUrlToStorageFileName : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ChangeAttachmentUrlToStorageFileName));
        
        string IMigrationMetadata.Id
        {
            get { return "201602231123428_ChangeAttachmentUrlToStorageFileName"; }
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
            AddColumn("dbo.AnswerAttachments", "StorageFileName", c => c.String());
            DropColumn("dbo.AnswerAttachments", "Url");
        }
        
        public override void Down()
        {
            AddColumn("dbo.AnswerAttachments", "Url", c => c.String());
            DropColumn("dbo.AnswerAttachments", "StorageFileName");
        }
    }
}
