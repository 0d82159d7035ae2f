using UnityEngine;

namespace com.dalvalin.JWT {
    /// <summary>
    /// JWT header used for jsonweb token generation
    /// </summary>
    [System.Serializable]
    public class JWTHeader {
        /// <summary>
        /// These defaults are what TestEncode serialises as the token header.
        /// </summary>
        public string alg = "HS256";
        public string typ = "JWT";
    }

    /// <summary>
    /// JWT payload used for json web token generation
    /// </summary>
    [System.Serializable]
    public class JWTPayload {
        public string iss = "covet-home";
        public string sub;
        /// <summary>
        /// exp and iat hold seconds since the Unix epoch, as in the JWT standard.
        /// </summary>
        public int exp;
        public int iat;
        public string jti;
        public JWTPayloadData dat;
    }

    /// <summary>
    /// JWT payload data used for jsonweb token generation
    /// </summary>
    [System.Serializable]
    public class JWTPayloadData {
        private string type;
        private string data;
    }


}
