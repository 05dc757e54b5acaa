/*
 * Checks the stored activation record: it saves and reads back with a valid signature, an edited
 * field is rejected, a missing, incomplete or unparsable file reads as a fresh record, the record
 * expires after a week, and the device ID provider works. SaveFilePath has to match where
 * ActivationResult saves, because the tests read and rewrite that file directly.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using SelbeRio;
using SelbeRio.Interface.DRM.Code.Activation;
using SelbeRio.Interface.DRM.Code.IDProviders;
using UnityEngine;
using Xunit;

// The tests share the save file, the device ID and the store, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ActivationResultTests
{
    public static readonly string SaveFilePath = Path.Combine(Application.persistentDataPath, ProductConfig.getInstance().SAVEFILE_FOLDER_NAME, "user_info.json");

    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with no save file.
    /// </summary>
    public ActivationResultTests()
    {
        DeleteSaveFile();
    }

    // The save folder does not exist before the first save, and File.Delete throws then.
    public static void DeleteSaveFile()
    {
        if(File.Exists(SaveFilePath))
            File.Delete(SaveFilePath);
    }

    [Fact]
    public void SavedRecordReadsBackVerifiedAndTamperingIsRefused()
    {
        ActivationResult.CreateNew(true, ActivationResultMetadata.KEY_FORMAT_FAIL_LOCAL).Save();

        var read = ActivationResult.ReadFromFile();
        Assert.True(read.Error);
        Assert.Equal(ActivationResultMetadata.KEY_FORMAT_FAIL_LOCAL, read.Metadata);
        Assert.True(read.Verify());
        // The file on disk holds exactly the record's JSON form.
        Assert.True(JToken.DeepEquals(JObject.Parse(File.ReadAllText(SaveFilePath)), JObject.Parse(read.ToString())));

        // After Key is edited, Verify must fail, which shows that Key is covered by the signature.
        read.Key = "ab1-2cd-x9z";
        Assert.False(read.Verify());
    }

    [Fact]
    public void MissingIncompleteOrBrokenSaveFileReadsAsFreshRecord()
    {
        var fresh = ActivationResult.ReadFromFile();
        Assert.False(fresh.Error || fresh.Activated);
        Assert.Equal(ActivationResultMetadata.UNKNOWN, fresh.Metadata);
        // A fresh record also passes Verify.
        Assert.True(fresh.Verify());

        ActivationResult.CreateNew(true, ActivationResultMetadata.KEY_FORMAT_FAIL_LOCAL).Save();
        var saved = JObject.Parse(File.ReadAllText(SaveFilePath));
        // Once Timestamp is removed, the read falls back to a fresh record, so Metadata is UNKNOWN
        // instead of KEY_FORMAT_FAIL_LOCAL.
        saved.Remove("Timestamp");
        File.WriteAllText(SaveFilePath, saved.ToString());
        Assert.Equal(ActivationResultMetadata.UNKNOWN, ActivationResult.ReadFromFile().Metadata);

        File.WriteAllText(SaveFilePath, "{ not json");
        Assert.Equal(ActivationResultMetadata.UNKNOWN, ActivationResult.ReadFromFile().Metadata);
    }

    [Fact]
    public void RecordExpiresAfterOneWeek()
    {
        var record = ActivationResult.CreateNew();
        // A newly created record already counts as expired.
        Assert.True(record.IsExpired());
        // A week is 604800 seconds, so 604700 leaves the record 100 seconds short of expiry.
        // Taking off 200 more puts it 100 seconds past expiry.
        record.Timestamp = DateTimeOffset.Now.ToUnixTimeSeconds() - 604700;
        Assert.False(record.IsExpired());
        record.Timestamp -= 200;
        Assert.True(record.IsExpired());
    }

    [Fact]
    public void DeviceIdIsReadyAsHardwareId()
    {
        // The test expects the provider IDConsumer supplies to report a hardware ID.
        var provider = IDConsumer.Instance.IDProvider;
        provider.RequestID();
        Assert.True(provider.Ready);
        Assert.False(string.IsNullOrEmpty(provider.ID));
        Assert.NotEqual("INVALID_ID", provider.ID);
        Assert.Equal(PlatformIDType.Hardware_ID, provider.GetIDType());
    }
}
