/*
 * Declares an empty MonoBehaviour component with no fields or behavior.
 */
using UnityEngine;
namespace SelbeRio.Interface.DRM.Code.Activation.Editor{
public class ActvatorTester : MonoBehaviour
{
}
}
