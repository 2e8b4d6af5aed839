/*
 * Shows a row of buff and debuff icons above a tower, one ActiveAbilityEffect child per buff,
 * spaced according to the main camera's orthographic size. Add instantiates an icon, first
 * removing an older one with the same replace id, and then calls Reposition to lay out the row
 * again. Remove destroys one icon and lays out the row again too. Update holds the grid at a fixed
 * 45° yaw and repeats the layout only when the zoom changes. Alpha given to ApplyAlpha is
 * remembered so icons added later fade the same way.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuffGrid : MonoBehaviour {
    private float prevOrthoSize;

    private readonly List<ActiveAbilityEffect> effects = new List<ActiveAbilityEffect>();

    private readonly Quaternion rot = Quaternion.Euler(new Vector3(0, 45f, 0));

    private float effWidth = 1.2f;

    private UnityEngine.Camera cam;
    private Transform thisT;
    private Vector3 v = Vector3.zero;
    private Vector3 topPos = Vector3.zero;
    private UnitTower ut;
    private float buffsAlpha;
    private bool buffsAlphaSet;

    void Awake() {
        this.thisT = transform;
        this.cam = Camera.main;
    }

    void Update() {

        if (this.effects.Count == 0 || cam == null) {
            return;
        }

        // Set again every frame so the row keeps the same world yaw whatever its parent does.
        this.thisT.rotation = this.rot;

        if (this.prevOrthoSize != this.cam.orthographicSize) {
            this.prevOrthoSize = this.cam.orthographicSize;
            this.Reposition();
        }

    }

    public void Add(UnitTower ut, string textureName, float duration, float blinkTime = 0
    , bool isDebuff = false, double replaceBuffID = -1, GameObject removeGO = null) {

        // The last tower passed in is what Reposition uses for its vertical offset.
        this.ut = ut;
        if (replaceBuffID > 0) {
            foreach (ActiveAbilityEffect activeEffect in effects) {
                if (activeEffect == null) {
                    continue;
                }
                if (activeEffect.replaceBuffID == replaceBuffID) {
                    Remove(activeEffect);
                    // Leave the loop right after Remove, since going on enumerating a list changed
                    // inside foreach would throw.
                    break;
                }
            }
        }

        GameObject go = Instantiate(Effects.instance.activeAbility) as GameObject;
        go.transform.parent = this.thisT;
        go.transform.localPosition = Vector3.zero;

        ActiveAbilityEffect activeAbility = go.GetComponent<ActiveAbilityEffect>();
        activeAbility.Show(ut, textureName, duration, blinkTime, replaceBuffID, removeGO);
        this.effects.Add(activeAbility);
        if (ut != null && !ut.GetVisible()) {
            activeAbility.SetVisible(false);
        }

        if (isDebuff) {
            activeAbility.SetColor(Color.red);
        }

        if (this.buffsAlphaSet) {
            activeAbility.ApplyAlpha(this.buffsAlpha);
        }

        this.Reposition();
    }

    public void Reposition() {
        float additionalBarsOffset = 0;
        if (ut != null) {
            additionalBarsOffset = ut.additionalBars.Count * 0.2f;
        }
        // Height grows with extra bars and zoom, e.g. orthographic size 17 with two bars gives 1.4
        // + 0.4 + 13/13 = 2.8.
        this.topPos.y = 1.4f + additionalBarsOffset + Mathf.Max(0f, cam.orthographicSize - 4f) / 13f;
        this.thisT.localPosition = this.topPos;

        float step = cam.orthographicSize / 10;
        // The row is centred on the grid: with size 10 and three icons, step is 1, width is 2, and
        // icons sit at x = -1, 0, 1.
        var rowWidth = Mathf.Max(0, this.effects.Count - 1) * step;

        this.v.x = -rowWidth / 2;
        for (int i = 0; i < this.effects.Count; i++)
        {
            ActiveAbilityEffect effect = this.effects[i];
            if (effect == null)
                continue;
            effect.transform.localPosition = this.v;
            this.v.x += step;
        }
    }

    public void Remove(ActiveAbilityEffect eff) {
        if (this.effects.Contains(eff)) {
            this.effects.Remove(eff);
            Destroy(eff.gameObject);            
            this.Reposition();
        }
    }

    public void ApplyAlpha(float buffsAlpha) {
        this.buffsAlpha = buffsAlpha;
        this.buffsAlphaSet = true;
        foreach (ActiveAbilityEffect activeEff in effects) {
            if (activeEff == null) {
                continue;
            }
            activeEff.ApplyAlpha(buffsAlpha);
        }
    }
}
