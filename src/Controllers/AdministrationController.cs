/*
 * Serves the administration landing view and exposes a role manager, which falls back to the one
 * stored in the request's OWIN context whenever no instance has been assigned.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using DrateNo.ZENMEZO.ProofOfIdea.Models;

namespace DrateNo.ZENMEZO.ProofOfIdea.Controllers
{     
    /// <summary>
    /// Only members of the ZENMEZO_SuperAdmins role reach any action here.
    /// </summary>
    [Authorize(Roles = "ZENMEZO_SuperAdmins")]
    public class AdministrationController : Controller
    {
        private ApplicationRoleManager roleManager;
        
        public ActionResult Index()
        {
            return View();
        }
                
        public ApplicationRoleManager RoleManager
        {
            get
            {
                // The fallback is looked up on each read and is not stored in the field.
                return roleManager ?? HttpContext.GetOwinContext().Get<ApplicationRoleManager>();
            }
            private set
            {
                roleManager = value;
            }
        }
    }
}
