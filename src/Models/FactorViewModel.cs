/*
 * View model that carries only a Purpose string.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace DrateNo.ZENMEZO.ProofOfIdea.Models
{
    public class FactorViewModel
    {
        public string Purpose { get; set; }
    }
}
