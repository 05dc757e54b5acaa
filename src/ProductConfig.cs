/*
 * Holds the product's settings as public fields on a single object. The private constructor stops
 * other code from making another one, so a field changed through getInstance is seen by every
 * caller.
 */
namespace SelbeRio{
    /// <summary>
    /// This product's settings; getInstance returns the one instance.
    /// </summary>
    public class ProductConfig {
        private static readonly ProductConfig Instance = new ProductConfig();

        public bool ActivatorVerboseLoging = false;
        public string ACTIVATION_SECRET = "selberio-security-activation";
        public string SAVEFILE_FOLDER_NAME = "SelbeRio";
        public string IAP_ITEM_NAME = "full_version";

        private ProductConfig() {}

        public static ProductConfig getInstance() {
            return Instance;
        }
    }
}
