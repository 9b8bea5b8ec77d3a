/*
 * Body of the forgot-password request that ApiServices serializes to JSON.
 */
namespace GalriRex.Models
{
    public class ForgotPasswordVM
    {
        public string Email { get; set; }
        public bool IsMobileUser { get; set; }
    }
}
