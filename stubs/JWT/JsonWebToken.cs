// Stand-in for the JWT library: Encode builds a signed JSON Web Token
// (base64url(header).base64url(payload).base64url(HMAC-SHA256 signature)).
using System;
using System.Security.Cryptography;
using System.Text;

namespace com.dalvalin.JWT
{
    public enum JwtHashAlgorithm { HS256 }

    public static class JsonWebToken
    {
        public static string Encode(string headerJson, string payloadJson, string key, JwtHashAlgorithm algorithm)
        {
            string signingInput = Base64Url(Encoding.UTF8.GetBytes(headerJson)) + "." + Base64Url(Encoding.UTF8.GetBytes(payloadJson));
            byte[] signature = HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(signingInput));
            return signingInput + "." + Base64Url(signature);
        }

        static string Base64Url(byte[] bytes) { return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_'); }
    }
}
