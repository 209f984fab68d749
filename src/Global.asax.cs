/*
 * Prepares the application on start: it picks the data folder, creates the database if needed,
 * then registers the routes.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace DrateNo.ZENMEZO.ProofOfIdea
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // The start script may point the database at another folder
            var dataDirectory = Environment.GetEnvironmentVariable("POI_DATA_DIR");
            if (!string.IsNullOrEmpty(dataDirectory))
            {
                // This must be set before Initialize, which reads DataDirectory to find the
                // database file.
                AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
            }
            DatabaseConfig.Initialize();

            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            // Attribute routes are added before the Default route so they are matched first. With
            // the defaults, / maps to Home/Index.
            RouteTable.Routes.MapMvcAttributeRoutes();
            RouteTable.Routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
