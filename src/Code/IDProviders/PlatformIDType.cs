/*
 * The kinds of ID that an activation can be bound to.
 */
namespace SelbeRio.Interface.DRM.Code.IDProviders{
    public enum PlatformIDType {
        Edu_ID,
        Hardware_ID,
        Instalation_ID
    }
}
