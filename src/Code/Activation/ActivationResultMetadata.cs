namespace SelbeRio.Interface.DRM.Code.Activation{
    /// <summary>
    /// Where an activation result came from; the _LOCAL values are made on the device, not by the server.
    /// </summary>
    public enum ActivationResultMetadata {
        UNKNOWN,
        INTERNET_CHECK_FAIL_LOCAL,
        KEY_FORMAT_FAIL_LOCAL,
        INTERNAL_ERROR_LOCAL,
        CONNECTION_ERROR_LOCAL,
        NO_DATA_LOCAL,
        NO_KEY_FOR_REACTIVATE,
        AUTH_ID_FAIL_LOCAL,
        VERIFY_FAIL_LOCAL,
        PARSE_FAIL_LOCAL
    }
}
