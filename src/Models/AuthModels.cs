using IxbeTia.Models.User;

namespace IxbeTia.Models
{
    /// <summary>
    /// Body of auth/login
    /// </summary>
    public class LoginRequest
    {
        public string? email { get; set; }
        public string? password { get; set; }
    }

    /// <summary>
    /// Reply of auth/login: the session token and the user it belongs to
    /// </summary>
    public class LoginResponse
    {
        public string? token { get; set; }
        public UserInfo? user { get; set; }
    }

    /// <summary>
    /// Body of auth/register
    /// </summary>
    public class RegisterRequest
    {
        public string? email { get; set; }
        public string? password { get; set; }
        public string? full_name { get; set; }
        public string? username { get; set; }
        public string? phone { get; set; }
    }

    /// <summary>
    /// Reply of auth/register: the id of the new account
    /// </summary>
    public class RegisterResponse
    {
        public string? id { get; set; }
    }

    /// <summary>
    /// Body of auth/validate/token
    /// </summary>
    public class TokenValidationRequest
    {
        public string? email { get; set; }
        public string? access_token { get; set; }
    }

    /// <summary>
    /// Reply of auth/validate/token
    /// </summary>
    public class TokenValidationResponse
    {
        public bool IsValid { get; set; }
    }
}
