/*
 * Form models for login, registration and choosing a password, with required-field messages taken
 * from ResourceLang.
 */
using System.ComponentModel.DataAnnotations;

namespace DrateNo.ZENMEZO.ProofOfIdea.Models
{
    public class LoginViewModel
    {
        [Required(ErrorMessageResourceType = typeof(ResourceLang), ErrorMessageResourceName = "FieldsRequired")]
        public string Email { get; set; }

        [Required(ErrorMessageResourceType = typeof(ResourceLang), ErrorMessageResourceName = "FieldsRequired")]
        [DataType(DataType.Password)]
        public string Password { get; set; }
    }

    /// <summary>
    /// The password a new account gets, or a mentor account gets when its e-mail is confirmed.
    /// </summary>
    public class SetPasswordViewModel
    {
        [Required(ErrorMessageResourceType = typeof(ResourceLang), ErrorMessageResourceName = "FieldsRequired")]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        /// <summary>
        /// This field is not Required, but Compare rejects any value that differs from Password,
        /// including an empty one.
        /// </summary>
        [DataType(DataType.Password)]
        [Compare("Password", ErrorMessage = "The passwords do not match.")]
        public string ConfirmPassword { get; set; }
    }

    public class RegisterViewModel : SetPasswordViewModel
    {
        /// <summary>
        /// Unlike LoginViewModel, the address format is checked here, and Register stores this
        /// value as the user name.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(ResourceLang), ErrorMessageResourceName = "FieldsRequired")]
        [EmailAddress]
        public string Email { get; set; }
    }
}
