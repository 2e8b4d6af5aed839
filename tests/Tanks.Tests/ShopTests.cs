using System.Linq;
using Player;
using Tanks;
using UnityEngine;
using Xunit;

namespace Tanks.Tests
{
    // The shops, the items and the purchases from the lobby, by clicks, for a new user whose start (Start.shop.json)
    // gives a chest, three components and three special offers (shown at login by OfferManager).
    public class ShopTests
    {
        const string Items = "UI Root/ItemsMenu(Clone)";

        static int Amount(int itemId)
        {
            UserItem item = ItemService.Instance.GetUserItemByItemId(itemId);
            return item == null ? 0 : item.amount;
        }

        // The market's first offer bought for its price: the offer shows sold, the purchase is shown, and the
        // items menu lists the bought items.
        [Fact]
        public void MarketOfferIsBoughtAndShownInTheItemsMenu()
        {
            using (GameRun run = GameRun.Lobby("Start.shop.json"))
            {
                run.RunClean("click UI Root/MainMenu(Clone) OnBtnShopClick; wait 2");
                UserMarket offer = MarketService.Instance.GetCache<MarketService.Result>().items[0];
                User user = Query.instance.CurrentUser;
                float gold = user.gold;
                int money = user.GetMoney();
                int before = Amount(offer.itemId);

                run.RunClean("click UI Root/ComponentShop(Clone)/itemGrid/itemPrefab(Clone); wait 1; "
                    + "click UI Root/ShopPurchaseItemPopup(Clone) OnBuyClick; wait 2");
                Assert.True(offer.sold);
                Assert.NotNull(PlayerHost.Find("UI Root/ShopPurchaseComplete(Clone)"));
                Assert.Equal(gold - offer.gold, user.gold);
                Assert.Equal(money - offer.money, user.GetMoney());

                run.RunClean("click UI Root/ShopPurchaseComplete(Clone) OnBtnClickClose; click UI Root/MainMenu(Clone) OnBtnClickItems; wait 2");
                Assert.Equal(before + offer.count, Amount(offer.itemId));
                Assert.Contains(PlayerHost.Find(Items + "/itemsGrid").GetComponentsInChildren<UILabel>(),
                    l => l.name == "labelCount" && l.text == (before + offer.count).ToString());
            }
        }

        // The chest used: its reward (5 gold, 2 components) is granted and shown; then a component sold for its
        // price.
        [Fact]
        public void ChestIsUsedAndItsRewardShownThenAnItemIsSold()
        {
            using (GameRun run = GameRun.Lobby("Start.shop.json"))
            {
                float gold = Query.instance.CurrentUser.gold;
                run.RunClean("click UI Root/MainMenu(Clone) OnBtnClickItems; wait 2; click " + Items + "/itemsGrid/itemPrefab(Clone); "
                    + "click " + Items + " OnBtnClickUseItem; wait 2");
                Assert.Equal(0, Amount(2));
                Assert.Equal(gold + 5, Query.instance.CurrentUser.gold);
                Assert.Equal(5, Amount(1));
                Assert.NotNull(PlayerHost.Find("UI Root/ShopPurchaseComplete(Clone)/prefabContainer/ChestBonusesRenderer(Clone)"));

                // the price, 100, is lost past the money storage's limit, after a warning
                int money = Query.instance.CurrentUser.GetMoney();
                bool full = !Query.instance.CurrentUser.CanAddMoney(100);
                run.RunClean("click UI Root/ShopPurchaseComplete(Clone) OnBtnClickClose; click " + Items + "/itemsGrid/itemPrefab(Clone); "
                    + "click " + Items + " OnBtnClickSellItem" + (full ? "; click UI Root/FullStoragePopup(Clone) OnBtn1Click" : "") + "; wait 2");
                Assert.Equal(4, Amount(1));
                Assert.Equal(money + System.Math.Min(100, System.Math.Max(0, Query.instance.LimitMoney - money)), Query.instance.CurrentUser.GetMoney());
            }
        }

        // A gold offer goes to billing, which answers unpaid: no gold, nothing shown, the product kept for the
        // next store start. Then an offer bought for gold (its items in the bag) and seven days of VIP.
        [Fact]
        public void GoldOfferEndsUnpaidAndOfferAndVipAreBoughtForGold()
        {
            using (GameRun run = GameRun.Lobby("Start.shop.json"))
            {
                User user = Query.instance.CurrentUser;
                float gold = user.gold;
                run.RunClean("click UI Root/MainScreen/topMenu ShowBuyGold; wait 1; click UI Root/PurchaseMenu(Clone)/grid/slot000; wait 2");
                Assert.Equal(gold, user.gold);
                Assert.Null(PlayerHost.Find("UI Root/ShopPurchaseComplete(Clone)"));
                Assert.Equal(PaymentManager.GOLD_PACK_01, PlayerPrefs.GetString("LastProduct"));

                run.RunClean("click UI Root/PurchaseMenu(Clone) OnBtnClickClose; click UI Root/MainMenu(Clone) OnBtnClickBegginerPack; wait 1; click UI Root/OfferManager(Clone)/grid/offerPrefab(Clone) OnBtnClickBuy; wait 2");
                Assert.Equal(gold - 20, user.gold);
                Assert.Equal(2, Amount(2));
                Assert.Equal(2, Amount(3));
                Assert.DoesNotContain(Query.instance.userActions, a => a.name == "items_offer_01");

                run.RunClean("click UI Root/ShopPurchaseComplete(Clone) OnBtnClickClose; click UI Root/MainMenu(Clone) OnVipBtnClick; wait 1; "
                    + "click UI Root/VipPopup(Clone) OnSubscribe7DaysClick; wait 1; click UI Root/VipSubscriptionInfoPopup(Clone) OnBuyClick; wait 2");
                Assert.Equal(gold - 27, user.gold);
                Assert.True(user.VIPsubscription > Query.LocalTimeToServer(Query.GetTimeNow()) + 6.9 * 86400000);
                Assert.NotNull(PlayerHost.Find("UI Root/ActiveSubscriptionPopup(Clone)"));
            }
        }
    }
}
