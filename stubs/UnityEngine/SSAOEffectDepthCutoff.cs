// Stand-in for the SSAO image effect of Unity's standard assets: a camera component that draws nothing.
using UnityEngine;

public class SSAOEffectDepthCutoff : MonoBehaviour
{
}
