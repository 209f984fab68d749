namespace DrateNo.ZENMEZO.ProofOfIdea.View.Models
{
    /// <summary>
    /// The names of the roles stored in AspNetRoles.
    /// </summary>
    public static class RoleType
    {
        public const string ZENMEZO_MENTORS = "ZENMEZO_Mentors";
        public const string ZENMEZO_SUPERADMINS = "ZENMEZO_SuperAdmins";
    }
}
