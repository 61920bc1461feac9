/*
 * Carries the token returned by a login, empty by default.
 */
namespace Tallatro.Core.Models
{
    public class LoginResponse
    {
        public string Token { get; set; } = string.Empty;
    }


}
