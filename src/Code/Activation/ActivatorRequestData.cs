/*
 * Builds the signed form body sent to the activation service for a single request. The factories
 * set the request type and map the platform ID type to the service's short code, and the
 * constructor supplies a fresh random NOnce. GetPostData then picks the activation or verification
 * fields, signs their concatenation with the product's activation secret and records that
 * signature.
 */
using SelbeRio.Interface.DRM.Code.IDProviders;
using System.Net.Http;
using System.Collections.Generic;
using System;
using System.Security.Cryptography;

namespace SelbeRio.Interface.DRM.Code.Activation{
    internal class ActivatorRequestData {

        //MAIN
        public String Key;
        public string Auth;
        public string AuthType;
        public string PackageName;
        public int ActivationID;
        /// <summary>
        /// Selects the service path by request type, so every request that is not Activate goes to
        /// /VerifyActivation.
        /// </summary>
        public string EndPoint {
            get {
                if(RequestType == ActivatorRequestType.Activate)
                    return "/Activate";
                else return "/VerifyActivation";
            }
        }
        public string NOnce {get; private set;}
        public string LastSignature {get; private set;}
        public ActivatorRequestType RequestType { get; private set;}
        
        private ActivatorRequestData() {
            var bytes = new byte[4];
            using(var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            // The mask clears the sign bit, giving a value from 0 to Int32.MaxValue, and the
            // modulo maps Int32.MaxValue itself to 0. NOnce is therefore a decimal string from 0
            // to 2147483646.
            NOnce = ((BitConverter.ToInt32(bytes, 0) & Int32.MaxValue) % Int32.MaxValue).ToString();
        }

        public static ActivatorRequestData CreateActivatationRequest(string key, string auth, PlatformIDType authType, string packageName) {
            var data = new ActivatorRequestData{
                Key = key,
                Auth = auth,
                PackageName = packageName,
                RequestType = ActivatorRequestType.Activate
            };
            // Called after the initializer so that AuthType is set before any body is built. An
            // unmapped ID type throws here.
            data.MapIDType(authType);
            return data;

        }

         public static ActivatorRequestData CreateVerificationRequest(string auth, PlatformIDType authType, string packageName, int activationID) {
            // Verification sends no key, and the stored ActivationID identifies the activation
            // instead.
            var data = new ActivatorRequestData {
                Auth = auth,
                PackageName = packageName,
                ActivationID = activationID,
                RequestType = ActivatorRequestType.Verify
            };
            data.MapIDType(authType);
            return data;

        }

        private void MapIDType(PlatformIDType authType) {
            switch(authType) {
                case PlatformIDType.Edu_ID:
                    AuthType = "E_ID";
                break;
                case PlatformIDType.Hardware_ID:
                    AuthType = "HW_ID";
                break;
                case PlatformIDType.Instalation_ID:
                    AuthType = "INST_ID";
                break;
                default:
                    // Adding a PlatformIDType without a case here makes both factories throw
                    // ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException("Given PlarforIDType not mapped yet, make sure to add it here!");
            }
        }



        public FormUrlEncodedContent GetPostData() {
            if(RequestType == ActivatorRequestType.Activate) 
                return GetActivationPostData();
            else 
                return GetVerifyPostData();
        }

        private FormUrlEncodedContent GetActivationPostData() {
            if(RequestType != ActivatorRequestType.Activate)
                throw new Exception("Called wrong function for current request type");
            // The signature covers Key, Auth, PackageName, AuthType and NOnce joined in that
            // order, which differs from the order of the form fields.
            var signedData = Sign(new string[] {Key,Auth,PackageName,AuthType,NOnce});

            var data = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                        new KeyValuePair<string, string>("key", Key),
                        new KeyValuePair<string, string>("auth", Auth),
                        new KeyValuePair<string, string>("authType", AuthType), //E_ID, HW_ID, INST_ID are options
                        new KeyValuePair<string, string>("package", PackageName),
                        new KeyValuePair<string, string>("nonce", NOnce),
                        new KeyValuePair<string, string>("signature", signedData) });
            // Overwritten on every call, so it holds the signature of the most recently built
            // body.
            LastSignature = signedData;
            return data;
            
        }

        private FormUrlEncodedContent GetVerifyPostData() {
            if(RequestType != ActivatorRequestType.Verify)
                throw new Exception("Called wrong function for current request type");
            // Verification signs PackageName, AuthType, Auth, NOnce and ActivationID in that
            // order, which differs from the activation order.
            var signedData = Sign(new string[] {PackageName,AuthType, Auth, NOnce, ActivationID.ToString()});

            var data = new FormUrlEncodedContent(new KeyValuePair<string,string>[] {
                     new KeyValuePair<string, string>("auth", Auth),
                        new KeyValuePair<string, string>("authType", AuthType), //E_ID, HW_ID, INST_ID are options
                        new KeyValuePair<string, string>("package", PackageName),
                        new KeyValuePair<string, string>("activationID", ActivationID.ToString()),
                        new KeyValuePair<string, string>("nonce", NOnce),
                        new KeyValuePair<string, string>("signature", signedData ) });

            LastSignature = signedData;
            return data;
        }

        private string Sign(string[] elements) {
            var crypto = new SelbeRio.Data.Crypto();
            // Elements are joined with no separator, so for example a1 and b2 are signed as a1b2.
            string data = string.Join("",elements);

            return crypto.SignActivation(data, ProductConfig.getInstance().ACTIVATION_SECRET);

        }

        public override string ToString() {
            // Only the request type and NOnce are included, for example Activate - NOnce: 12345.
            if(RequestType==ActivatorRequestType.Activate)
                return "Activate - NOnce: "+NOnce;
            else return "Verify - NOnce: "+NOnce;
        }



    }
}
