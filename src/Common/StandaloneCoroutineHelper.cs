using System.Collections;
using UnityEngine;

namespace SelbeRio.Common{
    /// <summary>
    /// Runs a coroutine for code that is no MonoBehaviour, on a new GameObject of the given name.
    /// </summary>
    public class StandaloneCoroutineHelper : MonoBehaviour {
        public static void StartCoroutine(IEnumerator routine, string name) {
            new GameObject(name).AddComponent<StandaloneCoroutineHelper>().StartCoroutine(routine);
        }
    }
}
