/*
 * Drives license activation and verification against a remote service and reports each outcome
 * through the ActivationResultRecived event. Each request first passes local checks on key format,
 * connectivity and ID readiness. It waits in a coroutine while the ID or the connectivity status
 * is pending, then runs the HTTP call as a task that a second coroutine polls. The last unexpired,
 * verified activation loaded from disk serves as a fallback when the service cannot be reached.
 * IsBusy is set when a request starts and cleared just before the event fires, and CheckBusy
 * throws if a request is already running.
 */
using UnityEngine;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections;
using System.Threading.Tasks;
using System.Collections.Generic;
using SelbeRio.Interface.DRM.Code.Activation;
using SelbeRio.Interface.DRM.Code.IDProviders;
using SelbeRio.Common;
using SelbeRio.Data.Connectivity;
using System.Linq;

namespace SelbeRio.Interface.DRM.Code.Activation{
    public class Activator {
    public const String API_BASE_URL = "https://api.activation.example";
    public delegate void ActivationResultRecivedHandler(ActivationResult result);
    public event ActivationResultRecivedHandler ActivationResultRecived;

    /// <summary>
    /// Set from disk only for an activation that was unexpired and passed Verify. InternalVerify
    /// clears it when the device ID has changed.
    /// </summary>
    private ActivationResult CurrentDefaultFallback;
    public bool IsBusy {get; private set;}
    /// <summary>
    /// With a well-formed stored key, having no fallback means the key should be sent again, while
    /// having a fallback means verifying it is enough.
    /// </summary>
    public bool ShouldReactivate { get { return IsValidKey(KeyForReActtivate) && CurrentDefaultFallback == null; } }
    public bool ShouldVerify { get { return IsValidKey(KeyForReActtivate) && CurrentDefaultFallback != null; } }
    public String PackageName {get; private set;}

    public ActivatorStatus Status {get; private set;} = ActivatorStatus.DEMO;
    /// <summary>
    /// Taken from the stored result whenever its key is well formed, even if that result has
    /// expired or failed Verify.
    /// </summary>
    private string KeyForReActtivate;

    /// <summary>
    /// Being static, it holds the fields of the most recent request from any instance, and Activate
    /// resets it to null.
    /// </summary>
    public static Dictionary<string,string> LastRequestMetadata;
    private IDProviderBase IDProvider;

    /// <summary>
    /// Constructing also asks the ID provider for an ID, and requests later wait on
    /// IDProvider.Ready.
    /// </summary>
    public Activator(String packageName) {
        IDProvider = IDConsumer.Instance.IDProvider;
        IDProvider.RequestID();
        TryLoadFromDisk();
        PackageName = packageName;
    }

    private void TryLoadFromDisk() {
        var storedResult = ActivationResult.ReadFromFile();
        if(storedResult.Activated){
            if(!storedResult.IsExpired())
                if(storedResult.Verify())
                    CurrentDefaultFallback = storedResult;
            if(IsValidKey(storedResult.Key))
                KeyForReActtivate = storedResult.Key;
        }
    }

    public void Activate(string key) {
        LastRequestMetadata = null;
        CheckBusy();
        ProccessRequest(key,ActivatorRequestType.Activate);
    }

    public void Verify() {
        CheckBusy();
        ProccessRequest("",ActivatorRequestType.Verify);
    }

    public void ReActivate() {
        CheckBusy();
        // When no stored key exists, ReActivate sends nothing and raises no event.
        if(KeyForReActtivate != null)
            Activate(KeyForReActtivate);
    }


    public void CheckBusy() {
         if(IsBusy) 
            throw new AccessViolationException("Activator already busy!");
    }

    /// <summary>
    /// This method does not call CheckBusy, because WaitForReady calls it again while IsBusy is
    /// still true from the first pass.
    /// </summary>
    private void ProccessRequest(string key, ActivatorRequestType requestType) {
        ActivationResult faillback = null;
        IsBusy = true;
        bool invalidKeyFormat = false;

        if(requestType == ActivatorRequestType.Activate)
            if(!IsValidKey(key))
                invalidKeyFormat = true;


        if(!invalidKeyFormat) {
            //If we have no internet -> fallback
            if(ConnectivityChecker.Status == ConnectivityStatus.NOT_CONNECTED)
                faillback = ActivationResult.CreateNew(true,ActivationResultMetadata.INTERNET_CHECK_FAIL_LOCAL);

            else if(ConnectivityChecker.Status == ConnectivityStatus.UNKNOWN) {
                // Unknown connectivity starts a check, and WaitForReady re-runs this method once
                // neither the check nor the ID is pending.
                ConnectivityChecker.CheckInternet();
                StandaloneCoroutineHelper.StartCoroutine(WaitForReady(key,requestType),"ACTIVATION_NOT_READY_HELPER");
                return;

            }
            else if(!IDProvider.Ready) {
                StandaloneCoroutineHelper.StartCoroutine(WaitForReady(key,requestType),"ACTIVATION_NOT_READY_HELPER");
                return;
            }
            //If these test succade, request the server
            else if(requestType == ActivatorRequestType.Activate){

                var requestTask = InternalActivate(key);

                StandaloneCoroutineHelper.StartCoroutine(MonitorRequest(requestTask),"ACTIVATION_REQUEST_MONITOR");
                
            
            }
            else {
                var requestTask = InternalVerify(CurrentDefaultFallback);
                StandaloneCoroutineHelper.StartCoroutine(MonitorRequest(requestTask),"ACTIVATION_REQUEST_MONITOR");   
            }
        }
        else {
            faillback = ActivationResult.CreateNew(true, ActivationResultMetadata.KEY_FORMAT_FAIL_LOCAL);

        }


        if(faillback != null)
            DispatchFallback(faillback);
    }

