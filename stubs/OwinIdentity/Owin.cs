// Stand-in for Katana (Owin, Microsoft.Owin, Microsoft.Owin.Security, .Cookies,
// Microsoft.Owin.Host.SystemWeb) and the OWIN parts of ASP.NET Identity 2, which no package registry
// here serves: a start-up runner, per-request objects and cookie sign-in on the classic pipeline.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Web;
using System.Web.Compilation;
using System.Web.Security;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Host.SystemWeb;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }

    public static class CookieAuthenticationExtensions
    {
        public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options)
        {
            // This only stores the options for OwinHttpModule. No middleware is added, and
            // AuthenticationType does not change the cookie name.
            app.Properties[typeof(CookieAuthenticationOptions).FullName] = options;
            return app;
        }
    }

    public static class AppBuilderExtensions
    {
        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<T> createCallback) where T : class, IDisposable
        {
            return app.CreatePerOwinContext<T>((options, context) => createCallback());
        }

        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<IdentityFactoryOptions<T>, IOwinContext, T> createCallback) where T : class, IDisposable
        {
            OwinHttpModule.Factories.Add(context => context.Set(createCallback(new IdentityFactoryOptions<T>(), context)));
            return app;
        }
    }
}

namespace Microsoft.Owin
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType)
        {
            StartupType = startupType;
        }

        public Type StartupType { get; private set; }
    }

    public struct PathString
    {
        public PathString(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    public interface IOwinContext
    {
        IAuthenticationManager Authentication { get; }
        T Get<T>();
        IOwinContext Set<T>(T value);
    }

    internal class OwinContext : IOwinContext
    {
        internal readonly Dictionary<Type, object> Items = new Dictionary<Type, object>();

        public OwinContext(HttpContextBase httpContext)
        {
            Authentication = new CookieAuthenticationManager(httpContext);
        }

        public IAuthenticationManager Authentication { get; private set; }

        public T Get<T>()
        {
            object value;
            return Items.TryGetValue(typeof(T), out value) ? (T)value : default(T);
        }

        public IOwinContext Set<T>(T value)
        {
            Items[typeof(T)] = value;
            return this;
        }
    }
}

namespace Microsoft.Owin.Security
{
    public class AuthenticationProperties
    {
        public bool IsPersistent { get; set; }
    }

    public interface IAuthenticationManager
    {
        void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities);
        void SignOut(params string[] authenticationTypes);
    }
}

namespace Microsoft.Owin.Security.Cookies
{
    public class CookieAuthenticationOptions
    {
        public string AuthenticationType { get; set; }
        public PathString LoginPath { get; set; }
    }

    // Keeps the signed-in identity's claims in an HttpOnly cookie protected by the machine key.
    internal class CookieAuthenticationManager : IAuthenticationManager
    {
        internal const string CookieName = ".AspNet.ApplicationCookie";
        private const string Purpose = "CookieAuthentication";
        private readonly HttpContextBase httpContext;

        public CookieAuthenticationManager(HttpContextBase httpContext)
        {
            this.httpContext = httpContext;
        }

        /// <summary>
        /// The current request's user changes at once here. In Katana, a sign-in takes effect only
        /// from the next request, through the cookie written with the response.
        /// </summary>
        public void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities)
        {
            var identity = identities[0];
            var text = new StringBuilder(identity.AuthenticationType);
            foreach (var claim in identity.Claims)
            {
                text.Append('\n').Append(claim.Type).Append('\t').Append(claim.Value);
            }
            var cookie = new HttpCookie(CookieName, HttpServerUtility.UrlTokenEncode(MachineKey.Protect(Encoding.UTF8.GetBytes(text.ToString()), Purpose)));
            cookie.HttpOnly = true;
            if (properties != null && properties.IsPersistent)
            {
                cookie.Expires = DateTime.Now.AddDays(14);
            }
            httpContext.Response.Cookies.Set(cookie);
            httpContext.User = new ClaimsPrincipal(identity);
        }

        /// <summary>
        /// The authentication types are ignored, and the one application cookie is always cleared.
        /// Katana signs out only the types named.
        /// </summary>
        public void SignOut(params string[] authenticationTypes)
        {
            httpContext.Response.Cookies.Set(new HttpCookie(CookieName, "") { HttpOnly = true, Expires = DateTime.Now.AddDays(-1) });
            httpContext.User = new ClaimsPrincipal(new ClaimsIdentity());
        }

