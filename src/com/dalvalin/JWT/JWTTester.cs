/*
 * Sets a static Instance from the first constructed JWTTester and provides a static TestEncode
 * that signs a fixed payload with that instance's key and logs the token.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.dalvalin.JWT
{
    public class JWTTester : MonoBehaviour
    {
        public static JWTTester Instance;

        public string user_id;
        public string header = "{ \"alg\": \"HS256\", \"typ\": \"JWT\" }";
        public string payload;
        public string key = "YOUR_JWT_SECRET_KEY";

        public List<string> keys;
        public List<string> values;


        public JWTTester()
        {

            // Later instances leave Instance pointing at the first one.
            if (Instance == null)
            {
                Instance = this;
            }
        }
		// Use this for initialization
		void Start () 
		{
		}
		
		void Update () 
		{
		}

        /// <summary>
        /// Instance must already be set because the key is read from it. The header JSON comes from
        /// a fresh JWTHeader, so it carries that class's field defaults.
        /// </summary>
        public static void TestEncode()
        {
            JWTHeader header = new JWTHeader();
            string payloadContent = "{ \"iss\": \"covet-home\", \"sub\": \"123\", \"exp\": 123456789, \"iat\": 123456789, \"jti\": \"#ERFGR$RTG%TGR$W\", \"test\": \"some data\" }";
            string headerString = JsonUtility.ToJson(header);
       

            string token = JsonWebToken.Encode(headerString, payloadContent, Instance.key, JwtHashAlgorithm.HS256);
          
            Debug.Log(token);
        }
	}
}
