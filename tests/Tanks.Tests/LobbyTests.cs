using System;
using System.Collections.Generic;
using Player;
using Tanks;
using UnityEngine;
using Xunit;

namespace Tanks.Tests
{
    // The lobby's popups as the player meets them: menus made by UIMenu.Create from blank prefabs (the player's
    // placeholders), kept one per type in PopupManager.
    public class LobbyTests : IDisposable
    {
        static bool placeholdersInstalled;
        readonly Func<string, Type, UnityEngine.Object> oldProvider = Resources.Provider;
        readonly string oldRoot = Resources.Root;
        readonly GameObject uiRoot;

        public LobbyTests()
        {
            Resources.Root = Program.FindResources();
            Resources.Provider = Placeholders.Provide;
            if (!placeholdersInstalled)
            {
                Placeholders.Install();
                placeholdersInstalled = true;
            }
            uiRoot = new GameObject("UI Root");
            uiRoot.AddComponent<UIRoot>();
        }

        public void Dispose()
        {
            PopupManager.CloseAll();
            Heap.popUpDialogShown = false;
            UnityEngine.Object.DestroyImmediate(uiRoot);
            PlayerLoop.Step(0.1f);
            Resources.Provider = oldProvider;
            Resources.Root = oldRoot;
        }

        static UIMenu Registered<T>()
        {
            UIMenu menu;
            return PopupManager.HasPopup(typeof(T), out menu) ? menu : null;
        }

        // A click on a daily-task keystone not yet reached opens its reward tooltip; a second click replaces it;
        // a click on the tooltip closes it and takes it out of PopupManager.
        [Fact]
        public void KeystoneTooltipOpensReplacesAndClosesOnClick()
        {
            PlayerHost player = new PlayerHost();
            GameObject keystoneObject = Placeholders.NewObject("keystone", uiRoot.transform);
            TodoKeystoneRenderer keystone = keystoneObject.AddComponent<TodoKeystoneRenderer>();
            keystone.SetData(new List<Bonus>(), 2, 50, 10, false);

            Assert.Equal("", player.Click("UI Root/keystone"));
            TodoTooltip first = Assert.IsType<TodoTooltip>(Registered<TodoTooltip>());
            Assert.Same(uiRoot.transform, first.transform.parent);
            Assert.Equal("todoPopup.takeReward", first.titleLabel.text);

            player.Click("UI Root/keystone");
            PlayerLoop.Step(0.1f);
            TodoTooltip second = Assert.IsType<TodoTooltip>(Registered<TodoTooltip>());
            Assert.True(first == null);
            Assert.NotSame(first, second);

            Assert.Equal("", player.Click("UI Root/" + second.name));
            Assert.Null(Registered<TodoTooltip>());
            PlayerLoop.Step(0.1f);
            Assert.True(second == null);
        }

        // The tooltip closes by itself after three seconds.
        [Fact]
        public void TooltipClosesItselfAfterThreeSeconds()
        {
            TodoTooltip tooltip = TodoTooltip.Show();
            tooltip.SetData(true, new List<Bonus>());
            Assert.Equal("todoPopup.rewardTaken", tooltip.titleLabel.text);
            for (int i = 0; i < 20; i++)
                PlayerLoop.Step(0.1f);
            Assert.Same(tooltip, Registered<TodoTooltip>());
            for (int i = 0; i < 15; i++)
                PlayerLoop.Step(0.1f);
            Assert.Null(Registered<TodoTooltip>());
            Assert.True(tooltip == null);
        }

        // One dialog per type: the newer one is registered, closing the older leaves it so; CloseAll closes every
        // registered popup once (onClose runs) and empties the list; a yes click runs the caller's callback.
        [Fact]
        public void DialogsOnePerTypeAndCloseAll()
        {
            DialogScreen older = DialogScreen.ShowInfo("older");
            int yes = 0, closed = 0;
            DialogScreen newer = DialogScreen.Show("text", "title", () => yes++);
            Assert.Same(newer, Registered<DialogScreen>());
            Assert.Equal("text", newer.textLabel.text);
            Assert.True(Heap.popUpDialogShown);

            older.Close();
            Assert.Same(newer, Registered<DialogScreen>());

            newer.onClose = () => closed++;
            PopupManager.CloseAll();
            Assert.Equal(1, closed);
            Assert.False(PopupManager.HasPopup());
            newer.Close();
            Assert.Equal(1, closed);
            PlayerLoop.Step(0.1f);
            Assert.True(older == null && newer == null);

            // the yes button as the prefab wires it, clicked as the player clicks
            DialogScreen dialog = DialogScreen.Show("buy?", "", () => yes++);
            dialog.yesButtonDefaultContainer.AddComponent<UIButton>().onClick.Add(new EventDelegate(dialog, "OnYesButton"));
            Assert.Equal("", new PlayerHost().Click("UI Root/" + dialog.name + "/yesButtonDefaultContainer"));
            Assert.Equal(1, yes);
            Assert.False(Heap.popUpDialogShown);
            Assert.Null(Registered<DialogScreen>());
        }
    }
}
