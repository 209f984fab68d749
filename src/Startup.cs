/*
 * Sets up, per request, one database context plus a user manager and a role manager over it, and
 * configures cookie sign-in.
 */
using Microsoft.Owin;
using Microsoft.Owin.Security.Cookies;
using Owin;
using DrateNo.ZENMEZO.ProofOfIdea.Models;

[assembly: OwinStartup(typeof(DrateNo.ZENMEZO.ProofOfIdea.Startup))]

namespace DrateNo.ZENMEZO.ProofOfIdea
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            // One database context and one of each manager per request
            app.CreatePerOwinContext(ApplicationDbContext.Create);
            // The managers are registered after the context, since both managers' Create methods
            // read it from the same OWIN context.
            app.CreatePerOwinContext<ApplicationUserManager>(ApplicationUserManager.Create);
            app.CreatePerOwinContext<ApplicationRoleManager>(ApplicationRoleManager.Create);

            // Unauthorized requests are sent to LoginPath.
            app.UseCookieAuthentication(new CookieAuthenticationOptions
            {
                AuthenticationType = "ApplicationCookie",
                LoginPath = new PathString("/Account/Login")
            });
        }
    }
}
