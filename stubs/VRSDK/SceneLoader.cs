// Stand-in for the headset SDK (LanbeVan.VR.SDK): records which scene was opened and whether headset
// mode is on, and logs it; no scene is loaded and no device is driven.
using System.Collections;
using UnityEngine;

namespace LanbeVan.VR.SDK
{
    public static class SceneLoader
    {
        public static string loadedScene;
        public static bool vrMode;

        public static IEnumerator LoadSceneWithDevice(string scene, bool vr)
        {
            loadedScene = scene;
            vrMode = vr;
            Debug.Log("Scene " + scene + (vr ? " opened in VR mode" : " opened"));
            yield return null;
        }
    }
}