        // The identity a valid cookie holds, or null.
        internal static ClaimsIdentity Read(HttpCookie cookie)
        {
            try
            {
                var lines = Encoding.UTF8.GetString(MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(cookie.Value), Purpose)).Split('\n');
                var identity = new ClaimsIdentity(lines[0], ClaimTypes.Name, ClaimTypes.Role);
                foreach (var line in lines.Skip(1))
                {
                    var parts = line.Split(new[] { '\t' }, 2);
                    identity.AddClaim(new Claim(parts[0], parts[1]));
                }
                return identity;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace Microsoft.AspNet.Identity.Owin
{
    /// <summary>
    /// This class is empty in the stub. Katana's options carry a DataProtectionProvider and a
    /// Provider.
    /// </summary>
    public class IdentityFactoryOptions<T> where T : IDisposable
    {
    }

    public static class OwinContextExtensions
    {
        public static TManager GetUserManager<TManager>(this IOwinContext context)
        {
            return context.Get<TManager>();
        }
    }
}

namespace Microsoft.Owin.Host.SystemWeb
{
    // Runs the start-up class once, makes the per-request objects, restores the signed-in user from
    // the cookie and sends unauthorized requests to the login path.
    public class OwinHttpModule : IHttpModule
    {
        internal static readonly List<Action<IOwinContext>> Factories = new List<Action<IOwinContext>>();
        private static readonly object startupLock = new object();
        private static CookieAuthenticationOptions cookieOptions;

        public void Init(HttpApplication application)
        {
            lock (startupLock)
            {
                if (cookieOptions == null)
                {
                    var builder = new AppBuilder();
                    var startup = BuildManager.GetReferencedAssemblies().Cast<System.Reflection.Assembly>()
                        .SelectMany(a => a.GetCustomAttributes(typeof(OwinStartupAttribute), false))
                        .Cast<OwinStartupAttribute>().First();
                    var instance = Activator.CreateInstance(startup.StartupType);
                    startup.StartupType.GetMethod("Configuration").Invoke(instance, new object[] { builder });
                    cookieOptions = (CookieAuthenticationOptions)builder.Properties[typeof(CookieAuthenticationOptions).FullName];
                }
            }
            application.AuthenticateRequest += (sender, e) => Authenticate(new HttpContextWrapper(application.Context));
            application.EndRequest += (sender, e) => EndRequest(new HttpContextWrapper(application.Context));
        }

        private static void Authenticate(HttpContextBase httpContext)
        {
            var cookie = httpContext.Request.Cookies[CookieAuthenticationManager.CookieName];
            var identity = cookie == null ? null : CookieAuthenticationManager.Read(cookie);
            httpContext.User = new ClaimsPrincipal(identity ?? new ClaimsIdentity());
        }

        private static void EndRequest(HttpContextBase httpContext)
        {
            var context = httpContext.Items[typeof(IOwinContext)] as OwinContext;
            if (context != null)
            {
                foreach (var item in context.Items.Values.OfType<IDisposable>().Reverse())
                {
                    item.Dispose();
                }
            }
            // Every 401 is redirected here, Ajax requests included. Katana's cookie middleware
            // answers Ajax requests with the 401 and an X-Responded-JSON header instead.
            if (httpContext.Response.StatusCode == 401 && cookieOptions.LoginPath.Value != null)
            {
                httpContext.Response.ClearContent();
                httpContext.Response.StatusCode = 302;
                httpContext.Response.RedirectLocation = cookieOptions.LoginPath.Value + "?ReturnUrl=" + HttpUtility.UrlEncode(httpContext.Request.RawUrl);
            }
        }

        internal static IOwinContext GetContext(HttpContextBase httpContext)
        {
            var context = httpContext.Items[typeof(IOwinContext)] as IOwinContext;
            if (context == null)
            {
                context = new OwinContext(httpContext);
                httpContext.Items[typeof(IOwinContext)] = context;
                foreach (var factory in Factories)
                {
                    factory(context);
                }
            }
            return context;
        }

        public void Dispose()
        {
        }

        private class AppBuilder : IAppBuilder
        {
            private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

            public IDictionary<string, object> Properties { get { return properties; } }
        }
    }
}

namespace System.Web
{
    public static class HttpContextBaseExtensions
    {
        public static IOwinContext GetOwinContext(this HttpContextBase context)
        {
            return OwinHttpModule.GetContext(context);
        }

        public static IOwinContext GetOwinContext(this HttpRequestBase request)
        {
            return OwinHttpModule.GetContext(request.RequestContext.HttpContext);
        }
    }
}
