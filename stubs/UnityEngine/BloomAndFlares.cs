// Stand-in for the standard-assets image effect BloomAndFlares (global namespace): it keeps the bloom
// intensity the scripts set; nothing is rendered here.
using UnityEngine;

public class BloomAndFlares : MonoBehaviour
{
    public float bloomIntensity = 1.0f;
}
