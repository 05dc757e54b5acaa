/*
 * Holds the outcome of an activation request and keeps it in a save file. All fields are signed as
 * one concatenated string using the product's activation secret. Verify recomputes that signature
 * and also rejects an activated result that lacks an ID, key or auth string, as well as any result
 * that is both an error and activated. ReadFromFile and Save use the same file, storing the long
 * values as strings, and CreateNew builds a signed result for local outcomes.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using SelbeRio.Interface.DRM.Code.Activation;

namespace SelbeRio.Interface.DRM.Code.Activation{
public class ActivationResult 
{
    private const long EXPIRY_THRESHOLD = 604800; //7 * 24 * 3600;

    public bool Error = false;
    public bool Activated = false;

    public ActivationResultMetadata Metadata;

    public long NONCE;

    public long Timestamp;

    public int ActivationID = -1;
    public string Key = "";
    public string AuthString = "";
    public string Signature = "";
    private ActivationResult() {}

    public bool Verify(){

        if(Activated){
            if(ActivationID == -1 || string.IsNullOrEmpty(Key) || string.IsNullOrEmpty(AuthString))
                return false;
        }

        if(Error && Activated)
            return false;

        return GetSignature() == Signature;
    }

    private string GetRawSignatureString(){
        // The signature covers Activated, Error, AuthString, Key, Metadata, ActivationID,
        // Timestamp and NONCE joined with no separator, so changing any field or this order
        // changes the signature.
        return (Activated ?"true" : "false")+(Error ? "true" : "false")+AuthString+Key+Metadata.ToString()+ActivationID.ToString()+Timestamp.ToString()+NONCE.ToString();
    }


    private string GetSignature(){
        var crypto = new SelbeRio.Data.Crypto();
        return crypto.SignActivation(GetRawSignatureString(), ProductConfig.getInstance().ACTIVATION_SECRET);
        
    }

    public bool IsExpired(){
        // For example, with Timestamp 1000000 the result counts as expired from Unix time 1604801
        // onward.
        return DateTimeOffset.Now.ToUnixTimeSeconds() - Timestamp > EXPIRY_THRESHOLD;
    }

    public static ActivationResult ReadFromFile() {

        var tempResult = new ActivationResult();

        var saveFile = new SelbeRio.Data.JSONSaveFile(ProductConfig.getInstance().SAVEFILE_FOLDER_NAME,"user_info",true,false);
        try
        {
            // A new file, or any read or parse failure caught below, yields a fresh unactivated
            // result, so a damaged file reads the same as having no activation.
            if(saveFile.newSaveFile)
                tempResult = CreateNew(false, ActivationResultMetadata.UNKNOWN);
            else {
                if(!Enum.TryParse(saveFile["Metadata"].Value, out ActivationResultMetadata tempMetadata))
                    tempMetadata = ActivationResultMetadata.UNKNOWN;
                tempResult.Error = saveFile["Error"].AsBool;
                tempResult.Activated = saveFile["Activated"].AsBool;
                tempResult.ActivationID = saveFile["ActivationID"].AsInt;
                tempResult.Metadata = tempMetadata;
                tempResult.NONCE = Int64.Parse(saveFile["NONCE"].Value);
                tempResult.Timestamp = Int64.Parse(saveFile["Timestamp"].Value);
                tempResult.Signature = saveFile["Signature"].Value;
                tempResult.Key = saveFile["Key"].Value;
                tempResult.AuthString = saveFile["AuthString"].Value;
            }
        }
        catch {
            tempResult = CreateNew(false, ActivationResultMetadata.UNKNOWN);
        }

        return tempResult;
    }

    public static ActivationResult CreateNew(bool error = false, ActivationResultMetadata metadata = ActivationResultMetadata.UNKNOWN) {
        var newResult = new ActivationResult{
            Error = error,
            Metadata = metadata
        };

        // Signing here lets local results pass Verify, because they are not activated and the
        // signature matches their field values.
        newResult.Signature = newResult.GetSignature();
        return newResult;
    }

    public void Save(){
        // Writes every field, replacing whatever result was stored before.
        CreateUpdatedSavefileInstance().flush();
    }

    private SelbeRio.Data.JSONSaveFile CreateUpdatedSavefileInstance(){
        var saveFile = new SelbeRio.Data.JSONSaveFile(ProductConfig.getInstance().SAVEFILE_FOLDER_NAME,"user_info",true,false);
        saveFile["Error"].AsBool = Error;
        saveFile["Activated"].AsBool =  Activated;
        saveFile["ActivationID"].AsInt = ActivationID;
        saveFile["Key"] = Key;
        saveFile["AuthString"] = AuthString;
        saveFile["Metadata"] = Metadata.ToString();
        saveFile["NONCE"] = NONCE.ToString();
        saveFile["Timestamp"] = Timestamp.ToString();
        saveFile["Signature"] = Signature;
        return saveFile;
    }

    public override string ToString()
    {
        return CreateUpdatedSavefileInstance().curSaveFile.ToString();
    }
}
}
