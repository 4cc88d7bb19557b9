/*
 * Distorts the camera image with the given shader. Two coroutines keep picking random X and Y
 * distress values, and OnRenderImage passes them as _Distress when blitting each frame. The
 * coroutines start on enable and stop on disable; the material lives from Awake to OnDestroy.
 */
using UnityEngine;
using System.Collections;

namespace Cyvavio.UI
{
  public class SpectrixScrambler : MonoBehaviour
  {
    public Shader Shader;
  
    private Material _Material;
    private float _XDistress = 0.0f;
    private float _YDistress = 0.0f;
  
    private float[] _BernoulliY = new float[] { -0.4f, 0, 0, 0.001f, -0.001f, 0.001f };
  
    private void Awake()
    {
      _Material = new Material(Shader);
    }
  
    private void OnEnable()
    {
      StartCoroutine(ScrambleX());
      StartCoroutine(ScrambleY());
    }
  
    private void OnDisable()
    {
      StopAllCoroutines();
    }

    private void OnDestroy()
    {
      Destroy(_Material);
    }
  
    void OnRenderImage(RenderTexture inputTexture, RenderTexture outputTexture)
    {
      _Material.SetVector("_Distress", new Vector4(_XDistress, _YDistress, 0, 0));

      // draw the surface by calling Graphics.Blit with the source texture, the
      // destination texture and the distortion material
      Graphics.Blit(inputTexture, outputTexture, _Material);
    }
  
    private IEnumerator ScrambleX()
    {
      while (true)
      {
        // A new X value every 2/30 s, between -0.05 and 0.02.
        _XDistress = Random.Range(-0.05f, 0.02f);
        yield return new WaitForSeconds(2.0f / 30.0f);
      }
    }
  
    private IEnumerator ScrambleY()
    {
      while (true)
      {
        // Each of the six entries is equally likely, so 0 comes up a third of the time.
        _YDistress = _BernoulliY[Random.Range(0, _BernoulliY.Length)];
        yield return new WaitForSeconds(3.0f / 30.0f);
      }
    }
  }
}
