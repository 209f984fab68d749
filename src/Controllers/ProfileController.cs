/*
 * Serves the signed-in user's profile pages. It looks up the account through the OWIN user manager
 * and shows the shared Create view, either to fill in a new profile or to edit an existing one.
 * The GET actions Index and Edit decide whether a profile may be shown; Edit defaults to the
 * caller's own id and lets super admins see other users. The GET Create builds a blank profile
 * with defaults. The POST Create validates the form, copies its fields onto the stored user and
 * profile, saves through UpdateAsync, then redirects according to the pressed button.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace DrateNo.ZENMEZO.ProofOfIdea.Controllers
{
    /// <summary>
    /// Every action requires an authenticated user, since each one reads User.Identity.
    /// </summary>
    [Authorize]
    [RoutePrefix("Profile")]
    public class ProfileController : Controller
    {
        [HttpGet]
        public async Task<ActionResult> Index()
        {
            var user = await HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>().FindByNameAsync(User.Identity.Name);
            // A user without a profile is sent to the Create view with a null model. A user who is
            // not found, or who already has a profile, gets the default Index view.
            if (user != null && user.Profile == null)
            {
                return View("Create", user.Profile);
            }
            return View();
        }

        [HttpGet]
        [Route("{userId:guid}")]
        public async Task<ActionResult> Index(string userId)
        {
            // The guid route constraint lets only guid-shaped ids reach this action, and it shows
            // them through the Edit logic and view.
            return await Edit(userId);
        }

        [HttpGet]
        [Route("Edit/{userId:guid?}")]
        public async Task<ActionResult> Edit(string userId = null)
        {
            // With no id in the route, the caller edits their own account.
            userId = userId ?? User.Identity.GetUserId();

            ViewBag.UserId = userId;
            var user = await HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>().FindByIdAsync(userId);
            if(user == null)
            {
                ViewBag.ErrorMessage = ResourceLang.ErrorUserNotFound;
                return View("Error");
            }
            // Another user's missing profile is an error unless the caller is in the
            // ZENMEZO_SuperAdmins role. A caller's own missing profile, or an admin viewing one,
            // falls through to the Create view with a null model.
            if(user.Profile == null && userId != User.Identity.GetUserId() && !HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>().IsInRole(User.Identity.GetUserId(), "ZENMEZO_SuperAdmins"))
            {
                ViewBag.ErrorMessage = ResourceLang.ErrorProfileNotFound;
                return View("Error");
            }
            return View("Create", user.Profile);
        }

        [HttpGet]
        public ActionResult Error()
        {
            return View();
        }

        [HttpGet]
        public async Task<ActionResult> Create()
        {
            var user = await HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>().FindByNameAsync(User.Identity.Name);

            var dbProfile = user.Profile;
            if (dbProfile == null)
            {
                dbProfile = new Models.UserProfile();
                dbProfile.User = user;
                // The default birth date is 365 * 19 = 6935 days before now, which is about
                // nineteen years because leap days are not counted.
                dbProfile.DateOfBirth = DateTime.Now.Subtract(TimeSpan.FromDays(365 * 19));
            }

            return View(dbProfile);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> Create(Models.UserProfile model, string btnCreateCompany, string[] previousStartupNameList = null)
        {
            // Schooling fields are required only for students, and a year of 0 counts as not
            // entered. The errors use the empty key, so they show as model-level messages rather
            // than beside a field.
            if (model.CurrentOccupation == Models.UserProfile.OccupationTypes.Student)
            {
                if (string.IsNullOrEmpty(model.SchoolName))
                {
                    ModelState.AddModelError(string.Empty, "SchoolName is required");
                }
                if (model.SchoolYearStart == 0)
                {
                    ModelState.AddModelError(string.Empty, "SchoolYearStart is required");
                }
                if (model.SchoolYearEnd == 0)
                {
                    ModelState.AddModelError(string.Empty, "SchoolYearEnd is required");
                }
            }

            if (!ModelState.IsValid)
            {
                return View(model);
            }

            var user = await HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>().FindByNameAsync(User.Identity.Name);
            // Names are read from the nested User on the posted model.
            user.FirstName = model.User.FirstName;
            user.LastName = model.User.LastName;

            if (user.Profile == null)
            {
                user.Profile = new Models.UserProfile();
            }
            user.Profile.CurrentOccupation = model.CurrentOccupation;
            user.Profile.DateOfBirth = model.DateOfBirth;
            user.Profile.PreviousStartups = model.PreviousStartups;
            user.Profile.PreviousStartupsCount = model.PreviousStartupsCount;
            user.Profile.SchoolName = model.SchoolName;
            user.Profile.SchoolYearEnd = model.SchoolYearEnd;
            user.Profile.SchoolYearStart = model.SchoolYearStart;
            // A null result from the upload keeps the existing image URL.
            user.ImageUrl = Shared.HttpImageUpload.Save(HttpContext) ?? user.ImageUrl;

            if (model.PreviousStartups != null)
            {
                if (user.Profile.PreviousStartups == null)
                {
                    user.Profile.PreviousStartups = new List<Models.CompanyStartup>();
                }
                // Collects the ids of stored startups whose name is absent from the posted name
                // list; when the list is null, every stored startup is selected.
                var ids = user.Profile.PreviousStartups.Where(ps => previousStartupNameList?.FirstOrDefault(psn => psn == ps.Name) == null).Select(ps => ps.Id).ToArray();
                for (var i = 0; i < ids.Length; i++)
                {
                    var delStartupId = ids[i];
                    user.Profile.PreviousStartups.Remove(user.Profile.PreviousStartups.FirstOrDefault(ps => ps.Id == delStartupId));
                }
                if (previousStartupNameList != null)
                {
                    foreach (var prevStartupName in previousStartupNameList)
                    {
                        if (user.Profile.PreviousStartups.FirstOrDefault(ps => ps.Name == prevStartupName) == null)
                        {
                            user.Profile.PreviousStartups.Add(new Models.CompanyStartup() { Name = prevStartupName });
                        }
                    }
                }
                user.Profile.PreviousStartups = model.PreviousStartups;
            }

            var result = await HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>().UpdateAsync(user);
            // Identity errors are copied into ModelState so the form is shown again with them.
            if (!result.Succeeded)
            {
                result.Errors.ToList().ForEach(error => ModelState.AddModelError(string.Empty, error));
                return View(model);
            }
            // The button value "Create" continues to company creation, while "Skip" and any other
            // value return to the profile Index.
            switch (btnCreateCompany)
            {
                case "Create":
                    return RedirectToAction("Create", "Company");
                case "Skip":
                    return RedirectToAction("Index", "Profile");
            }
            return RedirectToAction("Index");
        }
    }
}
