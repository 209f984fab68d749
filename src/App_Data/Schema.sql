-- The schema as Entity Framework maps the model (read from its EDMX); run once on a new database.
CREATE TABLE [AnswerAttachments] (
    [Id] uniqueidentifier NOT NULL,
    [ProposalAnswerId] int NOT NULL,
    [FileName] nvarchar,
    [StorageFileName] nvarchar,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([ProposalAnswerId]) REFERENCES [ProposalAnswers] ([Id]) ON DELETE CASCADE
);
CREATE TABLE [ProposalAnswers] (
    [Id] integer PRIMARY KEY AUTOINCREMENT,
    [QuestionNo] int NOT NULL,
    [BusinessProposalId] int NOT NULL,
    [Comment] nvarchar,
    [Body] nvarchar NOT NULL,
    FOREIGN KEY ([BusinessProposalId]) REFERENCES [BusinessProposals] ([Id]) ON DELETE CASCADE
);
CREATE TABLE [BusinessProposals] (
    [Id] integer PRIMARY KEY AUTOINCREMENT,
    [CompanyId] int NOT NULL,
    [Version] int NOT NULL,
    [Status] int NOT NULL,
    FOREIGN KEY ([CompanyId]) REFERENCES [Company] ([Id]) ON DELETE CASCADE
);
CREATE TABLE [Company] (
    [Id] integer PRIMARY KEY AUTOINCREMENT,
    [Name] nvarchar NOT NULL,
    [ProfileDescription] nvarchar NOT NULL,
    [AdministratorId] nvarchar(128),
    [MentorId] nvarchar(128),
    [Website] nvarchar,
    [VATStatus] int NOT NULL,
    [VATNumber] nvarchar,
    [Membership] nvarchar NOT NULL,
    [Place] int NOT NULL,
    [Exit] nvarchar NOT NULL,
    [ExitBusiness] nvarchar NOT NULL,
    [ExitScale] nvarchar NOT NULL,
    [ClusterId] int NOT NULL,
    [DateCreated] datetime NOT NULL,
    [ImpressionCount] int NOT NULL,
    [LogoUrl] nvarchar,
    [DateUpdated] datetime,
    [Status] int NOT NULL,
    FOREIGN KEY ([AdministratorId]) REFERENCES [AspNetUsers] ([Id]),
    FOREIGN KEY ([ClusterId]) REFERENCES [ClusterItems] ([Id]) ON DELETE CASCADE,
    FOREIGN KEY ([MentorId]) REFERENCES [AspNetUsers] ([Id])
);
CREATE TABLE [AspNetUsers] (
    [Id] nvarchar(128) NOT NULL,
    [FirstName] nvarchar,
    [LastName] nvarchar,
    [ImageUrl] nvarchar,
    [UserName] nvarchar,
    [Email] nvarchar,
    [EmailConfirmed] bit NOT NULL,
    [PasswordHash] nvarchar,
    [PhoneNumber] nvarchar,
    PRIMARY KEY ([Id])
);
CREATE TABLE [MentorProfiles] (
    [UserId] nvarchar(128) NOT NULL,
    [Linkedin] nvarchar,
    [Biography] nvarchar,
    [ImpressionCount] int NOT NULL,
    [DateUpdated] datetime,
    PRIMARY KEY ([UserId]),
    FOREIGN KEY ([UserId]) REFERENCES [AspNetUsers] ([Id])
);
CREATE TABLE [CompetenceItems] (
    [Id] integer PRIMARY KEY AUTOINCREMENT,
    [Name] nvarchar,
    [MentorProfile_UserId] nvarchar(128),
    FOREIGN KEY ([MentorProfile_UserId]) REFERENCES [MentorProfiles] ([UserId])
);
CREATE TABLE [UserProfiles] (
    [UserId] nvarchar(128) NOT NULL,
    [DateOfBirth] datetime NOT NULL,
    [CurrentOccupation] int NOT NULL,
    [SchoolName] nvarchar,
    [SchoolYearStart] smallint NOT NULL,
    [SchoolYearEnd] smallint NOT NULL,
    [PreviousStartupsCount] tinyint NOT NULL,
    [SelectedCompanyId] int,
    [ImpressionCount] int NOT NULL,
    [DateUpdated] datetime,
    PRIMARY KEY ([UserId]),
    FOREIGN KEY ([SelectedCompanyId]) REFERENCES [Company] ([Id]),
    FOREIGN KEY ([UserId]) REFERENCES [AspNetUsers] ([Id])
);
CREATE TABLE [CompanyStartups] (
    [Id] integer PRIMARY KEY AUTOINCREMENT,
    [Name] nvarchar,
    [VATNumber] nvarchar,
    [UserProfile_UserId] nvarchar(128),
    FOREIGN KEY ([UserProfile_UserId]) REFERENCES [UserProfiles] ([UserId])
);
CREATE TABLE [AspNetUserRoles] (
    [UserId] nvarchar(128) NOT NULL,
    [RoleId] nvarchar(128) NOT NULL,
    PRIMARY KEY ([UserId], [RoleId]),
    FOREIGN KEY ([UserId]) REFERENCES [AspNetUsers] ([Id]) ON DELETE CASCADE
);
CREATE TABLE [ZENMEZOMessageItems] (
    [Id] integer PRIMARY KEY AUTOINCREMENT,
    [SenderId] nvarchar(128),
    [DateSent] datetime,
    [DateRead] datetime,
    [DateDeleted] datetime,
    [Message_Id] int,
    [Recipient_Id] nvarchar(128),
    [ApplicationUser_Id] nvarchar(128),
    FOREIGN KEY ([Message_Id]) REFERENCES [ZENMEZOMessages] ([Id]),
    FOREIGN KEY ([Recipient_Id]) REFERENCES [AspNetUsers] ([Id]),
    FOREIGN KEY ([SenderId]) REFERENCES [AspNetUsers] ([Id]),
    FOREIGN KEY ([ApplicationUser_Id]) REFERENCES [AspNetUsers] ([Id])
);
CREATE TABLE [ZENMEZOMessages] (
    [Id] integer PRIMARY KEY AUTOINCREMENT,
    [Subject] nvarchar NOT NULL,
    [Body] nvarchar NOT NULL,
    [DateCreated] datetime NOT NULL
);
CREATE TABLE [ClusterItems] (
    [Id] integer PRIMARY KEY AUTOINCREMENT,
    [Name] nvarchar
);
CREATE TABLE [TaskAssignments] (
    [Company_Id] int NOT NULL,
    [Id] integer PRIMARY KEY AUTOINCREMENT,
    [DateCreated] datetime NOT NULL,
    [DateApproved] datetime,
    [DateConfirmed] datetime,
    [ApprovedBy_Id] nvarchar(128),
    [ConfirmedByMentor_Id] nvarchar(128),
    [CreatedBy_Id] nvarchar(128),
    [Task_Id] int,
    FOREIGN KEY ([ApprovedBy_Id]) REFERENCES [AspNetUsers] ([Id]),
    FOREIGN KEY ([ConfirmedByMentor_Id]) REFERENCES [AspNetUsers] ([Id]),
    FOREIGN KEY ([CreatedBy_Id]) REFERENCES [AspNetUsers] ([Id]),
    FOREIGN KEY ([Task_Id]) REFERENCES [TaskItems] ([Id]),
    FOREIGN KEY ([Company_Id]) REFERENCES [Company] ([Id]) ON DELETE CASCADE
);
CREATE TABLE [TaskItems] (
    [Id] integer PRIMARY KEY AUTOINCREMENT,
    [Area] int NOT NULL,
    [Description] nvarchar,
    [Action] nvarchar,
    [ActionDescription] nvarchar
);
CREATE TABLE [AspNetRoles] (
    [Id] nvarchar(128) NOT NULL,
    [Name] nvarchar,
    PRIMARY KEY ([Id])
);
CREATE TABLE [UserCompanyMapping] (
    [Company.Id] int NOT NULL,
    [AspNetUsers.Id] nvarchar(128) NOT NULL,
    PRIMARY KEY ([Company.Id], [AspNetUsers.Id]),
    FOREIGN KEY ([Company.Id]) REFERENCES [Company] ([Id]) ON DELETE CASCADE,
    FOREIGN KEY ([AspNetUsers.Id]) REFERENCES [AspNetUsers] ([Id]) ON DELETE CASCADE
);
CREATE UNIQUE INDEX [IX_QniqueAnswer] ON [ProposalAnswers] ([QuestionNo], [BusinessProposalId]);
