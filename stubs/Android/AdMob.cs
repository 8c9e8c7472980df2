// Stand-in for the AdMob ad network (see README): no rewarded ad ever loads, except where a test's own call says so.
using Godot;

namespace Android
{
    public class AdMob : Node
    {
        public delegate void RewardedHandler(string itemId, string currency, int amount);

        public delegate void RewardVideoLoadedHandler();

        public event RewardedHandler Rewarded;

        public event RewardVideoLoadedHandler RewardVideoLoaded;

        private bool _loaded;
        private int _testAmount;

        public bool IsRewardedVideoLoaded() => _loaded;

        // There is no ad network here: asking for an ad loads none.
        public void LoadRewardedVideo() { }

        // Shows the loaded ad; the viewer is rewarded for it with the item asked for.
        public void ShowRewardedVideo(string itemId)
        {
            if (!_loaded) return;
            _loaded = false;
            Rewarded?.Invoke(itemId, "reward", _testAmount);
        }

        // For tests only: a rewarded ad that loads, to test the game's reward handlers.
        public void LoadTestRewardedVideo(int amount = 1)
        {
            _loaded = true;
            _testAmount = amount;
            RewardVideoLoaded?.Invoke();
        }
    }
}
