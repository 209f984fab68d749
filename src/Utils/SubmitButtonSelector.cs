/*
 * Chooses an action by the submit button that was pressed: an action matches whenever the
 * request's value provider holds a value under Name, whatever the action name is.
 */
using System.Web.Mvc;
using System.Reflection;
using System.Security.Cryptography;

namespace DrateNo.ZENMEZO.ProofOfIdea.Utils
{
    public class SubmitButtonSelector : ActionNameSelectorAttribute
    {
        public string Name { get; set; }
        public override bool IsValidName(ControllerContext controllerContext, string actionName, MethodInfo methodInfo)
        {

            if (controllerContext.Controller.ValueProvider.GetValue(Name) != null)
            {
                return true;
            }

            return false;
        }
    }
}
