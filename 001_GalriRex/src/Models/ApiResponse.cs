namespace GalriRex.Models
{
    /// <summary>
    /// The backend's answer to the account routes.
    /// </summary>
    public class ApiResponse
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public string Token { get; set; }
    }
}
