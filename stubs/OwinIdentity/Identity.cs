// Stand-in for ASP.NET Identity 2 (Microsoft.AspNet.Identity, .EntityFramework, .Owin), which no
// package registry here serves: only the members the site calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser
    {
        public IdentityUser()
        {
            Id = Guid.NewGuid().ToString();
            Roles = new List<IdentityUserRole>();
        }

        public string Id { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public string PasswordHash { get; set; }
        public string PhoneNumber { get; set; }
        public virtual ICollection<IdentityUserRole> Roles { get; set; }
    }

    public class IdentityRole
    {
        public IdentityRole()
        {
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class IdentityUserRole
    {
        public string UserId { get; set; }
        public string RoleId { get; set; }
    }

    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        /// <summary>
        /// throwIfV1Schema is ignored in this stub. ASP.NET Identity's constructor throws when it
        /// is true and the database has the version 1 schema.
        /// </summary>
        public IdentityDbContext(string nameOrConnectionString, bool throwIfV1Schema)
            : base(nameOrConnectionString)
        {
        }

        public virtual IDbSet<TUser> Users { get; set; }
        public virtual IDbSet<IdentityRole> Roles { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TUser>().ToTable("AspNetUsers");
            modelBuilder.Entity<TUser>().HasMany(u => u.Roles).WithRequired().HasForeignKey(r => r.UserId);
            modelBuilder.Entity<IdentityUserRole>().HasKey(r => new { r.UserId, r.RoleId }).ToTable("AspNetUserRoles");
            modelBuilder.Entity<IdentityRole>().ToTable("AspNetRoles");
        }
    }

    public class UserStore<TUser> where TUser : IdentityUser
    {
        public UserStore(DbContext context)
        {
            Context = context;
        }

        public DbContext Context { get; private set; }
    }

    public class RoleStore<TRole> where TRole : IdentityRole
    {
        public RoleStore(DbContext context)
        {
            Context = context;
        }

        public DbContext Context { get; private set; }
    }
}

namespace Microsoft.AspNet.Identity
{
    public class IdentityResult
    {
        /// <summary>
        /// Here Succeeded follows from an empty error list, so new IdentityResult() succeeds. In
        /// ASP.NET Identity this constructor always gives a failure, and only Success succeeds.
        /// </summary>
        public IdentityResult(params string[] errors)
        {
            Errors = errors;
            Succeeded = errors.Length == 0;
        }

        public bool Succeeded { get; private set; }
        public IEnumerable<string> Errors { get; private set; }
        public static IdentityResult Success { get { return new IdentityResult(); } }
    }

    public class IdentityMessage
    {
        public string Destination { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public interface IIdentityMessageService
    {
        Task SendAsync(IdentityMessage message);
    }

    public class UserManager<TUser> : IDisposable where TUser : IdentityUser
    {
        private const string EmailTokenPurpose = "EmailConfirmation";
        private readonly DbContext context;

        public UserManager(UserStore<TUser> store)
        {
            context = store.Context;
        }

        public IIdentityMessageService EmailService { get; set; }

        private IDbSet<TUser> Users { get { return context.Set<TUser>(); } }

        public Task<TUser> FindByIdAsync(string userId)
        {
            return Task.FromResult(Users.FirstOrDefault(u => u.Id == userId));
        }

        public Task<TUser> FindByNameAsync(string userName)
        {
            return Task.FromResult(Users.FirstOrDefault(u => u.UserName == userName));
        }

        public async Task<TUser> FindAsync(string userName, string password)
        {
            var user = await FindByNameAsync(userName);
            return user != null && VerifyPassword(user.PasswordHash, password) ? user : null;
        }

        public Task<bool> IsInRoleAsync(string userId, string role)
        {
            return Task.FromResult(RoleNames(userId).Contains(role));
        }

        private List<string> RoleNames(string userId)
        {
            return (from ur in context.Set<IdentityUserRole>()
                    join r in context.Set<IdentityRole>() on ur.RoleId equals r.Id
                    where ur.UserId == userId
                    select r.Name).ToList();
        }

        /// <summary>
        /// This stub only checks that the user name is free. ASP.NET Identity also runs the
        /// manager's user and password validators before saving.
        /// </summary>
        public async Task<IdentityResult> CreateAsync(TUser user)
        {
            if (await FindByNameAsync(user.UserName) != null)
            {
                return new IdentityResult("Name " + user.UserName + " is already taken.");
            }
            Users.Add(user);
            await context.SaveChangesAsync();
            return IdentityResult.Success;
        }

        public Task<IdentityResult> CreateAsync(TUser user, string password)
        {
            user.PasswordHash = HashPassword(password);
            return CreateAsync(user);
        }

        public async Task<IdentityResult> UpdateAsync(TUser user)
        {
            if (context.Entry(user).State == EntityState.Detached)
            {
                context.Entry(user).State = EntityState.Modified;
            }
            await context.SaveChangesAsync();
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> AddPasswordAsync(string userId, string password)
        {
            var user = await FindByIdAsync(userId);
            if (user == null || user.PasswordHash != null)
            {
                return new IdentityResult("User already has a password set.");
            }
            user.PasswordHash = HashPassword(password);
            return await UpdateAsync(user);
        }

        /// <summary>
        /// The token here is the user id protected by the machine key, and it does not expire.
        /// ASP.NET Identity needs a UserTokenProvider for this and throws NotSupportedException
        /// without one.
        /// </summary>
        public Task<string> GenerateEmailConfirmationTokenAsync(string userId)
        {
            var token = MachineKey.Protect(Encoding.UTF8.GetBytes(userId), EmailTokenPurpose);
            return Task.FromResult(HttpServerUtility.UrlTokenEncode(token));
        }

        public async Task<IdentityResult> ConfirmEmailAsync(string userId, string token)
        {
            var user = await FindByIdAsync(userId);
            string tokenUserId = null;
            try
            {
                tokenUserId = Encoding.UTF8.GetString(MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(token), EmailTokenPurpose));
            }
            catch (Exception)
            {
            }
            // In this stub an unknown user id gives a failed result, while ASP.NET Identity throws
            // InvalidOperationException.
            if (user == null || tokenUserId != userId)
            {
                return new IdentityResult("Invalid token.");
            }
            user.EmailConfirmed = true;
            return await UpdateAsync(user);
        }

        public async Task SendEmailAsync(string userId, string subject, string body)
        {
            var user = await FindByIdAsync(userId);
            if (EmailService != null && user != null)
            {
                await EmailService.SendAsync(new IdentityMessage { Destination = user.Email, Subject = subject, Body = body });
            }
        }

        public Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType)
        {
            var identity = new ClaimsIdentity(authenticationType, ClaimTypes.Name, ClaimTypes.Role);
            identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id));
            identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName));
            // MVC's anti-forgery token reads the user's identity from this claim and the one above.
            identity.AddClaim(new Claim("http://schemas.microsoft.com/accesscontrolservice/2010/07/claims/identityprovider", "ASP.NET Identity"));
            foreach (var role in RoleNames(user.Id))
            {
                identity.AddClaim(new Claim(ClaimTypes.Role, role));
            }
            return Task.FromResult(identity);
        }

        // Salted PBKDF2: a version byte, 16 bytes of salt, 32 bytes of derived key, in Base64.
        private static string HashPassword(string password)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, 16, 1000))
            {
                var hash = new byte[49];
                Buffer.BlockCopy(pbkdf2.Salt, 0, hash, 1, 16);
                Buffer.BlockCopy(pbkdf2.GetBytes(32), 0, hash, 17, 32);
                return Convert.ToBase64String(hash);
            }
        }

        private static bool VerifyPassword(string hashedPassword, string password)
        {
            if (hashedPassword == null || password == null)
            {
                return false;
            }
            var hash = Convert.FromBase64String(hashedPassword);
            var salt = new byte[16];
            Buffer.BlockCopy(hash, 1, salt, 0, 16);
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 1000))
            {
                return pbkdf2.GetBytes(32).SequenceEqual(hash.Skip(17));
            }
        }

        /// <summary>
        /// This is empty in the stub. ASP.NET Identity's UserManager disposes its store here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class RoleManager<TRole> : IDisposable where TRole : IdentityRole
    {
        private readonly DbContext context;

        public RoleManager(RoleStore<TRole> store)
        {
            context = store.Context;
        }

        public IQueryable<TRole> Roles { get { return context.Set<TRole>(); } }

        public void Dispose()
        {
        }
    }

    public static class UserManagerExtensions
    {
        public static TUser FindById<TUser>(this UserManager<TUser> manager, string userId) where TUser : IdentityUser
        {
            return manager.FindByIdAsync(userId).Result;
        }

        public static TUser FindByName<TUser>(this UserManager<TUser> manager, string userName) where TUser : IdentityUser
        {
            return manager.FindByNameAsync(userName).Result;
        }

        public static bool IsInRole<TUser>(this UserManager<TUser> manager, string userId, string role) where TUser : IdentityUser
        {
            return manager.IsInRoleAsync(userId, role).Result;
        }
    }

    public static class IdentityExtensions
    {
        /// <summary>
        /// A null identity gives null in this stub, while ASP.NET Identity throws
        /// ArgumentNullException.
        /// </summary>
        public static string GetUserId(this IIdentity identity)
        {
            var claim = (identity as ClaimsIdentity)?.FindFirst(ClaimTypes.NameIdentifier);
            return claim?.Value;
        }
    }
}
