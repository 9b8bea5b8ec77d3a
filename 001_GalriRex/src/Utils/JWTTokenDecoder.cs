using System.IdentityModel.Tokens.Jwt;

namespace GalriRex.Utils
{
    public static class JWTTokenDecoder
    {
        /// <summary>
        /// Reads the token without validating it; null when the string is not a JWT.
        /// </summary>
        public static JwtSecurityToken DecodeToken(string token)
        {
            var handler = new JwtSecurityTokenHandler();
            if (string.IsNullOrEmpty(token) || !handler.CanReadToken(token))
                return null;

            return handler.ReadJwtToken(token);
        }
    }
}
