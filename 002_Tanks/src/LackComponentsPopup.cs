/// <summary>
/// Shows a popup that lists how far the user falls short of each requirement in a list, one scaled
/// item row per shortfall. Show creates the popup from a prefab and passes SetData to Init as a
/// callback. SetData compares each item, gold or money requirement with what the user has, and
/// calls AddItem with the missing amount. SetData also notes whether gold was short, so that
/// OnOkClick can close the popup and open the purchase menu.
/// </summary>
public class LackComponentsPopup : UIMenu {
    public UIGrid itemGrid;

    public UnityEngine.GameObject itemPrefab;

    private bool lackGold;

    public LackComponentsPopup() {
    }

    public static void Show(Tanks.User user, System.Collections.Generic.List<Tanks.Bonus> reqs) {
        UnityEngine.GameObject go = UIMenu.Create<UIRoot, LackComponentsPopup>("GUI/popups/research/LackComponentsPopup", new System.Nullable<UnityEngine.Vector4>(UnityEngine.Vector4.zero), true);
        LackComponentsPopup lackComponentsPopup = go.GetComponent<LackComponentsPopup>();
        // SetData runs only when Init invokes this callback, so the grid stays empty until then.
        lackComponentsPopup.Init(() => lackComponentsPopup.SetData(user, reqs));
    }

    private void SetData(Tanks.User user, System.Collections.Generic.List<Tanks.Bonus> reqs) {
        // Reset so a gold shortage counts only for this list of requirements.
        this.lackGold = false;
        foreach (Tanks.Bonus req in reqs) {
            switch (req.type) {
                case Tanks.BonusType.Item: {
                        // An item the user does not own counts as zero owned. For example, needing
                        // 5 while owning 2 adds a row of 3.
                        if (ItemService.Instance.GetUserItemByItemId(req.item) == null || ItemService.Instance.GetUserItemByItemId(req.item).amount < req.num)  {
                            UserItem userItem = ItemService.Instance.GetUserItemByItemId(req.item);
                            this.AddItem(req, (userItem != null ? req.num - userItem.amount : req.num));
                        }
                        break;
                    }
                // Requirements of other bonus types match no case and add no row.
                case Tanks.BonusType.Gold: {
                        if (user.gold < req.num) {
                            this.lackGold = true;
                            // Gold is cast to int before subtracting, so needing 100 with 40.5
                            // gold shows 60.
                            this.AddItem(req, req.num - (int)user.gold);
                        }
                        break;
                    }
                case Tanks.BonusType.Money: {
                        if (user.GetMoney() < req.num) {
                            this.AddItem(req, req.num - user.GetMoney());
                        }
                        break;
                    }
            }
        }
    }

    private void AddItem(Tanks.Bonus requirement, int delta) {
        UnityEngine.GameObject itemGo = NGUITools.AddChild(this.itemGrid.gameObject, this.itemPrefab);
        itemGo.GetComponent<ItemRenderer>().SetData(requirement.type, requirement.item, delta, null);
        itemGo.GetComponent<ItemRenderer>().ShowLackItems(true);
        itemGo.transform.localScale = new UnityEngine.Vector3(2f, 2f, 2f);
        // Each new row is brought forward within the grid.
        NGUIToolsExt.BringForwardInParent(this.itemGrid.gameObject, itemGo);
    }

    public void OnOkClick() {
        this.Close();
        // Only a gold shortage opens the purchase menu; item and money shortfalls just close the
        // popup.
        if (this.lackGold) {
            PurchaseMenu.Show(true, null);
        }
    }
}
