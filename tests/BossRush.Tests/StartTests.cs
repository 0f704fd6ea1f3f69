using BossRushWin32;
using GameLib;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BossRush.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTitleAndEnterJoinsAsKeyboardPlayer()
        {
            GameHarness.Start();
            Assert.IsType<SMenuWaitForInput>(GameHarness.Top);
            GameHarness.Press(Keys.Enter);
            GameHarness.StepUntil(() => GameHarness.Top is SMenuTop);
        }
    }
}
