/*
 * Defines the identity user, company, messaging and profile entities and the Entity Framework
 * context that stores them next to the ASP.NET Identity tables. ApplicationUser adds names, an
 * image and navigations to its profiles, companies and message items, while Company holds a firm's
 * details, people, cluster and proposals. Message content lives once in ZENMEZOMessage and is
 * wrapped by ZENMEZOMessageItem with a sender and per-item dates. ApplicationDbContext exposes one
 * set per entity and sends the Company–member link to its own join table. The view models mirror
 * entity fields for form binding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;

namespace DrateNo.ZENMEZO.ProofOfIdea.Models
{
    // You can add profile data for the user by adding more properties to your ApplicationUser class, please visit http://go.microsoft.com/fwlink/?LinkID=317594 to learn more.
    public class ApplicationUser : IdentityUser
    {
        /// <summary>
        /// Asks the manager to build this user's claims identity under the "ApplicationCookie" type
        /// and returns it with no claims added.
        /// </summary>
        public async Task<ClaimsIdentity> GenerateUserIdentityAsync(UserManager<ApplicationUser> manager)
        {
            // Note the authenticationType must match the one defined in CookieAuthenticationOptions.AuthenticationType
            var userIdentity = await manager.CreateIdentityAsync(this, "ApplicationCookie");
            // Add custom user claims here
            return userIdentity;
        }


        public string FirstName { get; set; }
        public string LastName { get; set; }

        /// <summary>
        /// Example: FirstName "A" and LastName "B" give "A B"; a blank LastName gives just "A" with
        /// no trailing space; a name that is blank or whitespace in both fields falls back to
        /// Email.
        /// </summary>
        public string Fullname
        {
            get
            {
                // concat fields
                //raw full name
                var fullname = this.FirstName + (string.IsNullOrWhiteSpace(this.LastName) ? "" : " " + this.LastName);

                // fallback when no fields available
                if (string.IsNullOrWhiteSpace(fullname))
                    fullname = Email;

                return fullname;
            }
        }

        public string ImageUrl { get; set; }



        /// <summary>
        /// Optional one-to-one link: UserProfile uses this user's Id as its own key, so a user has
        /// at most one profile.
        /// </summary>
        public virtual UserProfile Profile { get; set; }

        /// <summary>
        /// Same shared-key pattern as Profile: MentorProfile is keyed by this user's Id.
        /// </summary>
        public virtual MentorProfile Mentor { get; set; }

        /// <summary>
        /// Other side of Company.Members; OnModelCreating stores these pairs in the
        /// UserCompanyMapping table.
        /// </summary>
        public virtual ICollection<Company> Companies { get; set; }

        /// <summary>
        /// SendAsync adds each new item for a recipient to the recipient's collection here.
        /// </summary>
        public virtual ICollection<ZENMEZOMessageItem> ZENMEZOMessages { get; set; }
    }

    /// <summary>
    /// Mirrors Company's editable fields for a form; unlike Company it requires AdministratorId and
    /// MentorId, and it carries Members as plain strings instead of user entities.
    /// </summary>
    public class CompanyViewModel
    {
        public int Id { get; set; }

        [Required]
        public string Name { get; set; }
        [Required]
        public string ProfileDescription { get; set; }

        [Required]
        public string AdministratorId { get; set; }


        public string[] Members { get; set; }

        [Required]
        public string MentorId { get; set; }

        public string Website { get; set; }
        [Required]
        public Company.VATStatusTypes VATStatus { get; set; }

        public string VATNumber { get; set; }
        [Required]
        public string Membership { get; set; }
        [Required]
        public Company.Location Place { get; set; }
        [Required]
        public string Exit { get; set; }
        [Required]
        public string ExitBusiness { get; set; }
        [Required]
        public string ExitScale { get; set; }
        /// <summary>
        /// Not nullable, so an unbound value arrives as 0.
        /// </summary>
        public int ClusterId { get; set; }

        public string LogoUrl { get; set; }

        public Company.CompanyStatus Status { get; set; }

    }

    /// <summary>
    /// Pins the table name to "Company" instead of the pluralized name Entity Framework would
    /// choose by convention.
    /// </summary>
    [Table("Company")]
    public class Company
    {
        /// <summary>
        /// Starts every new company as Active and fills Membership, Exit, ExitBusiness and
        /// ExitScale with the same resource text, so these required fields are not null before a
        /// user edits them.
        /// </summary>
        public Company()
        {
            this.Mentor = null;
            this.Cluster = null;
            this.Status = CompanyStatus.Active;
            this.Membership = ResourceLang.CompanyFieldFilledByZENMEZO;
            this.Exit = ResourceLang.CompanyFieldFilledByZENMEZO;
            this.ExitBusiness = ResourceLang.CompanyFieldFilledByZENMEZO;
            this.ExitScale = ResourceLang.CompanyFieldFilledByZENMEZO;
        }

        /// <summary>
        /// All three enums number from 1, so 0 names no member; the constructor sets Status to
        /// Active for that reason.
        /// </summary>
        public enum CompanyStatus
        {
            Active = 1,
            Paused = 2,
            Closed = 3
        };

        public enum VATStatusTypes
        {
            Established = 1,
            NotEstablished = 2
        };

        public enum Location
        {
            FirstFloor = 1,
            SecondFloor = 2
        };

        public int Id { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string ProfileDescription { get; set; }

        /// <summary>
        /// Paired with Administrator by the name convention, so the administrator is stored as the
        /// user's string Id.
        /// </summary>
        public virtual string AdministratorId { get; set; }

        public virtual ApplicationUser Administrator { get; set; }

        /// <summary>
        /// Many-to-many with ApplicationUser.Companies through the join table set up in
        /// OnModelCreating.
        /// </summary>
        public virtual ICollection<ApplicationUser> Members { get; set; }

        /// <summary>
        /// Nullable string key behind Mentor, so a company may be saved without a mentor.
        /// </summary>
        public string MentorId { get; set; }

        public virtual ApplicationUser Mentor { get; set; }

        public string Website { get; set; }

        [Required]
        public VATStatusTypes VATStatus { get; set; }

        public string VATNumber { get; set; }

        [Required]
        public string Membership { get; set; }
        [Required]
        public Location Place { get; set; }
        [Required]
        public string Exit { get; set; }
        [Required]
        public string ExitBusiness { get; set; }
        [Required]
        public string ExitScale { get; set; }
        /// <summary>
        /// A non-nullable int foreign key makes the cluster link required, so a saved company must
        /// point at an existing ClusterItem row.
        /// </summary>
        public int ClusterId { get; set; }
        public virtual ClusterItem Cluster { get; set; }
        public virtual ICollection<TaskAssignment> Tasks { get; set; }

        /// <summary>
        /// Not set by the constructor, so it stays DateTime.MinValue unless the caller assigns it.
        /// </summary>
        public DateTime DateCreated { get; set; }
        public int ImpressionCount { get; set; }

        public string LogoUrl { get; set; }


        public DateTime? DateUpdated { get; set; }

        public CompanyStatus Status { get; set; }

        /// <summary>
        /// Other side of BusinessProposal.CompanyId.
        /// </summary>
        public virtual ICollection<BusinessProposal> BusinessProposals { get; set; }

    }


    /// <summary>
    /// Lookup entity listed in MentorProfile.Competences.
    /// </summary>
    public class CompetenceItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }


    /// <summary>
    /// One delivery of a shared ZENMEZOMessage to a recipient. Each recipient's read and delete
    /// dates are kept on this item.
    /// </summary>
    public class ZENMEZOMessageItem
    {

        public virtual ApplicationUser Recipient { get; set; }
        /// <summary>
        /// Paired with Sender by the name convention; Recipient has no key property here, so its
        /// column is created by Entity Framework.
        /// </summary>
        public string SenderId { get; set; }

        public virtual ApplicationUser Sender { get; set; }
        public int Id { get; set; }
        public DateTime? DateSent { get; set; }
        public DateTime? DateRead { get; set; }
        public DateTime? DateDeleted { get; set; }

        // navigational property
        public virtual ZENMEZOMessage Message { get; set; }

        /// <summary>
        /// Copies subject, body and creation date from the shared Message and the dates from this
        /// item. Id is this item's Id, not the message's, and RecipientList is left null. Message
        /// must be loaded, either eagerly or by lazy loading through the virtual property, or
        /// reading Message.Body throws.
        /// </summary>
        public ZENMEZOMessageViewModel GetViewModel()
        {
            ZENMEZOMessageViewModel model = new ZENMEZOMessageViewModel
            {
                Body = this.Message.Body,
                DateCreated = this.Message.DateCreated,
                DateDeleted = this.DateDeleted,
                DateRead = this.DateRead,
                DateSent = this.DateSent,
                Id = this.Id,
                SenderId = this.SenderId,
                Subject = this.Message.Subject
            };
            return model;
        }
    }


    /// <summary>
    /// Holds the subject and body once; every delivery references it through
    /// ZENMEZOMessageItem.Message.
    /// </summary>
    public class ZENMEZOMessage
    {
        public int Id { get; set; }

        [Required]
        public string Subject { get; set; }

        /// <summary>
        /// Lets MVC model binding accept HTML markup in Body instead of rejecting it during request
        /// validation.
        /// </summary>
        [AllowHtmlAttribute]
        [Required]
        public string Body { get; set; }

        public DateTime DateCreated { get; set; }
    }

    /// <summary>
    /// Merges message content with one item's dates for display, and takes the recipients when a
    /// message is composed.
    /// </summary>
    public class ZENMEZOMessageViewModel
    {
        public int Id { get; set; }

        [Required]
        public string Subject { get; set; }

        [AllowHtmlAttribute]
        [Required]
        public string Body { get; set; }

        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Required, so a composed message without any recipient fails validation.
        /// </summary>
        [Required]
        public string[] RecipientList { get; set; }

        public string SenderId { get; set; }

        public DateTime? DateSent { get; set; }
        public DateTime? DateRead { get; set; }
        public DateTime? DateDeleted { get; set; }
    }



    public class MentorProfile
    {
        public virtual ICollection<CompetenceItem> Competences { get; set; }
        /// <summary>
        /// Key and foreign key at once: the mentor profile's key is its user's Id, which allows one
        /// mentor profile per user.
        /// </summary>
        [Key]
        [ForeignKey("User")]
        public string UserId { get; set; }
        public virtual ApplicationUser User { get; set; }
        public string Linkedin { get; set; }
        public string Biography { get; set; }
        public int ImpressionCount { get; set; }

        public DateTime? DateUpdated { get; set; }

    }

    public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
    {
        /// <summary>
        /// Reads the "DefaultConnection" connection string; throwIfV1Schema: false turns off the
        /// check that throws on an older Identity schema.
        /// </summary>
        public ApplicationDbContext()
            : base("DefaultConnection", throwIfV1Schema: false)
        {
        }

        /// <summary>
        /// Names the join table UserCompanyMapping with key columns "Company.Id" and
        /// "AspNetUsers.Id". The base call must stay, since it configures the Identity tables.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Company>()
                .HasMany(c => c.Members)
                .WithMany(p => p.Companies)
                .Map(m =>
                {
                    m.MapLeftKey("Company.Id");
                    m.MapRightKey("AspNetUsers.Id");
                    m.ToTable("UserCompanyMapping");
                });

            base.OnModelCreating(modelBuilder);
        }

        public virtual DbSet<ClusterItem> Clusters { get; set; }

        public virtual DbSet<Company> Companies { get; set; }

        public virtual DbSet<TaskItem> Tasks { get; set; }

        public virtual DbSet<UserProfile> Profiles { get; set; }

        public virtual DbSet<MentorProfile> Mentors { get; set; }

        public virtual DbSet<ZENMEZOMessage> ZENMEZOMessages { get; set; }

        public virtual DbSet<ZENMEZOMessageItem> ZENMEZOMessageItems { get; set; }

        public virtual DbSet<TaskAssignment> TaskAssignments { get; set; }

        public virtual DbSet<CompetenceItem> CompetenceItems { get; set; }

        public virtual DbSet<CompanyStartup> CompanyStartups { get; set; }

        

        public virtual DbSet<BusinessProposal> BusinessProposals { get; set; }


        public virtual DbSet<ProposalAnswer> ProposalAnswers { get; set; }

        public virtual DbSet<AnswerAttachment> AnswerAttachments { get; set; }

        /// <summary>
        /// Factory that returns a new context on each call; the caller owns and disposes it.
        /// </summary>
        public static ApplicationDbContext Create()
        {
            return new ApplicationDbContext();
        }
    }

    /// <summary>
    /// Holds a list of proposals together with one single proposal.
    /// </summary>
    public class POIViewModel
    {
        public ICollection<BusinessProposal> BusinessProposals { get; set; }
        public BusinessProposal BusinessProposal { get; set; }

    }
}
