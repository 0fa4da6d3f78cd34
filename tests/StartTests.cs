/*
 * Checks through a shared fixture that, after at least two seconds of splash, the game frame is
 * shown with the desk, GUI and each die registered and resting near the desk, and that the score
 * sums the dice faces.
 */
using System;
using System.Linq;
using Xunit;

namespace Dice3D.Tests
{
    /// <summary>
    /// xUnit runs classes in the same collection one after another, not in parallel.
    /// </summary>
    [Collection("game")]
    public class StartTests
    {
        readonly GameFixture fixture;
        public StartTests(GameFixture fixture) { this.fixture = fixture; }

        [Fact]
        public void SplashGivesWayToTheGameScreenWithTheDiceLyingOnTheDesk()
        {
            Assert.True(fixture.SplashShownFor >= TimeSpan.FromSeconds(2));
            Assert.True(fixture.AllAtRest());
            fixture.Do(g =>
            {
                Assert.Equal(EFrame.F_GAME, g.Data.GUI.frame);
                Assert.Contains(g.Data.Desk, g.Components.OfType<GameDesk>());
                Assert.Contains(g.Data.GUI, g.Components.OfType<GameGUI>());
                Assert.Equal((int)g.Data.NoDices, g.Data.Dices.Length);
                Assert.Equal(g.Data.Dices, g.Components.OfType<GameDice>());
                foreach (GameDice die in g.Data.Dices)
                {
                    Assert.InRange(die.BEPUEntity.Position.X, -360, 360);
                    Assert.InRange(die.BEPUEntity.Position.Y, -200, 200);
                    Assert.InRange(die.BEPUEntity.Position.Z, 0, 2 * g.Data.DiceSize);
                }
                // WinFaceIndex is zero-based, so indices 0 and 5 must give a score of 1 + 6 = 7.
                Assert.Equal(g.Data.Dices.Sum(d => d.WinFaceIndex + 1), g.Data.Score);
            });
        }
    }
}
