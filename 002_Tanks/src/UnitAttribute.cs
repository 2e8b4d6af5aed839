/*
 * Init must run before ApplyDamage, which places pop-ups above the stored root transform;
 * ApplyDamage and Reset then push HP and fullHP to the optional health bar.
 */
using UnityEngine;

[System.Serializable]
public class UnitAttribute
{
	public float fullHP=10f;
	public float baseMaxHP; //without mods
	
	[HideInInspector]
	public float HP=10f;
	//when hp changed, apply dmg on overlay permanently. Hack
	public HealthBar healthBar;
	public bool alwaysShowOverlay=false;
	
	//for overlays
	[HideInInspector]
	public int id=0;
	[HideInInspector]
	public double endTime=0;
	
	//for hp placing
	Vector3 overlayScaleH;
	Vector3 overlayPosH;
	Renderer overlayRendererH;
	Transform rootTransform;
	Vector3 hpDefaultPosition;
	Vector3 hpDefaultScale;
	
	public void Init(Transform transform, bool alwaysShowOverlay=false, int id=0, double endTime=0)
	{
		rootTransform = transform;
		this.alwaysShowOverlay=alwaysShowOverlay;
		this.id=id;
		this.endTime=endTime;
		
		if(healthBar!=null)
		{
			healthBar.alwaysShowOverlay=alwaysShowOverlay;
		}
	}
	
	public void Reset()
	{
		UpdateOverlay();
	}
	
	public void GainHP(float val)
	{
		// Capped at fullHP, e.g. HP 8, fullHP 10, gain 5 gives 10.
		HP=Mathf.Min(fullHP, HP+=val);
	}
	
	public void ApplyDamage(float dmg, bool showDamage=true)
	{
		if(showDamage)
		{
			// Exactly 1 damage shows a shield pop-up; other amounts show truncated, e.g. 2.7 shows
			// -2.
			if(dmg==1f)
				Tanks.UI.ui.AddShieldContent(rootTransform.position+Vector3.up);
			else
				Tanks.UI.ui.addToDamageContent(new GUIContent("-"+(int)dmg), rootTransform.position+Vector3.up);
		}
		
		HP-=dmg;
		// Clamped so overkill damage leaves HP at zero rather than negative.
		if(HP<=0)
		{
			HP=0;
		}
		
		UpdateOverlay();
	}
	
	public void UpdateOverlay()
	{
		if(healthBar!=null)
		{
			healthBar.UpdateHp(HP,fullHP);
		}
	}
	
}
