// Stand-in for Unity Standard Assets' Antialiasing image effect: the component and the FXAA material
// that the scripts set values on. The effect itself is the renderer's, which is not rebuilt.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Antialiasing : MonoBehaviour
    {
        public Material materialFXAAPreset3 = new Material(Shader.Find("Hidden/FXAA III (Console)"));
    }
}
