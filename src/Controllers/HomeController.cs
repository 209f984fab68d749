/*
 * Serves the site's three basic pages; each action simply renders its view, and the About and
 * Contact actions first place a short message in ViewBag for that view to show.
 */
using DrateNo.ZENMEZO.ProofOfIdea.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using System;
using System.Web;
using System.Web.Mvc;

namespace DrateNo.ZENMEZO.ProofOfIdea.Controllers
{
    public class HomeController : Controller
    {
        // GET: /Home/

        public ActionResult Index()
        {
            return View();
        }

        public ActionResult About()
        {
            ViewBag.Message = "Your application description page.";

            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";

            return View();
        }
    }
}
