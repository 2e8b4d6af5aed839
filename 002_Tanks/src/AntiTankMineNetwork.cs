/*
 * A networked anti-tank mine that stays hidden from enemies until spotted and explodes when an
 * enemy attack unit enters its trigger sphere. Photon instantiation data sets its side and shell,
 * and the shell fixes the trigger and indicator radius. Only the single-player game or the master
 * client decides a detonation. The mine then applies the shell's hit, plays its effects, and
 * resends the explosion position to the other clients every half second until all of them confirm.
 * A player rejoining a match starts the mine disarmed and asks the others whether it is still
 * armed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Tanks;

[RequireComponent(typeof(PhotonView))]
public class AntiTankMineNetwork : Photon.MonoBehaviour
{
	/// <summary>
	/// Each value is both the byte code sent over the network and an index into packsBuf, so the
	/// buffer needs one entry per value.
	/// </summary>
	private enum PackConfirm
	{
		SendMineExplode,
		GiveMyStats,
	}	
	private PhotonHelper.PackConfirmBuffer[] packsBuf;
	private byte networkPacksBufCount;
	
	public _PlayerSide side;

	public Renderer renderer;
	
	private ActiveAbilityEffect effect;

	private RangeIndicator rangeIndicator;
	private Color enemyMineColor = new Color32(200, 17, 17, 255);

	private ShellShop shell;
	private Dictionary<Skills.ParamType, double> shellParams;

	private bool _enabled;
	private bool _visible;
	private bool _rememberPosition; //если мина была раз видна, то всегда будет показываться
		
	private Transform thisT;
	private SphereCollider sphereCollider;

	void Awake()
	{
		thisT = transform;
		sphereCollider = GetComponent<SphereCollider>();
		
		networkPacksBufCount = (byte)Enum.GetValues(typeof(PackConfirm)).Length;
		packsBuf = new PhotonHelper.PackConfirmBuffer[networkPacksBufCount];
		for(int i = 0; i < networkPacksBufCount; i++)
			packsBuf[i] = new PhotonHelper.PackConfirmBuffer();
		
		GameObject go;
		go = Instantiate(Effects.instance.activeAbility) as GameObject;
		go.transform.parent = thisT;
		go.transform.localPosition = new Vector3(0,1,0);
		effect = go.GetComponent<ActiveAbilityEffect>();
		effect.Show("mines");
		
		go = Instantiate(Effects.instance.rangeIndicator) as GameObject;
		go.transform.parent = thisT;
		go.transform.localPosition = new Vector3(0,0,0);
		rangeIndicator = go.GetComponent<RangeIndicator>();
		rangeIndicator.SetColor(enemyMineColor);

		// Starts disarmed and hidden; Init arms it unless this is a reconnected game.
		SetActive(false);
		_SetVisible(false);
	}

	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
	}
	
	void OnPhotonInstantiate(PhotonMessageInfo info)
	{
		Init(photonView.instantiationData);
	}

	public void OnDisconnectedFromPhoton()
	{
		SetActive(false);
		PhotonNetwork.Destroy(gameObject);
	}
	
	public void Init(object[] data)
 	{
		if (data == null) return;
	
		// data holds the side as an int, the shell type id and an optional shell parameter string,
		// in that order.
		side = (_PlayerSide)(int)data[0];

		int newShellType = (int)data[1];
		string shellParamsString = (string)data[2];
		if (!string.IsNullOrEmpty(shellParamsString))
		{
			shellParams = Skills.ParamsToDictionary(shellParamsString);
		}

		shell = Query.instance.GetShellShop(newShellType);
		
		// Fallback order: the requested shell, then the default shell for caliber 200, then shell
		// id 1.
		if(shell == null)
			shell = Query.instance.GetDefaultShellByCaliber(200);
		
		if(shell == null)
			shell = Query.instance.GetShellShop(1);
	
		rangeIndicator.SetRadius(shell.aoeRadius, 10);
		// The trigger radius equals the shell's area of effect, matching the radius drawn by the
		// range indicator.
		sphereCollider.radius = shell.aoeRadius;

		// A rejoining player cannot tell whether the mine has already exploded, so it stays
		// disarmed unless _SendStatsMine reports it armed.
		if(Heap.reconnectedPlay)
		{
			if(PhotonHelper.IsMultiAndNeedSend())
				StartCoroutine(SendPackAndWaitConfirm(PackConfirm.GiveMyStats, string.Empty));
		}
		else
			SetActive(true);
		
		if(side != Heap.side && renderer!= null)
			effect.SetColor(enemyMineColor);
	}
	
	void OnTriggerEnter(Collider col)
	{
		if(Heap.GameMode == _GameMode.Single || (Heap.GameMode == _GameMode.Multi && PhotonNetwork.isMasterClient))
		{
			if (col.CompareTag("Unit"))
			{
				// Only a unit's BoxCollider counts, so other colliders on the same unit never set
				// the mine off.
				if(col.GetType() != typeof(BoxCollider))
					return;
				
				UnitTower target = col.GetComponent<UnitTower>();
 				if (target != null && target.side != side && target.type == _TowerType.AttackUnit)
 				{
 					if(shell == null)
						return;
					
 					Debug.Log("OnTriggerEnter : mine explode");
 					
 					// The mine transform is set only for the duration of HitTarget, so that call
 					// can tell the hit came from this mine.
 					target.antitankMineTransform = thisT;
 					target.HitTarget(target.thisT.position, target, Vector3.zero, shell, shellParams);
 					target.antitankMineTransform = null;
 					
					Vector3 explodePos = target.thisT.position;
					Explode(explodePos);

 					// The position is sent as "x:y:z" and split back into its parts by
 					// _SendPackMine.
 					Dictionary<string, string> data = new Dictionary<string, string>();
 					data.Add("pos", explodePos.x.ToString(CultureInfo.InvariantCulture) + ":" + explodePos.y.ToString(CultureInfo.InvariantCulture) + ":" + explodePos.z.ToString(CultureInfo.InvariantCulture));

 					//master-client-only action
 					if(PhotonHelper.IsMultiAndNeedSend())
 						StartCoroutine(SendPackAndWaitConfirm(PackConfirm.SendMineExplode, JsonHelper.ToJson(data)));
 				}
			}
		}
	}

	void SetActive(bool active)
	{
		// Disarming turns off the collider and removes the FogOfWar affector together, so an
		// exploded mine cannot trigger again.
		sphereCollider.enabled = active;
		_enabled = active;
		if(active)
			FogOfWar.AddAffector(this);
		else
			FogOfWar.RemoveAffector(this);
	}
 
	void Explode(Vector3 explodePos)
	{
		SetActive(false);
		_SetVisible(false);

		Vector3 pos = thisT.position;
		// A zero position means none was received, so the mine's own position is used.
		if(explodePos != Vector3.zero)
			pos = explodePos;
		
		Instantiate(Effects.instance.craterSmall, pos, thisT.rotation);
		
		ObjectPoolManager.Spawn(Effects.instance.mineExplode, pos, Quaternion.identity);
		AudioManager.PlaySound(SoundManager.instance.GetExplosionEffect(), pos);
			
		GameControl.gameControl.Shake(2);
	}

	/// <summary>
	/// Ignored while disarmed. A request to show the mine is granted only if a binocular-equipped
	/// own or allied tank sees it, or a PowerUpDestroy revealer covers it. Mines of the player's
	/// own side are always shown, and once shown a mine stays shown.
	/// </summary>
	public void SetVisible(bool visible)
	{
		if(!_enabled)
			return;
		
		//the mine was visible to anyone even in power-up know enemy ...
		if(visible && !_rememberPosition)
			visible = CheckVisibility(RTMModel.myTanks) 
				|| CheckVisibility(RTMModel.allyTanks) ||CheckVisibilityPowerUpExplore();

		if(Heap.side == side || _rememberPosition)
			visible = true;
		
		if (_visible == visible)
			return;
		if(visible)
			_rememberPosition = true;		
		_SetVisible(visible);
	}
	
	bool CheckVisibility(List<Tank> tanks)
	{
		foreach(Tank t in tanks)
		{
			if(t.tower != null && t.tower.IsBinocularActive())
			{
				// Needs an active binocular, a distance within the tower's visibility radius and a
				// passing CheckVisibilityTarget.
				if(Vector3.Distance(t.tower.thisT.position, thisT.position) <= t.tower.GetVisibilityR())
					if(t.tower.CheckVisibilityTarget(thisT.position))
						return true;
			}
		}
		return false;
	}
	
	bool CheckVisibilityPowerUpExplore()
	{
		var revealers = FogOfWar.GetRevealers();
		foreach (var revealer in revealers)
			if(revealer!= null && revealer.transform != null
				&& revealer.transform.GetComponent<PowerUpDestroy>() != null)
				if(Vector3.Distance(revealer.transform.position, thisT.position) <= revealer.radius)
					return true;
		return false;
	}

	void _SetVisible(bool value)
	{
		_visible = value;
		// Includes inactive children, which covers the effect and range indicator added in Awake.
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
			r.enabled = value;
	}
	
	void SendPack(PackConfirm method, string jsonParams)
	{
		photonView.RPC("_SendPackMine", PhotonTargets.Others, 
			(byte)method, Query.instance.CurrentUser.id, jsonParams);
	}
	
	void SendConfirmReceivePack(PackConfirm method, int whoSend)
	{
		photonView.RPC("_SendConfirmReceivePackMine", PhotonTargets.Others, 
			(byte)method, Query.instance.CurrentUser.id, whoSend);
	}

	[PunRPC]
	void _SendPackMine(byte code, int whoSend, string jsonParams)
	{
		switch((PackConfirm)code)
		{
		case PackConfirm.SendMineExplode:

			// The confirmation is sent even if the mine has already exploded, so the sender stops
			// resending; the _enabled check keeps repeated packets from exploding the mine twice.
			SendConfirmReceivePack((PackConfirm)code, whoSend);

			if(_enabled)
			{
				Vector3 explodePos = Vector3.zero;
				if(jsonParams != string.Empty) 
				{
					Dictionary<string, string> data = JsonHelper.JsonTo<Dictionary<string, string>>(jsonParams);
					string[] pos = data["pos"].Split(':');
					explodePos.x = (float)Convert.ToDouble(pos[0], CultureInfo.InvariantCulture);
					explodePos.y = (float)Convert.ToDouble(pos[1], CultureInfo.InvariantCulture);
					explodePos.z = (float)Convert.ToDouble(pos[2], CultureInfo.InvariantCulture);
				}
				Explode(explodePos);
			}
			break;
		case PackConfirm.GiveMyStats:
			// A reconnected player asks, and every other client answers that player directly with
			// its own armed state.
			PhotonPlayer playerWhoSendMe = PhotonHelper.GetPlayerByID(whoSend);
			if(playerWhoSendMe != null)
				photonView.RPC("_SendStatsMine", playerWhoSendMe, _enabled);
			break;
		}
	}
	
	[PunRPC]
	void _SendConfirmReceivePackMine(byte code, int userIDWhoConfirm, int whoSend)
	{
		// Confirmations go to all other clients, but only the original sender records them.
		if(Query.instance.CurrentUser.id != whoSend)
			return;
		if(code >= 0 && code < networkPacksBufCount)
			packsBuf[code].SaveConfirm(userIDWhoConfirm);
		else
			Debug.LogError("error pack code limit: "+code+" of [0;"+(networkPacksBufCount-1)+"]");
	}
	
	[PunRPC]
	void _SendStatsMine(bool mineEnabled)
	{
		PhotonHelper.PackConfirmBuffer pack = packsBuf[(int)PackConfirm.GiveMyStats];
		if(pack.receivedByAll)
			return;
		// Only the first answer counts; later replies are ignored even if they differ.
		pack.receivedByAll = true;
		if(mineEnabled)
			SetActive(true);
	}

	/// <summary>Method for send other players mine Params returns after receiving a confirmation from all.</summary>
	/// <returns>IEnumerator for using in StartCoroutine</returns>
	/// <param name="method">key code of pack content</param>
	/// <param name="jsonParams">content</param>
	IEnumerator SendPackAndWaitConfirm(PackConfirm method, string jsonParams)
	{
		PhotonHelper.PackConfirmBuffer pack = packsBuf[(int)method];
		pack.Clear();
		
		Debug.Log("wait for confirm:" + method);
		// Resends every 0.5 s until the buffer reports receipt by all or
		// PhotonHelper.NeedWaitAnswer returns false.
		while(!pack.receivedByAll && PhotonHelper.NeedWaitAnswer())
		{
			SendPack(method, jsonParams);
			yield return new WaitForSeconds(.5f);
		}
		Debug.Log(method + " confirmed");
	}
}
