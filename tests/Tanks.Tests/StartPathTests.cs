using Tanks;
using Xunit;

namespace Tanks.Tests
{
    public class StartPathTests
    {
        // The server's stand-in, then the player from GamePreload: a new user is created and logged in, and the
        // lobby's main screen is shown.
        [Fact]
        public void NewUserReachesTheLobby()
        {
            using (GameRun run = GameRun.Lobby())
            {
                Assert.NotNull(MainScreen.instance);
                Assert.Contains("MainScreen", run.Host.Tree());
            }
        }

        // A request the server refuses reaches the onError the service was given, with the reply's code and text
        // (and not its onFail, which the caller left out).
        [Fact]
        public void RefusedRequestReachesTheCallersOnError()
        {
            using (GameRun run = GameRun.Lobby())
            {
                RequestResult refused = null;
                MarketService.Instance.BuyItemFromMarket(new UserMarket { slot = 99 }, 0, onError: r => refused = r);
                run.Run("wait 2");

                Assert.NotNull(refused);
                Assert.Equal(100, refused.Id);
                Assert.Equal("ERR", refused.ErrorKey);
            }
        }
    }
}