    private void DispatchFallback(ActivationResult fallback) {
        IsBusy = false;
        // Example: when offline with a stored verified activation, the caller gets that activation
        // and Status ACTIVATED instead of INTERNET_CHECK_FAIL_LOCAL.
        if(CurrentDefaultFallback != null && CurrentDefaultFallback.Verify()){
            SetStatus(CurrentDefaultFallback);
            ActivationResultRecived?.Invoke(CurrentDefaultFallback);
        }
        else {
            SetStatus(fallback);
            ActivationResultRecived?.Invoke(fallback);
        }
    }

    // Hack, needs to be monitored as Yield instruction on a task gets evaluated at once!
    IEnumerator MonitorRequest(Task<ActivationResult> request) {
        // Polls once per frame until the task ends, and a faulted task becomes
        // INTERNAL_ERROR_LOCAL.
        while(!request.IsCompleted && !request.IsFaulted)
            yield return null;

        ActivationResult result;

        if(request.IsFaulted)
            result = ActivationResult.CreateNew(true, ActivationResultMetadata.INTERNAL_ERROR_LOCAL);
        else result = request.Result;
        
        if(result.Error == true) {
            // Connection failures fall back to the stored activation. Any other error is saved
            // over the stored result and reported without changing Status.
            if(result.Metadata == ActivationResultMetadata.CONNECTION_ERROR_LOCAL || result.Metadata == ActivationResultMetadata.INTERNET_CHECK_FAIL_LOCAL)
                DispatchFallback(result);
            else {
                result.Save();
                IsBusy = false;
                ActivationResultRecived?.Invoke(result);
            }
        }
        else {
           IsBusy = false;
           SetStatus(result);
           ActivationResultRecived?.Invoke(result);
        }
    }

    private void SetStatus(ActivationResult result) {
        if(result.Error)
            Status = ActivatorStatus.ERROR;
        else {
            if(result.Activated)
                Status = ActivatorStatus.ACTIVATED;
            else Status = ActivatorStatus.DEMO;
        }
    }

    private async Task<ActivationResult> InternalVerify(ActivationResult baseResult) {
        if(baseResult == null)
            return ActivationResult.CreateNew(true, ActivationResultMetadata.NO_DATA_LOCAL);
            
        // If the current ID differs from the one the stored activation was made with, the fallback
        // is dropped and the stored key is used to reactivate. With no stored key, the result is
        // NO_KEY_FOR_REACTIVATE.
        if(baseResult.AuthString != IDProvider.ID) {
            CurrentDefaultFallback = null;
            Debug.LogWarning("ID Changed, will try reactivate if possible!");
            if(!string.IsNullOrWhiteSpace(KeyForReActtivate))
                    return await InternalActivate(KeyForReActtivate);
            else return ActivationResult.CreateNew(true, ActivationResultMetadata.NO_KEY_FOR_REACTIVATE);
        }

        var data = ActivatorRequestData.CreateVerificationRequest(baseResult.AuthString, IDProvider.GetIDType(), PackageName, baseResult.ActivationID);

        return await InternalRequest(data);
    }

    private async Task<ActivationResult> InternalActivate(string key) {
        var data = ActivatorRequestData.CreateActivatationRequest(key,IDProvider.ID, IDProvider.GetIDType(),PackageName);
        return await InternalRequest(data);
    }

