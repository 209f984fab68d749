/*
 * Handles sign-in, registration, e-mail confirmation and sign-out. Each action takes the
 * per-request user manager and authentication manager from the OWIN context. A successful login,
 * registration or password setting ends in SignInAsync, which builds a claims identity with the
 * user's GenerateUserIdentityAsync and passes it to the cookie sign-in. An account without a
 * password is confirmed in two steps: the GET confirms and asks for a password, and the POST
 * confirms again and stores it.
 */
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using DrateNo.ZENMEZO.ProofOfIdea.Models;

namespace DrateNo.ZENMEZO.ProofOfIdea.Controllers
{
    /// <summary>
    /// Every action needs a signed-in user unless it carries AllowAnonymous; here only LogOff does.
    /// </summary>
    [Authorize]
    public class AccountController : Controller
    {
        public ApplicationUserManager UserManager
        {
            get
            {
                return HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>();
            }
        }

        private IAuthenticationManager AuthenticationManager
        {
            get
            {
                return HttpContext.GetOwinContext().Authentication;
            }
        }

        // GET: /Account/Login
        [AllowAnonymous]
        public ActionResult Login(string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        // POST: /Account/Login
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> Login(LoginViewModel model, string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            if (!ModelState.IsValid)
            {
                return View(model);
            }
            // FindAsync gives null both for an unknown e-mail and for a wrong password, so both
            // get the same message.
            var user = await UserManager.FindAsync(model.Email, model.Password);
            if (user == null)
            {
                ModelState.AddModelError(string.Empty, "Invalid login attempt.");
                return View(model);
            }
            await SignInAsync(user);
            // Only a local return URL is followed. A null, empty or external URL sends the user to
            // Home.
            return Url.IsLocalUrl(returnUrl) ? (ActionResult)Redirect(returnUrl) : RedirectToAction("Index", "Home");
        }

        // GET: /Account/Register
        [AllowAnonymous]
        public ActionResult Register()
        {
            return View();
        }

        // POST: /Account/Register
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> Register(RegisterViewModel model)
        {
            if (ModelState.IsValid)
            {
                // The e-mail becomes the user name, which Login relies on when it passes
                // model.Email to FindAsync. The new user is signed in without confirming the
                // address.
                var user = new ApplicationUser { UserName = model.Email, Email = model.Email, ImageUrl = "" };
                var result = await UserManager.CreateAsync(user, model.Password);
                if (result.Succeeded)
                {
                    await SignInAsync(user);
                    return RedirectToAction("Index", "Profile");
                }
                AddErrors(result);
            }
            return View(model);
        }

        // GET: /Account/ConfirmEmail
        [AllowAnonymous]
        public async Task<ActionResult> ConfirmEmail(string userId, string code)
        {
            var result = await UserManager.ConfirmEmailAsync(userId, code);
            if (!result.Succeeded)
            {
                ViewBag.ErrorMessage = string.Join(" ", result.Errors);
                return View("Error");
            }
            // An account made without a password (a new mentor) chooses one here
            ViewBag.SetPassword = (await UserManager.FindByIdAsync(userId)).PasswordHash == null;
            return View();
        }

        // POST: /Account/ConfirmEmail
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> ConfirmEmail(string userId, string code, SetPasswordViewModel model)
        {
            // This is set before validation so that a redisplayed view still shows the password
            // form.
            ViewBag.SetPassword = true;
            if (!ModelState.IsValid)
            {
                return View(model);
            }
            // The e-mail is confirmed before the password is added. If AddPasswordAsync then
            // fails, for instance because a password already exists, the confirmation stays but no
            // one is signed in.
            var result = await UserManager.ConfirmEmailAsync(userId, code);
            if (result.Succeeded)
            {
                result = await UserManager.AddPasswordAsync(userId, model.Password);
            }
            if (!result.Succeeded)
            {
                ViewBag.ErrorMessage = string.Join(" ", result.Errors);
                return View("Error");
            }
            await SignInAsync(await UserManager.FindByIdAsync(userId));
            return RedirectToAction("Index", "Home");
        }

        // POST: /Account/LogOff
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult LogOff()
        {
            // This name matches the AuthenticationType set in Startup.
            AuthenticationManager.SignOut("ApplicationCookie");
            return RedirectToAction("Index", "Home");
        }

        private async Task SignInAsync(ApplicationUser user)
        {
            // A non-persistent sign-in gives a cookie that lasts only for the browser session.
            AuthenticationManager.SignIn(new AuthenticationProperties { IsPersistent = false }, await user.GenerateUserIdentityAsync(UserManager));
        }

        private void AddErrors(IdentityResult result)
        {
            foreach (var error in result.Errors)
            {
                ModelState.AddModelError(string.Empty, error);
            }
        }
    }
}
