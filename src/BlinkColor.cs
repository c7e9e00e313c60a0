/*
 * Fades a sprite's two-colour material from its starting colours to the set target colours over
 * duration seconds.
 */
using UnityEngine;

public class BlinkColor : MonoBehaviour
{
    private Color colorIniTop;
    private Color colorIniBottom;
    [SerializeField] private Color colorFinTop;
    [SerializeField] private Color colotFinBottom;
    [SerializeField] private float duration = 3.0f;
    private Color lerpedColorTop = Color.white;
    private Color lerpedColorBottom = Color.white;

    private float t = 0.0f;

    bool flag;
    private Renderer _renderer;

    void Start()
    {
        _renderer = GetComponent<SpriteRenderer>(); 
        // The starting colours are read from the material's _Color2 (top) and _Color (bottom)
        // properties.
        colorIniTop = _renderer.material.GetColor("_Color2");
        colorIniBottom = _renderer.material.GetColor("_Color");
    }

    void Update()
    {
        // t grows by deltaTime / duration until it reaches 0.99. With duration 3 at 60 frames per
        // second, that is about 0.0056 per frame, stopping after roughly 180 frames.
        lerpedColorTop = Color.Lerp(colorIniTop, colorFinTop, t);
        lerpedColorBottom = Color.Lerp(colorIniBottom, colotFinBottom, t);

        _renderer.material.SetColor("_Color2", lerpedColorTop);
        _renderer.material.SetColor("_Color", lerpedColorBottom);

        //Change when the lerp is finished
        if (t < 0.99f)
        {
            //Increate our lerp counter
            t += Time.deltaTime / duration;
        }       
    }
}