    private async Task<ActivationResult> InternalRequest(ActivatorRequestData requestData) {
            LastRequestMetadata = new Dictionary<string,string>{
                {"KEY", requestData.Key},
                {"AUTH", requestData.Auth},
                {"AUTH_TYPE", requestData.AuthType},
                { "PKG", requestData.PackageName} };


        // An Auth value of INVALID_ID ends the request locally as AUTH_ID_FAIL_LOCAL, without any
        // network call.
        if(requestData.Auth == "INVALID_ID")
           return ActivationResult.CreateNew(true, ActivationResultMetadata.AUTH_ID_FAIL_LOCAL);

        var httpClient = new HttpClient();
        httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue{
            NoCache = true
        };
        httpClient.Timeout = TimeSpan.FromSeconds(15);
        bool loadError = false;
        // When the ACTIVATION_API_URL environment variable is set, it replaces the built-in base
        // URL, and the request's endpoint path is appended to it.
        var endPoint = (Environment.GetEnvironmentVariable("ACTIVATION_API_URL") ?? API_BASE_URL) + requestData.EndPoint;
        
        if(ProductConfig.getInstance().ActivatorVerboseLoging){
            // The form body is built a second time here, for logging only. It carries the same
            // fields and NOnce as the body that is posted.
            var postData = requestData.GetPostData().ReadAsStringAsync();
            postData.Wait();
            Debug.Log("Data about to be sent:\n"+postData.Result + "\n"+ " endpoint is: "+endPoint);
        }

        HttpResponseMessage responseMessage = null;
        try {

            responseMessage = await httpClient.PostAsync(endPoint,requestData.GetPostData()); 
        }
        catch { loadError = true;}

        
        if(ProductConfig.getInstance().ActivatorVerboseLoging){
            Debug.Log(String.Format("Sent request: {0}", requestData));
        }
        try
        {

        // If PostAsync threw, responseMessage is null and this call throws as well. In either case
        // the catch sets loadError, which leads to CONNECTION_ERROR_LOCAL.
        await EnsureSuccessStatusCode(responseMessage);
        } catch (Exception e) {
            Debug.LogError("Activation failed:"+e.Message);
            loadError = true;
        }
        if(loadError)
            return ActivationResult.CreateNew(true, ActivationResultMetadata.CONNECTION_ERROR_LOCAL);

        try {
            var resultBody = await responseMessage.Content.ReadAsStringAsync();
            if(ProductConfig.getInstance().ActivatorVerboseLoging)
                Debug.Log("Request with NOnce "+requestData.NOnce+" got response: "+ resultBody);
            
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new StringEnumConverter());
            var result = JsonConvert.DeserializeObject<ActivationResult>(resultBody, settings);

           
            // A response whose signature does not match its fields is rejected as
            // VERIFY_FAIL_LOCAL, before anything is saved.
            if(!result.Verify())
                return ActivationResult.CreateNew(true, ActivationResultMetadata.VERIFY_FAIL_LOCAL);
            
            // An empty AuthString is filled in from the request after Verify has run, and this
            // filled value is the one that gets saved.
            if(string.IsNullOrEmpty(result.AuthString))
                result.AuthString = requestData.Auth;

            if(!result.Error)
                result.Save();
            
            // Reloading refreshes the fallback and the reactivation key from the result just
            // saved.
            TryLoadFromDisk();
            return result;

        } catch (Exception) {
             // Any failure while reading, deserializing or checking the body, including a null
             // deserialized result, becomes PARSE_FAIL_LOCAL.
             return ActivationResult.CreateNew(true, ActivationResultMetadata.PARSE_FAIL_LOCAL);
        }
    

            }

    private async Task EnsureSuccessStatusCode(HttpResponseMessage responseMessage)
    {
        if(!responseMessage.IsSuccessStatusCode) {
            var error = await responseMessage.Content.ReadAsStringAsync();
            throw new Exception(responseMessage.StatusCode + " - " +error); 
        }
            
    }

    IEnumerator WaitForReady(string key, ActivatorRequestType requestType) {
            // Waits frame by frame while the ID is not ready or a connectivity check is running,
            // then re-runs the request checks.
            while(!IDProvider.Ready || ConnectivityChecker.Status == ConnectivityStatus.CHECKING)
                yield return null;
        
            ProccessRequest(key,requestType);

    }

    /// <summary>
    /// Example: AB1-c2d-3EF lowercases to ab1-c2d-3ef and passes as three groups of three letters
    /// or digits. abc-def fails on group count, and abcd-efg-hij fails on group length.
    /// </summary>
    public static bool IsValidKey(string key) {

        if(string.IsNullOrWhiteSpace(key)) 
            return false;
        key = key.ToLower();
        var elements = key.Split('-');
        var chars = "0123456789qwertyuiopasdfghjklzxcvbnm-";

        if(elements.Length ==3) {

            foreach(var key_element in elements ) {

                if(key_element.Length != 3)
                    return false;

                foreach(var c in key_element)
                    if(!chars.Contains(c))
                        return false;
            }

            return true;
        }
        else return false;
    }

    }
}
