using System.Collections.Generic;
using System.Linq;
using Tanks;
using UnityEngine;

/// <summary>
/// меню выбора висилок из библиотеки на сервере
/// </summary>
public class SelectPowerUpMenu : UIMenu
{
	const int ITEMS_PER_LINE = 5;

	const int ITEMS_PER_PAGE = 10;


	public GameObject powerUpItemPrefab;

	public GameObject noSuppliesContainer;

	public UIScrollView uiScrollView;

	public UIGrid uiGrid;
	
	public UIGrid uiGridSelectedItems;

	/// <summary>
	/// Описание выбранного предмета
	/// </summary>
	public UILabel labelDescription;

    public UIScrollView uiScrollViewDescription;

    public UIScrollBar uiScrollBarDescription;

	public UIButton buttonLeftArrow;

	public UIButton buttonRightArrow;
	
	/// <summary>
	/// Action на закрытие окна выбора висилок
	/// </summary>
	System.Action onClose;
	/// <summary>
	/// Количество доступных для экипировки слотов висилок
	/// </summary>
	int availableSlotsCount = 0;

	private void Awake() {
		uiGrid.GetComponent<UICenterOnChildExt>().onIndexUpdate += OnIndexUpdateInItemTable;
	}

	/// <summary>
	/// выставляет предметы в UI
	/// </summary>
	public static void Show(System.Action onClose = null)
	{
		GameObject go = Create<UIRoot, SelectPowerUpMenu>("GUI/popups/powerUps/SelectPowerUpMenu", Vector4.zero, true);
		SelectPowerUpMenu instance = go.GetComponent<SelectPowerUpMenu> ();
		instance.onClose = onClose;
		instance.Init (instance.SetData);
	}

	public void OnBtnClickOk()
	{
		Debug.Log("OnBtnClickOk!");

		ProcessAction(onClose);
		Close();
	}

	public void OnBtnClickBuySuplies()
	{
		Debug.Log("OnBtnClickBuySuplies!");
		MainScreen.instance.ShowPowerUpShop();
		Close ();
	}

	private void SetData() {
		availableSlotsCount = Mathf.Min(3, Query.instance.CurrentUser.powerSlots);

		// get all power ups
		Dictionary<int, UserItem> userPowerUps = ItemService.Instance.ListUserUserItemsByType((userItem, itemParameters) =>
		{
			return itemParameters.type == UserItem.Type.PowerUp;
		}) ?? new Dictionary<int, UserItem>();

		noSuppliesContainer.SetActive(userPowerUps.Count == 0);

		uiGrid.maxPerLine = userPowerUps.Count <= ITEMS_PER_PAGE ? ITEMS_PER_LINE : (int)Mathf.Max(Mathf.Ceil(userPowerUps.Count / 2.0f), 1);
		foreach (var pair in userPowerUps) {
			UserItem userPowerUp = pair.Value;
			GameObject newPowerUpItem = NGUITools.AddChild(uiGrid.gameObject, powerUpItemPrefab);
			SelectedPowerUpSlot powerUpSlot = newPowerUpItem.GetComponent<SelectedPowerUpSlot>();
			powerUpSlot.SetData(userPowerUp);

			UIButton btn = newPowerUpItem.GetComponent<UIButton>();
			btn.onClick = new List<EventDelegate> { new EventDelegate(delegate {
					SelectPowerUp(powerUpSlot, userPowerUp);
				}) };

			TutorialElement powerUpIdStockItem = newPowerUpItem.AddComponent<TutorialElement>();
			powerUpIdStockItem.id = "powerUp_" + userPowerUp.id;
		}

		uiGrid.onReposition = delegate {
			uiScrollView.ResetPosition();
		};
		uiGrid.Reposition();
		OnIndexUpdateInItemTable(2, uiGrid.maxPerLine);

		AddEmptyAndLockedSlots();
		AddAlreadySelectedPowerUps();
	}

