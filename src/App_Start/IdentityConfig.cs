/*
 * Connects ASP.NET Identity to the site. The user and role managers are built per request over
 * that request's ApplicationDbContext. The user manager gets a message service that sends account
 * mails through SmtpClient.
 */
using System.Net.Mail;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using DrateNo.ZENMEZO.ProofOfIdea.Models;

namespace DrateNo.ZENMEZO.ProofOfIdea
{
    /// <summary>
    /// Sends the account mails through the SMTP server named in the application's mail settings.
    /// </summary>
    public class EmailService : IIdentityMessageService
    {
        public async Task SendAsync(IdentityMessage message)
        {
            // Built with no arguments, SmtpClient takes its host and credentials from the
            // system.net mailSettings section of the configuration.
            using (var smtpClient = new SmtpClient())
            {
                var msg = new MailMessage
                {
                    From = new MailAddress(ResourceLang.MailSenderAddress, ResourceLang.MailSenderName),
                    Subject = message.Subject,
                    Body = message.Body,
                    IsBodyHtml = true
                };
                msg.To.Add(message.Destination);
                await smtpClient.SendMailAsync(msg);
            }
        }
    }

    public class ApplicationUserManager : UserManager<ApplicationUser>
    {
        public ApplicationUserManager(UserStore<ApplicationUser> store)
            : base(store)
        {
        }

        public static ApplicationUserManager Create(IdentityFactoryOptions<ApplicationUserManager> options, IOwinContext context)
        {
            // context.Get reads the ApplicationDbContext registered for this request, so Startup
            // must register the context before this factory.
            return new ApplicationUserManager(new UserStore<ApplicationUser>(context.Get<ApplicationDbContext>()))
            {
                // Without this service, mails requested through the manager are not sent.
                EmailService = new EmailService()
            };
        }
    }

    public class ApplicationRoleManager : RoleManager<IdentityRole>
    {
        public ApplicationRoleManager(RoleStore<IdentityRole> store)
            : base(store)
        {
        }

        public static ApplicationRoleManager Create(IdentityFactoryOptions<ApplicationRoleManager> options, IOwinContext context)
        {
            return new ApplicationRoleManager(new RoleStore<IdentityRole>(context.Get<ApplicationDbContext>()));
        }
    }
}
