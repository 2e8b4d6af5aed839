/*
 * Drives the research screen, which has a per-side tank tree and an upgrade view for one chosen
 * tank. `UpdateData` fills the tree from the shop tank list and draws link sprites between tree
 * cells. Choosing a tank sets the selected and source research and switches to the upgrade view.
 * There, `SetUpgrades` places the tank, up to two follow-up tanks and twelve upgrade slots, and
 * draws their connecting lines into a texture. Clicking any of these routes through
 * `OnResearchClick`, which refreshes the stats and a bottom panel of requirements, buttons,
 * progress and step icons. That panel's handlers call `ResearchService` and refresh the views on
 * success. `Show` must finish `Init` before `SetData` runs, and the selected research, upgrade
 * config and requirement lists are shared by all of these steps.
 */
using ProtoTurtle.BitmapDrawing;
using System;
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class ResearchMenu : UIMenu
{
	public UISprite link;

	public UIWidget tanksLayer;

	public UITexture linksLayer;

	public UIScrollView scrollView;

	public ResearchSideTierRenderer[] sideTierRenderers;

	private UnitSide selectedSide;

	public GameObject researchTankRenderer;

	public GameObject researchPremiumTankRenderer;

	public GameObject researchUpgradeRenderer;

	public UILabel actionTitleLabel;

	public UIButton researchButton;

	public UIButton hangarButton;

	public UIButton speedUpButton;

	public UIButton buyButton;

	public UIProgressBar researchProgress;

	public UIGrid upgradesGrid;

	public UIWidget sourceTankContainer;

	public UIWidget destTankContainer1;

	public UIWidget destTankContainer2;

	public UIWidget requirementsContainer;

	public UILabel researchRequirementsTitleLabel;

	public UISprite bigResearchButtonActive;

	public UISprite bigResearchButtonInactive;

	public UISprite smallResearchButtonActive;

	public UISprite smallResearchButtonInactive;

	public UISprite smallPurchaseButtonActive;

	public UISprite smallPurchaseButtonInactive;

	public UISprite bigResearchLockIcon;

	public UISprite smallResearchLockIcon;

	public UISprite smallPurchaseLockIcon;

	public UIWidget upgradesLayer;

	public UITexture upgradeLinksLayer;

	public UILabel tierLabel;

	public UILabel nameLabel;

	public UILabel typeLabel;

	public TankStats tankStats;

	private ResearchTankBase sourceRenderer;

	private ResearchTankBase destRenderer1;

	private ResearchTankBase destRenderer2;

	/// <summary>
	/// One renderer per upgrade slot, created in Awake; slot i shows the research with upgrade id
	/// i+1.
	/// </summary>
	private ResearchUpgradeRenderer[] upgradeRenderers = new ResearchUpgradeRenderer[upgradesCountInGrid];

	public GameObject itemPrefab;

	/// <summary>
	/// Research shown in the bottom panel: a tank when upgradeId is 0, otherwise one of its
	/// upgrades. It is null while the tank tree is shown, which Update and SetUpgrades check for.
	/// </summary>
	private UserResearch selectedResearch;

	/// <summary>
	/// Tank picked from the tree. It stays set while other tanks or upgrades are clicked, so
	/// UpdateTankStats can compare any clicked tank against it.
	/// </summary>
	private UserResearch selectedResearchSource;

	/// <summary>
	/// Upgrade layout for the selected tank's type and tier. DrawLine and the requirement code
	/// index its upgrades list by upgrade id minus one.
	/// </summary>
	private UpgradeConfig selectedUpgradeConfig;

	/// <summary>
	/// Requirements of the selected unit. Its Time entry gives the full research duration for the
	/// progress bar.
	/// </summary>
	private List<Bonus> tankReqs;

	/// <summary>
	/// Rebuilt by every UpdateResourceRequirements through AddRequirement. These are exactly the
	/// costs checked and sent by the buy and research handlers.
	/// </summary>
	private List<Bonus> requestReqs = new List<Bonus>();

	private readonly Color32 researchedLineColor = new Color32(137, 163, 55, byte.MaxValue);

	private readonly Color32 notResearchedLineColor = new Color32(107, 107, 107, byte.MaxValue);

	/// <summary>
	/// Time collected since the last progress refresh; Update empties it in steps of
	/// fxUpdateFrequency seconds.
	/// </summary>
	private float fxUpdateTime;

	private const float fxUpdateFrequency = 0.5f;

	/// <summary>
	/// Texture currently on upgradeLinksLayer. This menu owns it and destroys it when it is
	/// replaced.
	/// </summary>
	private Texture2D linksTexture;

	public UILabel allyLabel;

	public UILabel ussrLabel;

	public UILabel germanyLabel;

	public GameObject allyNormalContainer;

	public GameObject ussrNormalContainer;

	public GameObject germanyNormalContainer;

	public GameObject allySelectedContainer;

	public GameObject ussrSelectedContainer;

	public GameObject germanySelectedContainer;

	public GameObject tanksContainer;

	public GameObject upgradesContainer;

	public GameObject tabsContainer;

	/// <summary>
	/// Tree cell layout: column is type-1 and row is tier-1. For example, type 2 at tier 3 sits at
	/// x = 1*260+125 = 385 and y = -(2*310)-150 = -770.
	/// </summary>
	private const int paddingLeft = 125;

	private const int paddingTop = 150;

	private const int tanksRowHeight = 310;

	private const int tanksColumnWidth = 260;

	/// <summary>
	/// Twelve slots at four per row give three rows of upgrades.
	/// </summary>
	private const int upgradesCountInGrid = 12;

	private const int upgradesItemsPerRow = 4;

	private const int upgradesRowHeight = 200;

	private const int upgradesColumnWidth = 170;

	private void Awake()
	{
		// Both follow-up tank renderers are created once and reused. The source renderer is made
		// later in SetUpgrades, because its prefab depends on whether the tank is elite.
		destRenderer1 = NGUITools.AddChild(destTankContainer1.gameObject, researchTankRenderer).GetComponent<ResearchTankBase>();
		destTankContainer1.gameObject.BringForwardInParent(destRenderer1.gameObject);
		destRenderer2 = NGUITools.AddChild(destTankContainer2.gameObject, researchTankRenderer).GetComponent<ResearchTankBase>();
		destTankContainer2.gameObject.BringForwardInParent(destRenderer2.gameObject);
		for (int i = 0; i < upgradesCountInGrid; i++)
		{
			GameObject gameObject = NGUITools.AddChild(upgradesLayer.gameObject, researchUpgradeRenderer);
			// Slot i goes to column i%4, with rows filled bottom-up. For example, i=0 lands at
			// (70,-470), i=5 at (240,-270) and i=11 at (580,-70), so slots 8 to 11 form the top
			// row.
			gameObject.transform.localPosition = new Vector3(i % upgradesItemsPerRow * upgradesColumnWidth + 70, (float)(-(2 - i / upgradesItemsPerRow) * upgradesRowHeight - 70), 0f);
			upgradeRenderers[i] = gameObject.GetComponent<ResearchUpgradeRenderer>();
			upgradesLayer.gameObject.BringForwardInParent(gameObject);
			// Slots start hidden; DrawUpgrades shows only those with a defined upgrade type.
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Loads the menu prefab and runs SetData only once Init calls back. An id of 0 opens the
	/// Allies tree, and any other id opens the upgrade view for that unit.
	/// </summary>
	public static ResearchMenu Show(int id = 0)
	{
		ResearchMenu instance = UIMenu.Create<UIRoot, ResearchMenu>("GUI/popups/research/ResearchMenu").GetComponent<ResearchMenu>();
		instance.Init(delegate
		{
			instance.SetData(id);
		});
		return instance;
	}

	public void SetData(int id)
	{
		if (id == 0)
		{
			SwitchToTanks();
			OnAllyTabClick();
		}
		else
		{
			// The Allies tree is built even when jumping straight to a tank. The undo action that
			// SwitchToUpgrades registers then returns to a filled tree.
			OnAllyTabClick();
			SelectTank(ResearchService.Instance.GetOrCreateResearch(id));
		}
	}

	protected override void AfterCreate()
	{
	}

	/// <summary>
	/// Rebuilds the tree for selectedSide from scratch, clearing old tank cells and link sprites
	/// first.
	/// </summary>
	public void UpdateData()
	{
		tanksLayer.transform.ClearUIGridOrTable();
		// Tier lock counter: the renderer at index k is locked while the user's tier is below k+1.
		int tier = 1;
		foreach (ResearchSideTierRenderer researchSideTierRenderer in sideTierRenderers)
		{
			researchSideTierRenderer.SetLocked((int)Query.instance.CurrentUser.Tier < tier);
			tier++;
		}
		foreach (DefaultUnit shopTank in Query.instance.shopTanks)
		{
			// Only tanks of the current side with an id of 200 or more are placed in the tree.
			if (shopTank.unit_side != selectedSide || shopTank.id < 200)
			{
				continue;
			}
			UserResearch research = ResearchService.Instance.GetOrCreateResearch(shopTank.id);
			bool isElite = EvolveService.Instance.IsEliteModification(shopTank);
			GameObject gameObject = NGUITools.AddChild(tanksLayer.gameObject, (!isElite) ? researchTankRenderer : researchPremiumTankRenderer);
			ResearchTankBase component = gameObject.GetComponent<ResearchTankBase>();
			// Grid cells get their toggle disabled and active sprite hidden, so no tree cell shows
			// a selected look; clicks reach SelectTank through SetData.
			component.GetComponent<UIToggle>().enabled = false;
			component.GetComponent<UIToggle>().activeSprite.gameObject.SetActive(false);
			component.SetData(shopTank, research, SelectTank);
			// Elite tanks ignore their type and all go in column 6, so x = 6*260+125 = 1685; their
			// row still follows tier.
			component.transform.localPosition = new Vector3((float)(((!isElite) ? ((int)shopTank.type - 1) : 6) * tanksColumnWidth + paddingLeft), (float)(-(shopTank.tier - 1) * tanksRowHeight - paddingTop), 0f);
		}
		linksLayer.transform.ClearUIGridOrTable();
		List<TechTreeLink> links = ResearchService.Instance.GetLinks(selectedSide);
		foreach (TechTreeLink item in links)
		{
			DefaultUnit sourceUnit = Query.instance.GetDefaultUnit(item.source);
			DefaultUnit destinationUnit = Query.instance.GetDefaultUnit(item.destination);
			Vector2 sourceCell = new Vector2((int)sourceUnit.type - 1, sourceUnit.tier - 1);
			Vector2 destinationCell = new Vector2((int)destinationUnit.type - 1, destinationUnit.tier - 1);
			float columnDelta = destinationCell.x - sourceCell.x;
			float rowDelta = destinationCell.y - sourceCell.y;
			ResearchState state = ResearchService.Instance.GetState(ResearchService.Instance.GetOrCreateResearch(item.destination));
			// A link is drawn in the researched colour once its destination tank is Available or
			// Researched.
			Color32 color = ((state != ResearchState.Researched && state != ResearchState.Available) ? notResearchedLineColor : researchedLineColor);
			// A link is built from at most two sprites: a horizontal piece when the columns
			// differ, and a vertical piece when the rows differ.
			if (columnDelta != 0f)
			{
				UISprite uISprite = (UISprite)UnityEngine.Object.Instantiate(link);
				uISprite.transform.parent = linksLayer.transform;
				uISprite.color = color;
				uISprite.gameObject.SetActive(true);
				uISprite.transform.localScale = new Vector3(1f, 1f, 1f);
				// Same-row link. The Math.Sign term is +1 in both branches, so x = 130 +
				// leftColumn*260 + 100. For adjacent columns the width is 1*260-210 = 50, and y =
				// -(145 + row*310).
				if (rowDelta == 0f)
				{
					uISprite.height = 20;
					uISprite.width = (int)(Math.Abs(columnDelta) * 260f - 210f);
					uISprite.transform.localPosition = new Vector3(130f + ((!(sourceCell.x < destinationCell.x)) ? destinationCell : sourceCell).x * 260f - 5f + 105f * (float)Math.Sign((!(sourceCell.x < destinationCell.x)) ? (0f - columnDelta) : columnDelta), 0f - (155f + sourceCell.y * 310f - 10f));
				}
				else
				{
					uISprite.height = 20;
					uISprite.width = (int)(Math.Abs(columnDelta) * 260f - 100f);
					uISprite.transform.localPosition = new Vector3(130f + ((!(sourceCell.x < destinationCell.x)) ? (destinationCell.x * 260f - 10f) : (sourceCell.x * 260f - 10f + 110f)), 0f - (155f + sourceCell.y * 310f - 10f));
				}
			}
			// The vertical piece always runs in the destination column, from the source row
			// downward.
			if (rowDelta != 0f)
			{
				UISprite uISprite = (UISprite)UnityEngine.Object.Instantiate(link);
				uISprite.transform.parent = linksLayer.transform;
				uISprite.color = color;
				uISprite.gameObject.SetActive(true);
				uISprite.transform.localScale = new Vector3(1f, 1f, 1f);
				if (columnDelta == 0f)
				{
					// Straight-down link: one row apart gives height 310-260 = 50, placed below
					// the source cell.
					uISprite.height = (int)(rowDelta * 310f - 260f);
					uISprite.width = 20;
					uISprite.transform.localPosition = new Vector3(130f + destinationCell.x * 260f - 10f, 0f - (155f + sourceCell.y * 310f + 125f));
				}
				else
				{
					// For a corner, the vertical piece starts at the source row's line level, so
					// it meets the horizontal piece.
					uISprite.height = (int)(rowDelta * 310f - 125f);
					uISprite.width = 20;
					uISprite.transform.localPosition = new Vector3(130f + destinationCell.x * 260f - 10f, 0f - (155f + sourceCell.y * 310f - 10f));
				}
			}
		}
		scrollView.ResetPosition();
	}

	/// <summary>
	/// Fills the upgrade view for selectedResearch. This can be called again after a purchase,
	/// while selectedResearch points at an upgrade.
	/// </summary>
	public void SetUpgrades()
	{
		if (selectedResearch == null)
		{
			return;
		}
		DefaultUnit defaultUnit = Query.instance.GetDefaultUnit(selectedResearch.unitId);
		selectedUpgradeConfig = ResearchService.Instance.GetUpgradeConfig(defaultUnit.type, defaultUnit.tier);
		DrawUpgrades();
		if (defaultUnit.IsElite())
		{
			// The source renderer is rebuilt only when its prefab kind no longer matches the tank.
			// Clearing the container removes the previous one.
			if (sourceRenderer == null || sourceRenderer is ResearchTankRenderer)
			{
				sourceTankContainer.transform.ClearUIGridOrTable();
				sourceRenderer = NGUITools.AddChild(sourceTankContainer.gameObject, researchPremiumTankRenderer).GetComponent<ResearchTankBase>();
				sourceTankContainer.gameObject.BringForwardInParent(sourceRenderer.gameObject);
			}
			destRenderer1.gameObject.SetActive(false);
			destRenderer2.gameObject.SetActive(false);
			// Elite tanks have no follow-up tanks, so the connection layer gets a fully
			// transparent 828x540 texture.
			Texture2D texture2D = new Texture2D(828, 540);
			texture2D.DrawFilledRectangle(new Rect(0f, 0f, 828f, 540f), new Color32(0, 0, 0, 0));
			texture2D.Apply();
			SetLinksTexture(texture2D);
		}
		else
		{
			if (sourceRenderer == null || sourceRenderer is ResearchPremiumTankRenderer)
			{
				sourceTankContainer.transform.ClearUIGridOrTable();
				sourceRenderer = NGUITools.AddChild(sourceTankContainer.gameObject, researchTankRenderer).GetComponent<ResearchTankBase>();
				sourceTankContainer.gameObject.BringForwardInParent(sourceRenderer.gameObject);
			}
			List<int> linkDestinationsFromSource = ResearchService.Instance.GetLinkDestinationsFromSource(defaultUnit.id);
			destRenderer2.gameObject.SetActive(linkDestinationsFromSource.Count > 0);
			destRenderer1.gameObject.SetActive(linkDestinationsFromSource.Count > 1);
			if (linkDestinationsFromSource.Count > 0)
			{
				destRenderer2.SetData(Query.instance.GetDefaultUnit(linkDestinationsFromSource[0]), ResearchService.Instance.GetOrCreateResearch(linkDestinationsFromSource[0]), OnResearchClick);
			}
			if (linkDestinationsFromSource.Count > 1)
			{
				destRenderer1.SetData(Query.instance.GetDefaultUnit(linkDestinationsFromSource[1]), ResearchService.Instance.GetOrCreateResearch(linkDestinationsFromSource[1]), OnResearchClick);
			}
			DrawConnections(linkDestinationsFromSource);
		}
		// The source toggle is switched on only when the tank itself, not an upgrade, is the
		// current selection.
		sourceRenderer.GetComponent<UIToggle>().startsActive = true;
		sourceRenderer.SetData(defaultUnit, ResearchService.Instance.GetOrCreateResearch(defaultUnit.GetUnitId()), OnResearchClick);
		if (selectedResearch.upgradeId == 0)
		{
			sourceRenderer.GetComponent<UIToggle>().value = true;
		}
		// Refreshes stats and the bottom panel for whatever is selected, which may be an upgrade.
		OnResearchClick(selectedResearch);
	}

	/// <summary>
	/// Upgrade entry i drives slot i and research upgrade id i+1. Entries of type Undefined hide
	/// their slot.
	/// </summary>
	private void DrawUpgrades()
	{
		if (selectedUpgradeConfig != null)
		{
			int upgradeIndex = 0;
			using (List<DataHolder<UpgradeType, float>>.Enumerator enumerator = selectedUpgradeConfig.upgrades.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DataHolder<UpgradeType, float> current = enumerator.Current;
					if (current.Value1 == UpgradeType.Undefined)
					{
						upgradeRenderers[upgradeIndex].gameObject.SetActive(false);
					}
					else
					{
						upgradeRenderers[upgradeIndex].gameObject.SetActive(true);
						upgradeRenderers[upgradeIndex].SetData(ResearchService.Instance.GetOrCreateResearch(selectedResearch.unitId, upgradeIndex + 1), current, OnResearchClick);
					}
					upgradeIndex++;
				}
			}
		}
	}

	/// <summary>
	/// Draws the tank-to-upgrades-to-next-tank lines into a fresh transparent texture, coloured as
	/// researched only when selectedResearch is Researched.
	/// </summary>
	private void DrawConnections(List<int> nextTanks)
	{
		Texture2D texture2D = new Texture2D(828, 540);
		texture2D.DrawFilledRectangle(new Rect(0f, 0f, 828f, 540f), new Color32(0, 0, 0, 0));
		bool isResearched = ResearchService.Instance.GetState(selectedResearch) == ResearchState.Researched;
		if (nextTanks.Count > 0)
		{
			texture2D.DrawFilledRectangle(new Rect(0f, 260f, 50f, 20f), (!isResearched) ? notResearchedLineColor : researchedLineColor);
			texture2D.DrawFilledRectangle(new Rect(30f, 270f, 20f, 210f), (!isResearched) ? notResearchedLineColor : researchedLineColor);
			DrawLine(2, texture2D, isResearched, nextTanks[0]);
		}
		if (nextTanks.Count > 1)
		{
			texture2D.DrawFilledRectangle(new Rect(30f, 60f, 20f, 210f), (!isResearched) ? notResearchedLineColor : researchedLineColor);
			DrawLine(0, texture2D, isResearched, nextTanks[1]);
		}
		texture2D.Apply();
		SetLinksTexture(texture2D);
	}

	private void DrawLine(int line, Texture2D texture, bool isFirstUnlocked, int tankId)
	{
		// The colour is a chain: it stays green only while every research passed so far is not
		// None. Once one is None, the rest of the row is grey.
		ResearchState researchState = ((!isFirstUnlocked) ? ResearchState.None : ResearchState.Researched);
		Color32 color = ((researchState != ResearchState.None) ? researchedLineColor : notResearchedLineColor);
		texture.DrawFilledRectangle(new Rect(30f, 200 * line + 60, 58f, 20f), color);
		for (int i = 0; i < 4; i++)
		{
			if (selectedUpgradeConfig.upgrades[(2 - line) * 4 + i].Value1 != UpgradeType.Undefined)
			{
				if (researchState != ResearchState.None)
				{
					// For example, with a researched start: slot 0 Researched stays green and slot
					// 1 Available stays green. Slot 2 returns None and turns grey, and slot 3 is
					// never queried, so it stays grey.
					researchState = ResearchService.Instance.GetState(ResearchService.Instance.GetOrCreateResearch(selectedResearch.unitId, (2 - line) * 4 + i + 1));
					color = ((researchState != ResearchState.None) ? researchedLineColor : notResearchedLineColor);
				}
				// A defined slot gets a 32-pixel connector at its left edge, e.g. i=1 starts at x
				// = 228.
				texture.DrawFilledRectangle(new Rect(170 * i + 58, 200 * line + 60, 32f, 20f), color);
			}
			else
			{
				// An empty slot carries the line across its full 170 pixels. It breaks the chain
				// unless the state so far is Researched, so an Available upgrade before a gap
				// turns the rest grey.
				if (researchState != ResearchState.Researched)
				{
					researchState = ResearchState.None;
					color = notResearchedLineColor;
				}
				texture.DrawFilledRectangle(new Rect(170 * i + 58, 200 * line + 60, 170f, 20f), color);
			}
		}
		// The last 88 pixels, into the next tank, use that tank's own state and ignore the chain.
		researchState = ResearchService.Instance.GetState(ResearchService.Instance.GetOrCreateResearch(tankId));
		texture.DrawFilledRectangle(new Rect(738f, 200 * line + 60, 88f, 20f), (researchState != ResearchState.None) ? researchedLineColor : notResearchedLineColor);
	}

	/// <summary>
	/// Shared click handler for the source, follow-up and upgrade renderers. UpdateBottomPart must
	/// run after selectedResearch is set.
	/// </summary>
	private void OnResearchClick(UserResearch research)
	{
		selectedResearch = research;
		UpdateTankStats();
		UpdateBottomPart();
	}

	private void UpdateTankStats()
	{
		DefaultUnit defaultUnit = Query.instance.GetDefaultUnit(selectedResearch.unitId);
		// The tier label is looked up in the roman symbol table with the raw tier as the index.
		tierLabel.text = Heap.romanTierSymbols[defaultUnit.tier];
		typeLabel.text = defaultUnit.GetTankType();
		nameLabel.text = Localization.Get(defaultUnit.GetLocaleName());
		if (selectedResearch.upgradeId == 0)
		{
			// A clicked tank is compared against the tank picked from the tree, so a follow-up
			// tank shows its stats relative to the source tank.
			DefaultUnit source = Query.instance.GetDefaultUnit(selectedResearchSource.unitId);
			tankStats.SetTank(Query.instance.GetDefaultUnit(selectedResearch.unitId), source);
		}
		else
		{
			// An upgrade's type and value come from config entry upgradeId-1.
			DataHolder<UpgradeType, float> dataHolder = selectedUpgradeConfig.upgrades[selectedResearch.upgradeId - 1];
			tankStats.SetUpgrade(Query.instance.GetDefaultUnit(selectedResearch.unitId), selectedResearch.upgradeId, dataHolder.Value1, dataHolder.Value2, false);
		}
	}

	private void UpdateBottomPart()
	{
		// Order matters: UpdateResourceRequirements sets tankReqs, which UpdateActionPanel reads
		// through UpdateResearchProgress.
		UpdateResourceRequirements();
		UpdateActionPanel();
		UpdateStepInfo();
	}

	private void UpdateResourceRequirements()
	{
		ResearchState state = ResearchService.Instance.GetState(selectedResearch);
		// The requirement block is hidden only for an upgrade that is already researched.
		requirementsContainer.gameObject.SetActive(selectedResearch.upgradeId <= 0 || ResearchService.Instance.GetState(selectedResearch) != ResearchState.Researched);
		// The title is the speed-up title while researching. Otherwise it is the research title
		// for upgrades and the purchase title for tanks.
		researchRequirementsTitleLabel.text = Localization.Get((state != ResearchState.Researching) ? ((selectedResearch.upgradeId > 0) ? "researchMenu.researchTitle" : "researchMenu.purchaseTitle") : "researchMenu.speedUpTitle");
		tankReqs = EvolveService.Instance.GetRequirements(Query.instance.GetDefaultUnit(selectedResearch.unitId));
		upgradesGrid.transform.ClearUIGridOrTable();
		requestReqs = new List<Bonus>();
		Tanks.User currentUser = Query.instance.CurrentUser;
		if (selectedResearch.upgradeId == 0)
		{
			// A researched tank shows its shop price: money and parts when it has no gold price,
			// otherwise gold only.
			if (state == ResearchState.Researched)
			{
				DefaultUnit defaultUnit = Query.instance.GetDefaultUnit(selectedResearch.unitId);
				if (defaultUnit.gold == 0f)
				{
					AddRequirement(BonusType.Money, 0, (int)defaultUnit.money, currentUser.GetMoney());
					AddRequirement(BonusType.Parts, 0, defaultUnit.parts, currentUser.GetDetails());
				}
				else
				{
					AddRequirement(BonusType.Gold, 0, (int)defaultUnit.gold, (int)currentUser.gold);
				}
			}
			else if (state == ResearchState.Researching)
			{
				// A tank under research shows the gold price of finishing it now.
				AddRequirement(BonusType.Gold, 0, ResearchService.Instance.GetAccelerationPrice(selectedUpgradeConfig, selectedResearch), (int)currentUser.gold);
			}
			else
			{
				// An unresearched tank lists its research costs, leaving out Time. Types other
				// than money, gold, parts and items count as held 0.
				foreach (Bonus tankReq in tankReqs)
				{
					if (tankReq.type != BonusType.Time)
					{
						int hasAmount = 0;
						if (tankReq.type == BonusType.Money)
						{
							hasAmount = currentUser.GetMoney();
						}
						if (tankReq.type == BonusType.Gold)
						{
							hasAmount = (int)currentUser.gold;
						}
						if (tankReq.type == BonusType.Parts)
						{
							hasAmount = currentUser.GetDetails();
						}
						if (tankReq.type == BonusType.Item)
						{
							UserItem userItemByItemId = ItemService.Instance.GetUserItemByItemId(tankReq.item);
							hasAmount = userItemByItemId?.amount ?? 0;
						}
						AddRequirement(tankReq.type, tankReq.item, tankReq.num, hasAmount);
					}
				}
			}
		}
		else
		{
			// An upgrade costs the config's money plus a number of the component item that matches
			// this upgrade type.
			AddRequirement(BonusType.Money, 0, selectedUpgradeConfig.money, currentUser.GetMoney());
			int reqComponentId = ResearchService.Instance.GetReqComponentId(selectedUpgradeConfig.upgrades[selectedResearch.upgradeId - 1].Value1);
			UserItem userItemByItemId2 = ItemService.Instance.GetUserItemByItemId(reqComponentId);
			AddRequirement(BonusType.Item, reqComponentId, selectedUpgradeConfig.components, userItemByItemId2?.amount ?? 0);
		}
		upgradesGrid.Reposition();
	}

	/// <summary>
	/// Records a cost in requestReqs and adds a double-size cell for it. Only Item cells are
	/// enabled and open a hint with the captured id and held amount. The lack marker appears when
	/// the held amount is below the cost, e.g. 300 held against 500 needed.
	/// </summary>
	private void AddRequirement(BonusType type, int itemId, int reqAmount, int hasAmount)
	{
		requestReqs.Add(new Bonus
		{
			type = type,
			item = itemId,
			num = reqAmount
		});
		GameObject go = NGUITools.AddChild(upgradesGrid.gameObject, itemPrefab);
		go.GetComponent<ItemRenderer>().SetData(type, itemId, reqAmount, (type != BonusType.Item) ? null : (Action)delegate
		{
			ShowHint(go, itemId, hasAmount);
		});
		go.GetComponent<ItemRenderer>().SetEnabled(type == BonusType.Item);
		go.GetComponent<ItemRenderer>().SetSelectable(false);
		go.transform.localScale = new Vector3(2f, 2f, 2f);
		upgradesGrid.gameObject.BringForwardInParent(go);
		if (hasAmount < reqAmount)
		{
			go.GetComponent<ItemRenderer>().ShowLackItems(true);
		}
	}

	private void ShowHint(GameObject parent, int itemId, int amount)
	{
		ItemHint itemHint = ItemHint.Show(parent, itemId, amount);
		itemHint.rendererContainer.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
	}

	private void UpdateActionPanel()
	{
		ResearchState state = ResearchService.Instance.GetState(selectedResearch);
		// Buying is blocked only for an elite tank whose tier is above the user's tier.
		bool canBuy = true;
		if (selectedResearch.upgradeId == 0)
		{
			DefaultUnit defaultUnit = Query.instance.GetDefaultUnit(selectedResearch.unitId);
			if (defaultUnit.IsElite() && (int)Query.instance.CurrentUser.Tier < defaultUnit.tier)
			{
				canBuy = false;
			}
		}
		speedUpButton.gameObject.SetActive(state == ResearchState.Researching);
		// The research button shows for Available and also for None, and it stays enabled in both
		// cases.
		researchButton.gameObject.SetActive(state == ResearchState.Available || state == ResearchState.None);
		buyButton.gameObject.SetActive(state == ResearchState.Researched && selectedResearch.upgradeId == 0);
		hangarButton.gameObject.SetActive(state == ResearchState.Researched && selectedResearch.upgradeId > 0);
		researchButton.isEnabled = true;
		buyButton.isEnabled = canBuy;
		UpdateResearchProgress();
	}

	private void UpdateResearchProgress()
	{
		ResearchState state = ResearchService.Instance.GetState(selectedResearch);
		// The time left from ResearchService is divided by 1000 to give seconds.
		double secondsLeft = ResearchService.Instance.GetResearchTimeLeft(selectedResearch) / 1000.0;
		actionTitleLabel.color = ((state != ResearchState.Researching) ? new Color32(136, 162, 55, byte.MaxValue) : new Color32(254, 229, 169, byte.MaxValue));
		if (selectedResearch.upgradeId == 0)
		{
			// For a tank, the label shows time left while researching, the full research time when
			// Available, and otherwise the hangar use as units/slots.
			actionTitleLabel.text = ((state != ResearchState.Researching) ? ((state == ResearchState.Available) ? Utility.TimeUtility.FormatTimeShort((double)GetResearchTimeFromReqs(tankReqs)) : (Localization.Get("researchMenu.hangarSlots") + " " + Query.instance.GetHangar().Length + "/" + Query.instance.GetHangarSlots().Count)) : Utility.TimeUtility.FormatTimeShort(secondsLeft));
			// Progress is 1 - left/total. For example, a Time cost of 30 gives 1800 s, and 450 s
			// left gives 0.75.
			researchProgress.value = ((state != ResearchState.Researching) ? 0f : (1f - (float)secondsLeft / (float)GetResearchTimeFromReqs(tankReqs)));
		}
		else
		{
			researchProgress.value = 0f;
			actionTitleLabel.text = Localization.Get((state != ResearchState.Researched) ? "researchMenu.researchToUpgrade" : "researchMenu.visitHangar");
		}
	}

	/// <summary>
	/// A Time cost is in minutes: num 30 becomes 1800. A null list or a missing Time entry gives 0.
	/// </summary>
	private float GetResearchTimeFromReqs(List<Bonus> reqs)
	{
		if (reqs == null)
		{
			return 0f;
		}
		Bonus timeReq = reqs.Find((Bonus bonus) => bonus.type == BonusType.Time);
		return (timeReq != null) ? (timeReq.num * 60) : 0;
	}

	/// <summary>
	/// Sets the step icons: the big set marks an upgrade's research step, and the small set marks a
	/// tank's research and purchase steps.
	/// </summary>
	public void UpdateStepInfo()
	{
		ResearchState state = ResearchService.Instance.GetState(selectedResearch);
		bigResearchButtonActive.gameObject.SetActive(selectedResearch.upgradeId != 0 && state == ResearchState.Available);
		bigResearchButtonInactive.gameObject.SetActive(selectedResearch.upgradeId != 0 && state == ResearchState.None);
		bigResearchLockIcon.gameObject.SetActive(selectedResearch.upgradeId != 0 && state == ResearchState.None);
		smallResearchButtonActive.gameObject.SetActive(selectedResearch.upgradeId == 0 && (state == ResearchState.Available || state == ResearchState.Researching));
		smallResearchButtonInactive.gameObject.SetActive(selectedResearch.upgradeId == 0 && state != ResearchState.Available && state != ResearchState.Researching);
		smallResearchLockIcon.gameObject.SetActive(selectedResearch.upgradeId == 0 && state == ResearchState.None);
		smallPurchaseButtonActive.gameObject.SetActive(selectedResearch.upgradeId == 0 && state == ResearchState.Researched);
		smallPurchaseButtonInactive.gameObject.SetActive(selectedResearch.upgradeId == 0 && state != ResearchState.Researched);
		smallPurchaseLockIcon.gameObject.SetActive(selectedResearch.upgradeId == 0 && state != ResearchState.Researched);
	}

	public void OnBuyClick()
	{
		// Runs only after the confirm dialog. The check uses requestReqs, which hold the price for
		// a researched tank.
		Action purchaseAction = delegate
		{
			Tanks.User currentUser = Query.instance.CurrentUser;
			if (!EvolveService.Instance.HasRequirements(currentUser, requestReqs, false))
			{
				LackComponentsPopup.Show(currentUser, requestReqs);
			}
			else
			{
				// The wait overlay is hidden again by OnPurchaseTankSuccess or OnError.
				ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
				ResearchService.Instance.BuyTank(selectedResearch, null, OnPurchaseTankSuccess, OnError);
			}
		};
		DialogScreen.Show(Localization.Get("TANK_BUY_CONFIRM"), string.Empty, purchaseAction);
	}

	public void OnSetUpgradeClick()
	{
		MainScreen.instance.ShowHangar();
	}

	/// <summary>
	/// Used for research of both tanks and upgrades. The research is fetched again by unit and
	/// upgrade id before the request.
	/// </summary>
	public void OnBuyUpgradeClick()
	{
		Tanks.User currentUser = Query.instance.CurrentUser;
		if (!EvolveService.Instance.HasRequirements(Query.instance.CurrentUser, requestReqs, false))
		{
			LackComponentsPopup.Show(currentUser, requestReqs);
			return;
		}
		ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
		ResearchService.Instance.ResearchUnit(currentUser, ResearchService.Instance.GetOrCreateResearch(selectedResearch.unitId, selectedResearch.upgradeId), requestReqs, null, delegate
		{
			ActionScreen.Hide();
			// Researching a tank changes the tree's link colours and states, so the tree is
			// rebuilt; upgrades only refresh the upgrade view.
			if (selectedResearch.upgradeId == 0)
			{
				UpdateData();
			}
			SetUpgrades();
		}, OnError);
	}

	public void OnSpeedUpClick()
	{
		ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
		// On success, both the tree and the upgrade view are rebuilt so they show the finished
		// research.
		ResearchService.Instance.AccelerateResearch(selectedResearch, null, delegate
		{
			ActionScreen.Hide();
			UpdateData();
			SetUpgrades();
		}, OnError);
	}

	/// <summary>
	/// Destroys the texture this menu created earlier before taking the new one. Passing null
	/// releases the current texture.
	/// </summary>
	private void SetLinksTexture(Texture2D texture)
	{
		if (linksTexture != null)
		{
			UnityEngine.Object.Destroy(linksTexture);
		}
		linksTexture = texture;
		upgradeLinksLayer.mainTexture = texture;
	}

	public void OnDestroy()
	{
		// The layer drops its reference before the owned texture is destroyed.
		upgradeLinksLayer.mainTexture = null;
		SetLinksTexture(null);
	}

	public void SelectTank(UserResearch research)
	{
		selectedResearch = research;
		// Also sets the source tank, so later tank clicks compare against this one.
		selectedResearchSource = research;
		SwitchToUpgrades();
	}

	public void SwitchTab(UnitSide side)
	{
		selectedSide = side;
		UpdateData();
	}

	public void Update()
	{
		fxUpdateTime += Time.deltaTime;
		if (fxUpdateTime >= fxUpdateFrequency)
		{
			// Subtracting keeps the leftover time, so refreshes stay on a 0.5 s rhythm. Only tank
			// research has a live timer, so upgrades are skipped.
			fxUpdateTime -= fxUpdateFrequency;
			if (selectedResearch != null && selectedResearch.upgradeId == 0)
			{
				UpdateResearchProgress();
			}
		}
	}

	/// <summary>
	/// Puts all three side tabs into their unselected look before one tab is highlighted.
	/// </summary>
	private void ResetSelection()
	{
		allyLabel.color = new Color32(132, 136, 84, byte.MaxValue);
		allySelectedContainer.SetActive(false);
		allyNormalContainer.SetActive(true);
		ussrLabel.color = new Color32(132, 136, 84, byte.MaxValue);
		ussrSelectedContainer.SetActive(false);
		ussrNormalContainer.SetActive(true);
		germanyLabel.color = new Color32(132, 136, 84, byte.MaxValue);
		germanySelectedContainer.SetActive(false);
		germanyNormalContainer.SetActive(true);
	}

	public void OnAllyTabClick()
	{
		ResetSelection();
		allyLabel.color = new Color32(136, 162, 55, byte.MaxValue);
		allySelectedContainer.SetActive(true);
		SwitchTab(UnitSide.Allies);
	}

	public void OnUSSRTabClick()
	{
		ResetSelection();
		ussrLabel.color = new Color32(136, 162, 55, byte.MaxValue);
		ussrSelectedContainer.SetActive(true);
		SwitchTab(UnitSide.Ussr);
	}

	public void OnGermanyTabClick()
	{
		ResetSelection();
		germanyLabel.color = new Color32(136, 162, 55, byte.MaxValue);
		germanySelectedContainer.SetActive(true);
		SwitchTab(UnitSide.Germany);
	}

	public void SwitchToUpgrades()
	{
		// Going back runs SwitchToTanks. SetUpgrades needs selectedResearch set beforehand, or it
		// returns without drawing.
		UIUndoService.RegisterUndoAction(SwitchToTanks);
		tanksContainer.SetActive(false);
		upgradesContainer.SetActive(true);
		tabsContainer.SetActive(false);
		SetUpgrades();
	}

	public void SwitchToTanks()
	{
		// Clearing the selection stops the Update progress refresh while the tree is shown.
		selectedResearch = null;
		tanksContainer.SetActive(true);
		upgradesContainer.SetActive(false);
		tabsContainer.SetActive(true);
	}

	/// <summary>
	/// Hides the wait overlay on every failure, and shows a localized message only when a result
	/// was given.
	/// </summary>
	private void OnError(RequestResult result)
	{
		ActionScreen.Hide();
		if (result != null)
		{
			DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
		}
	}

	private void OnPurchaseTankSuccess(HangarUnit hangarUnit)
	{
		ActionScreen.Hide();
		ShopPurchaseComplete.ShowTank(hangarUnit, Localization.Get("purchaseComplete.labelTitle"));
		// The upgrade view is rebuilt after purchase, so the panel shows the tank's new state.
		SetUpgrades();
	}
}
