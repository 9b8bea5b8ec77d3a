/*
 * Wraps the backend's ApiResponse returned by ApiServices.LoginAsync.
 */
namespace GalriRex.Models
{
    public class LoginOutcome
    {
        public ApiResponse Response { get; set; }
    }
}
