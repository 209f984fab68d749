/*
 * Creates and seeds the SQLite database on first start. Initialize works out the file path from
 * the DefaultConnection string and stops if that file exists. Otherwise it runs
 * App_Data/Schema.sql, then adds two roles, a cluster, and the POI and POC tasks taken from
 * ResourceLang property names. Last, it adds a confirmed super-admin whose e-mail and password
 * come from app settings.
 */
using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using DrateNo.ZENMEZO.ProofOfIdea.Models;

namespace DrateNo.ZENMEZO.ProofOfIdea
{
    /// <summary>
    /// Creates the database from App_Data/Schema.sql and seeds it when its file does not exist yet.
    /// </summary>
    public static class DatabaseConfig
    {
        public static void Initialize()
        {
            var connectionString = ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString;
            // With DataDirectory /srv/poi on a system whose separator is /, the data source
            // |DataDirectory|app.db becomes /srv/poi/app.db.
            var file = new SQLiteConnectionStringBuilder(connectionString).DataSource
                .Replace("|DataDirectory|", AppDomain.CurrentDomain.GetData("DataDirectory") + Path.DirectorySeparatorChar.ToString());
            // Only the file's existence is tested, so an existing file is never seeded again.
            if (File.Exists(file))
            {
                return;
            }
            // SQLite can create the file but not a missing folder, so the folder is made first.
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(file));

            using (var db = new ApplicationDbContext())
            {
                // The script creates every table, since the SQLite setup registers no database
                // initializer.
                db.Database.ExecuteSqlCommand(File.ReadAllText(HostingEnvironment.MapPath("~/App_Data/Schema.sql")));

                // These rows are only tracked until the first SaveChanges in the task loop writes
                // them. The role lookup below reads them from the database.
                db.Roles.Add(new IdentityRole { Name = "ZENMEZO_SuperAdmins" });
                db.Roles.Add(new IdentityRole { Name = "ZENMEZO_Mentors" });
                db.Clusters.Add(new ClusterItem { Name = "ZENMEZO" });

                // The task list in the resource order: POI first, so that task 2 is TASK_POI_COMPLETEONLINE
                foreach (var area in new[] { TaskItem.TaskArea.POI, TaskItem.TaskArea.POC })
                {
                    var prefix = "TASK_" + area + "_";
                    // For POI the prefix is TASK_POI_. Names starting with TASK_POI_ACTION_ are
                    // left out, and ordinal sorting keeps the order the same under any culture.
                    var names = typeof(ResourceLang).GetProperties()
                        .Select(p => p.Name)
                        .Where(n => n.StartsWith(prefix) && !n.StartsWith(prefix + "ACTION_"))
                        .OrderBy(n => n, StringComparer.Ordinal);
                    foreach (var name in names)
                    {
                        // A description TASK_POI_X gets the action key TASK_POI_ACTION_X.
                        db.Tasks.Add(new TaskItem { Area = area, Description = name, Action = prefix + "ACTION_" + name.Substring(prefix.Length) });
                        db.SaveChanges();
                    }
                }

                var userManager = new ApplicationUserManager(new UserStore<ApplicationUser>(db));
                var email = ConfigurationManager.AppSettings["SuperAdminEmail"];
                var admin = new ApplicationUser { UserName = email, Email = email, EmailConfirmed = true, FirstName = "ZENMEZO", LastName = "Administrator", ImageUrl = "" };
                admin.Roles.Add(new IdentityUserRole { UserId = admin.Id, RoleId = db.Roles.First(r => r.Name == "ZENMEZO_SuperAdmins").Id });
                // The address is also the user name, so logging in with it finds this account.
                userManager.CreateAsync(admin, ConfigurationManager.AppSettings["SuperAdminPassword"]).Wait();
            }
        }
    }
}
