using System;
using System.Security.Cryptography;
using System.Text;

namespace SelbeRio.Data{
    public class Crypto {
        /// <summary>
        /// HMAC-SHA256 of data keyed with secret, as Base64.
        /// </summary>
        public string SignActivation(string data, string secret) {
            using(var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
        }
    }
}
