/*
 * Form model for a mentor's profile, in which only the e-mail is required and checked for format.
 */
using System.ComponentModel.DataAnnotations;

namespace DrateNo.ZENMEZO.ProofOfIdea.Models
{
    public class MentorViewModel
    {
        /// <summary>
        /// Empty when a super-admin creates a new mentor account.
        /// </summary>
        public string UserId { get; set; }

        [Required]
        [EmailAddress]
        public string Email { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public string LinkedinUrl { get; set; }
        public string Biography { get; set; }
        public string ImageUrl { get; set; }
        /// <summary>
        /// Several posted competences bind to this array. When none are posted, it stays null.
        /// </summary>
        public string[] Competences { get; set; }
    }
}