	/// <summary>
	/// Пользователю нажал на предмет из списка предметов на сервере
	/// </summary>
	private void SelectPowerUp(SelectedPowerUpSlot selectedPowerUpSlot, UserItem userPowerUp)
	{
		int powerUpId = ItemService.Instance.GetItemCustomIdByUserItem(userPowerUp);
		var powerUp = Query.instance.GetPowerUp(powerUpId);
		//установить описание для предмета
		ItemParameters itemParameters = null;
		ItemService.Instance.GetItemParametersByItemId(userPowerUp.itemId, out itemParameters);
		labelDescription.text = string.Format("{0}\n{1}", Localization.Get("item.title." + itemParameters.itemConfig.name), PowerUpPresentation.Get(powerUp.type).GetDescription(powerUp));
        uiScrollViewDescription.ResetPosition();

		if (Heap.selectedPowerUps.Contains(userPowerUp))
		{
			DeselectPowerUp(selectedPowerUpSlot, null, userPowerUp);
			return;
		}
		if (Heap.selectedPowerUps.Count >= availableSlotsCount) return;
		
		//установить что предмет выбран из списка предметов на сервере
		selectedPowerUpSlot.SetSelected(true);
		//получить первый пустой слот из возможных для экипировки
		Transform emptySlotForPowerUp = GetEmptySlot();
		SelectedPowerUpSlot deselectPowerUpSlot = emptySlotForPowerUp.GetComponent<SelectedPowerUpSlot>();
		deselectPowerUpSlot.SetData(userPowerUp);

		UIButton deselectButton = emptySlotForPowerUp.GetComponent<UIButton>();
		deselectButton.onClick = new List<EventDelegate> { new EventDelegate(delegate {
				DeselectPowerUp(selectedPowerUpSlot, deselectPowerUpSlot, userPowerUp);
			}) };
		
		//добавить предмет в список выбраных предметов
		Heap.selectedPowerUps.Add(userPowerUp);
	}

	/// <summary>
	/// Пользователь нажал на слот выбранного предмета или на елемент в гриде выбраных предметов
	/// </summary>
	/// <param name="selectedPowerUpSlot">The selected power up item.</param>
	/// <param name="userPowerUp">The user hangar item.</param>
	private void DeselectPowerUp(SelectedPowerUpSlot selectedPowerUpSlot, SelectedPowerUpSlot deselectedPowerUpSlot, UserItem userPowerUp)
	{
		Debug.Log("DeselectPowerUp");

		Heap.selectedPowerUps.Remove(userPowerUp);

		//убрать выделение у предмета в списке предметов
		selectedPowerUpSlot.SetSelected(false);

		labelDescription.text = Localization.Get("powerUpDescription.empty");
        uiScrollViewDescription.ResetPosition();

		//получить описание висилки по ее id
		int itemCustomId = ItemService.Instance.GetItemCustomIdByUserItem(userPowerUp);
		var powerUp = Query.instance.GetPowerUp(itemCustomId);
		
		if (deselectedPowerUpSlot != null)
		{
			//очистить предмет в слоте выбранного предмета
			deselectedPowerUpSlot.powerUp = null;
			deselectedPowerUpSlot.ShowEmptySlot();
			//очистка не перезаписываемых событий слота выбраного предмета 
			deselectedPowerUpSlot.GetComponent<UIButton>().onClick.Clear();
		}
		else
		{
			foreach (Transform slot in uiGridSelectedItems.GetChildList())
			{
				SelectedPowerUpSlot powerUpSlot = slot.GetComponent<SelectedPowerUpSlot>();
				//проверить если в выбраном предмете есть искомый предмет, то очистить его
				if (powerUp == powerUpSlot.powerUp)
				{
					//очистить слот выбранного предмета
					powerUpSlot.powerUp = null;
					powerUpSlot.ShowEmptySlot();
					//очистка не перезаписываемых событий слота выбраного предмета 
					slot.GetComponent<UIButton>().onClick.Clear();
					break;
				}
			}
		}
		uiGridSelectedItems.Reposition();
	}

