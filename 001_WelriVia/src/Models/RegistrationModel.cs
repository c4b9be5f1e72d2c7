/*
 * Holds the fields of a sign-up form as strings, including date of birth, password and a unique
 * code.
 */
namespace WelriVia.Models
{
    public class RegistrationModel
    {
        public string DateOfBirth { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Password { get; set; }
        public string UniqueCode { get; set; }
    }
}
