/*
 * Sizes the map border to a given width and height and tints the border mesh. Init positions the
 * root at a fixed offset, then places the width, height and diagonal markers at the padded map
 * size and the four outer corners at a fixed distance. Init must be called before the border is
 * meaningful, since nothing else sets the positions.
 */
using UnityEngine;

public class BorderMap : MonoBehaviour
{
    private float widthF;
    private float heightF;
    public Color32 color;
    public Transform globalT;
    public Transform widthT;
    public Transform heightT;
    public Transform diagonalT;
    public Transform outBorder01;
    public Transform outBorder02;
    public Transform outBorder03;
    public Transform outBorder04;
    public SkinnedMeshRenderer r;
    public float zPos = 5.22f;
    public float xyPos = 3.6f;
    public float widthHeightKoef = 0.2f;//небольшая прибавка для границ карты

    private float outerBorderWidth = 50;

    public void Init(float width, float height)
    {
        this.widthF = width;
        this.heightF = height;
        float outBorder = outerBorderWidth;

        // With the default values the root lands at (-3.6, 5.22, -3.6).
        transform.position = new Vector3(-xyPos, zPos, -xyPos);
        globalT.localPosition = Vector3.zero;
        // These locals shadow the fields, so the fields keep the raw size; for example, width 100
        // gives markers at 100.2.
        float widthF = width + widthHeightKoef;
        float heightF = height + widthHeightKoef;
        diagonalT.localPosition = new Vector3(widthF, 0, heightF);
        widthT.localPosition = new Vector3(widthF, 0, 0);
        heightT.localPosition = new Vector3(0, 0, heightF);

        // Outer corners sit 50 units out on both axes, whatever the map size.
        outBorder01.localPosition = new Vector3(-outBorder, 0, -outBorder);
        outBorder02.localPosition = new Vector3(-outBorder, 0, outBorder);
        outBorder03.localPosition = new Vector3(outBorder, 0, outBorder);
        outBorder04.localPosition = new Vector3(outBorder, 0, -outBorder);
        foreach (Material mtr in r.materials)
        {
            mtr.SetColor("_Color", color);
        }
    }
}
