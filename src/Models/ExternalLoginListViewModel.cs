/*
 * View model that carries only a ReturnUrl string.
 */
using System.ComponentModel.DataAnnotations;

namespace DrateNo.ZENMEZO.ProofOfIdea.Models
{
    public class ExternalLoginListViewModel
    {
        public string ReturnUrl { get; set; }
    }
}