	/// <summary>
	/// Генерит слоты для выбранных предметов
	/// </summary>
	private void AddAlreadySelectedPowerUps()
	{
		bool isFirstSelectedPowerUp = false;

		for (int i = 0; i < Heap.selectedPowerUps.Count; i++)
		{
			UserItem hangarPowerUp = Heap.selectedPowerUps[i];
			if (hangarPowerUp.amount <= 0)
			{
				continue;
			}
			//получить игровой предмет по Id
			SelectedPowerUpSlot selectedPowerUpSlot = null;
			for (int j = 0; j < uiGrid.transform.childCount; j++)
			{
				int itemCustomId = ItemService.Instance.GetItemCustomIdByUserItem(hangarPowerUp);
				var powerUp = Query.instance.GetPowerUp(itemCustomId);
				if (uiGrid.transform.GetChild(j).GetComponent<SelectedPowerUpSlot>().powerUp == powerUp)
				{
					selectedPowerUpSlot = uiGrid.transform.GetChild(j).GetComponent<SelectedPowerUpSlot>();
					//установить что предмет выбран из списка предметов на сервере
					selectedPowerUpSlot.SetSelected(true);
					break;
				}
			}

			//получить пустой слот
			Transform emptySlotForPowerUp = uiGridSelectedItems.GetChild(i);
			SelectedPowerUpSlot deselectedPowerUpSlot = emptySlotForPowerUp.GetComponent<SelectedPowerUpSlot>();
			
			deselectedPowerUpSlot.SetData(hangarPowerUp);
			
			UIButton deselectButton = emptySlotForPowerUp.GetComponent<UIButton>();
			deselectButton.onClick = new List<EventDelegate> { new EventDelegate(delegate {
					DeselectPowerUp(selectedPowerUpSlot, deselectedPowerUpSlot, hangarPowerUp);
				}) };

			//по умолчанию показываем описание для первого предмета
			if (!isFirstSelectedPowerUp)
			{
				isFirstSelectedPowerUp = true;
				//установить описание для предмета
				ItemParameters itemParameters = null;
				ItemService.Instance.GetItemParametersByItemId(hangarPowerUp.itemId, out itemParameters);
				var powerUp = Query.instance.GetPowerUp(itemParameters.itemConfig.customId);
				labelDescription.text = string.Format("{0}\n{1}", Localization.Get("item.title." + itemParameters.itemConfig.name), PowerUpPresentation.Get(powerUp.type).GetDescription(powerUp));
                uiScrollViewDescription.ResetPosition();
			}
		}
		uiGridSelectedItems.Reposition();

		//если нет выбранных предметов, то установить описание по умолчанию
		if (!isFirstSelectedPowerUp)
		{
			labelDescription.text = Localization.Get("powerUpDescription.empty");
            uiScrollViewDescription.ResetPosition();
		}
	}

	/// <summary>
	/// Генерит пустые и заблокированные слоты для выбранных предметов
	/// </summary>
	private void AddEmptyAndLockedSlots()
	{
		for (int i = 1; i <= 3; i++)
		{
			//добавление нового елемента в грид выбранных предметов
			GameObject newPowerUpItem = NGUITools.AddChild(uiGridSelectedItems.gameObject, powerUpItemPrefab);
			newPowerUpItem.name = string.Format("powerUpEmptySlot{0:000}", i);
			TutorialElement powerUpSlotStock = newPowerUpItem.AddComponent<TutorialElement>();
			powerUpSlotStock.id = newPowerUpItem.name;

			SelectedPowerUpSlot powerUpSlot = newPowerUpItem.GetComponent<SelectedPowerUpSlot>();
			if (i > availableSlotsCount)
			{
				powerUpSlot.ShowLockedSlot();
				UIButton lockedSlotButton = newPowerUpItem.GetComponent<UIButton>();
				lockedSlotButton.onClick = new List<EventDelegate> { new EventDelegate(delegate{
						Query.instance.ConfirmBuyPowerUpUnlockSlot(() => { 
                            UIUtility.ClearUIGridOrTable(uiGridSelectedItems.transform);
							availableSlotsCount = Mathf.Min(3, Query.instance.CurrentUser.powerSlots);
							AddEmptyAndLockedSlots();
							AddAlreadySelectedPowerUps();
                        });
					}) };
			}
			else
			{
				powerUpSlot.ShowEmptySlot();
			}
		}
		uiGridSelectedItems.Reposition();
	}
	
	/// <summary>
	/// возвращает первый найденный пустой слот для предмета
	/// </summary>
	private Transform GetEmptySlot()
	{
		foreach (Transform slot in uiGridSelectedItems.GetChildList())
		{
			if (slot.GetComponent<SelectedPowerUpSlot>().powerUp == null)
			{
				return slot;
			}
		}
		return null;
	}
	
	/// <summary>
	/// обновление списка предметов в случае сдвига грида
	/// </summary>
	private void OnIndexUpdateInItemTable(int index, int size) 
	{
		UICenterOnChildExt centerOnChild = uiGrid.GetComponent<UICenterOnChildExt>();
		int max = size - 1 - centerOnChild.rightConstraint; 
		buttonLeftArrow.isEnabled = index > centerOnChild.leftConstraint;
		buttonRightArrow.isEnabled = index < max && max > 1;
	}
}
