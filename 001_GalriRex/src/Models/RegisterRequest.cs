/*
 * New account sent as JSON by ApiServices.RegisterUserAsync; Region holds the region name without
 * spaces.
 */
namespace GalriRex.Models
{
    public class RegisterRequest
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Region { get; set; }
        public bool IsMobileUser { get; set; }
    }
}
