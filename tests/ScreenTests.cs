/*
 * Tests that tap fixed screen points to drive the game's frames. They open each screen and come
 * back, step through the players, keep the player and dice counts within the menu's limits, switch
 * holding and the sensor, clear scores and statistics, rank players on the scores screen, read the
 * statistics text, open the store in trial mode, stop throws past the trial limit, and save and
 * load the game data.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace Dice3D.Tests
{
    [Collection("game")]
    public class ScreenTests
    {
        // The centres of the areas that the frames set in FrameInit.
        static readonly Vector2 MenuButton = new Vector2(66, 29), ScoresButton = new Vector2(143, 29),
            StatisticsButton = new Vector2(239, 29), InfoButton = new Vector2(773, 29),
            PreviousPlayer = new Vector2(26, 450), NextPlayer = new Vector2(130, 450), AddScore = new Vector2(263, 450);
        /// <summary>
        /// The menu's controls come in pairs at the same height: minus and plus, no and yes, off
        /// and on.
        /// </summary>
        static readonly Vector2 PlayersMinus = new Vector2(557, 140), PlayersPlus = new Vector2(591, 140),
            DiceMinus = new Vector2(557, 179), DicePlus = new Vector2(591, 179), LockNo = new Vector2(557, 219),
            LockYes = new Vector2(591, 219), SensorOff = new Vector2(557, 259), SensorOn = new Vector2(591, 259),
            ClearScores = new Vector2(280, 305), ClearStatistics = new Vector2(298, 341), MenuOk = new Vector2(591, 369);
        /// <summary>
        /// The back buttons of the scores, statistics and info screens, and the store button that
        /// sits beside the info screen's back button.
        /// </summary>
        static readonly Vector2 ScoresBack = new Vector2(650, 358), StatisticsBack = new Vector2(591, 394),
            InfoBack = new Vector2(592, 405), InfoStore = new Vector2(544, 405);

        readonly GameFixture fixture;

        public ScreenTests(GameFixture fixture)
        {
            this.fixture = fixture;
            fixture.Ready();
        }

        /// <summary>
        /// The loops read the player count again after each tap, so they reach the count from any
        /// starting count within the menu's limits of 1 to 6.
        /// </summary>
        void Players(int count)
        {
            fixture.Tap(MenuButton);
            while (fixture.Do(g => g.Data.NoPlayers) > count) fixture.Tap(PlayersMinus);
            while (fixture.Do(g => g.Data.NoPlayers) < count) fixture.Tap(PlayersPlus);
            fixture.Tap(MenuOk);
        }

        [Fact]
        public void TheGameScreenButtonsOpenEachScreenAndItsBackButtonReturns()
        {
            // Each entry gives a button on the game screen, the frame it must open and the button
            // on that frame that must return to the game screen.
            foreach (var (button, frame, back) in new[] {
                (MenuButton, EFrame.F_MENU, MenuOk), (ScoresButton, EFrame.F_SCORES, ScoresBack),
                (StatisticsButton, EFrame.F_STATISTICS, StatisticsBack), (InfoButton, EFrame.F_INFO, InfoBack) })
            {
                fixture.Tap(button);
                Assert.Equal(frame, fixture.Do(g => g.Data.GUI.frame));
                fixture.Tap(back);
                Assert.Equal(EFrame.F_GAME, fixture.Do(g => g.Data.GUI.frame));
            }
        }

        [Fact]
        public void PlayersWrapAroundAndAddTakesTheCurrentScore()
        {
            Players(3);
            fixture.Do(g => g.Data.ClearPLayersScores());

            // With three players, Previous is expected to give player 2, the last one, and Next
            // from there player 0, so the list wraps around at both ends.
            fixture.Tap(PreviousPlayer);
            Assert.Equal(2u, fixture.Do(g => g.Data.CurrentPLayer));
            fixture.Tap(NextPlayer);
            Assert.Equal(0u, fixture.Do(g => g.Data.CurrentPLayer));
            fixture.Tap(NextPlayer);
            uint score = fixture.Do(g => g.Data.Score);
            // Next has moved play to player 1. Add must give that player the current score and
            // count one throw, and must leave the other players untouched.
            fixture.Tap(AddScore);

            fixture.Do(g =>
            {
                Assert.Equal(score, g.Data.Players[1].Score);
                Assert.Equal(1u, g.Data.Players[1].NoThrows);
                Assert.Equal(0u, g.Data.Players[0].Score + g.Data.Players[2].Score);
            });
        }

        [Fact]
        public void TheMenuChangesPlayersAndDiceWithinOneToSix()
        {
            fixture.Tap(MenuButton);
            // Six taps reach the limit from any start, and the taps past it must leave the count
            // at 1 or 6.
            for (int i = 0; i < 6; i++) fixture.Tap(PlayersMinus);
            Assert.Equal(1u, fixture.Do(g => g.Data.NoPlayers));
            for (int i = 0; i < 6; i++) fixture.Tap(PlayersPlus);
            Assert.Equal(6u, fixture.Do(g => g.Data.NoPlayers));
            for (int i = 0; i < 6; i++) fixture.Tap(DicePlus);
            Assert.Equal(6u, fixture.Do(g => g.Data.NoDices));
            for (int i = 0; i < 6; i++) fixture.Tap(DiceMinus);
            Assert.Equal(1u, fixture.Do(g => g.Data.NoDices));
            // From one die, two taps on plus give the three dice checked below.
            fixture.Tap(DicePlus);
            fixture.Tap(DicePlus);
            fixture.Tap(MenuOk);

            Assert.True(fixture.AllAtRest());
            fixture.Do(g =>
            {
                Assert.Equal(3, g.Data.Dices.Length);
                // The dice in the game's components must be exactly the game data's dice, in the
                // same order.
                Assert.Equal(g.Data.Dices, g.Components.OfType<GameDice>());
                // Three dice are 90 wide: the lowest lies on the table, 0.5 thick, at half its width.
                Assert.Equal(45.5f, g.Data.Dices.Min(d => d.BEPUEntity.Position.Z), 1f);
            });
        }

        [Fact]
        public void TheMenuSwitchesLockAndSensorAndClearsScoresAndStatistics()
        {
            GameDice die = fixture.TopDie();
            fixture.Tap(fixture.OnScreen(die));
            Assert.True(die.IsLocked);
            // Nonzero values, so that the clears below can be seen.
            fixture.Do(g => { g.Data.Players[0].Score = 12; g.Data.NoThrows = 5; g.Data.Frequences[2] = 5; });

            fixture.Tap(MenuButton);
            fixture.Tap(LockNo);
            fixture.Tap(SensorOff);
            fixture.Tap(ClearScores);
            fixture.Tap(ClearStatistics);
            fixture.Tap(MenuOk);

            fixture.Do(g =>
            {
                Assert.False(g.Data.CanLock);
                Assert.False(die.IsLocked);
                Assert.False(g.Data.AccelerometerEnabled);
                Assert.All(g.Data.Players, p => Assert.Equal(0u, p.Score));
                Assert.Equal(0u, g.Data.NoThrows);
                Assert.All(g.Data.Frequences, f => Assert.Equal(0, f));
            });
            // With holding switched off, a tap must leave the die free.
            fixture.Tap(fixture.OnScreen(die));
            Assert.False(die.IsLocked);
            // With the sensor off, a full tilt must push nothing.
            fixture.Do(g => g.Data.GameAccelerometer.Raise(0, 1, -1));
            fixture.Frames(10);
            Assert.False(fixture.Do(GameFixture.Moving));

            fixture.Tap(MenuButton);
            fixture.Tap(LockYes);
            fixture.Tap(SensorOn);
            fixture.Tap(MenuOk);
            // Holding and the sensor are back on, so the same tap holds the die again.
            fixture.Tap(fixture.OnScreen(die));
            Assert.True(die.IsLocked);
            Assert.True(fixture.Do(g => g.Data.AccelerometerEnabled));
        }

        static string[] Ranks(MainGame g)
        {
            // Reflection reads the GUI's private frames array, takes the scores frame at its
            // EFrame index, and then reads that frame's private orderString.
            object frames = typeof(GameGUI).GetField("frames", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g.Data.GUI);
            object scoreFrame = ((Frame[])frames)[(int)EFrame.F_SCORES];
            string order = (string)typeof(ScoreFrame).GetField("orderString", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scoreFrame);
            // The first line is skipped, and blank lines are dropped after trimming. The lines
            // left are compared with one rank for each player, in player order.
            return order.Split('\n').Skip(1).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
        }

        [Fact]
        public void TheScoresScreenRanksEachPlayerWithTiesSharingARank()
        {
            Players(3);
            fixture.Tap(ScoresButton);
            // Tied players share the better rank, and the rank after them skips ahead. For
            // example, scores 30, 50 and 50 give ranks 3, 1 and 1, and no player ranks 2.
            foreach (var (scores, ranks) in new[] {
                (new uint[] { 10, 30, 20 }, new[] { "3", "1", "2" }),
                (new uint[] { 30, 50, 50 }, new[] { "3", "1", "1" }),
                (new uint[] { 50, 50, 30 }, new[] { "1", "1", "3" }) })
            {
                fixture.Do(g => { for (int i = 0; i < 3; i++) g.Data.Players[i].Score = scores[i]; });
                // Two frames pass so the scores screen can rebuild its text from the new scores
                // before it is read.
                fixture.Frames(2);
                Assert.Equal(ranks, fixture.Do(Ranks));
            }
            fixture.Tap(ScoresBack);
            Assert.Equal(EFrame.F_GAME, fixture.Do(g => g.Data.GUI.frame));
        }

        [Fact]
        public void TheStatisticsScreenShowsThrowsFacesAndPlayers()
        {
            // Frequences[5] is shown as face 6, since faces count from 1 on screen.
            fixture.Do(g => { g.Data.NoThrows = 4; g.Data.Frequences[5] = 3; });
            fixture.Tap(StatisticsButton);
            string shown = fixture.Do(g => g.Data.ToString());
            Assert.Contains("Number of Throws: 4", shown);
            Assert.Contains("Face 6: 3x", shown);
            Assert.Contains("Number of Players: " + fixture.Do(g => g.Data.NoPlayers), shown);
            // The current player is shown counting from 1.
            Assert.Contains("Current Player: " + fixture.Do(g => g.Data.CurrentPLayer + 1), shown);
        }

        [Fact]
        public void InTrialTheInfoScreenOpensTheStore()
        {
            fixture.Tap(InfoButton);
            string output = fixture.Console(() => fixture.Tap(InfoStore), "store page");
            Assert.Contains("store page", output);
            Assert.Equal(EFrame.F_INFO, fixture.Do(g => g.Data.GUI.frame));
        }

        [Fact]
        public void PastThirtyTrialThrowsFlicksStopAndThePurchasePromptOpensTheStoreOnce()
        {
            // At 30 trial throws, one more flick still throws the dice, counts the 31st throw and
            // shows the purchase prompt.
            fixture.Do(g => g.Data.NoThrowsTrial = 30);
            fixture.Flick();
            Assert.True(fixture.Do(GameFixture.Moving));
            Assert.True(fixture.WaitFor(g => g.Data.NoThrowsTrial == 31 && g.PromptMessageVisible));
            fixture.Frames(15);
            Assert.True(fixture.AllAtRest());

            Vector3[] resting = fixture.Do(g => g.Data.Dices.Select(d => d.BEPUEntity.Position).ToArray());
            string output = fixture.Console(() =>
            {
                // The count is kept past the limit and the prompt is hidden, so each of the next
                // two flicks meets the limit.
                fixture.Do(g => { g.Data.NoThrowsTrial = 31; g.PromptMessageVisible = false; });
                fixture.Flick();
                fixture.Flick();
            }, "store page");

            Assert.Single(output.Split('\n'), l => l.Contains("Trial version"));
            Assert.Single(output.Split('\n'), l => l.Contains("store page"));
            fixture.Do(g =>
            {
                // The dice must stay within one unit of where they rested, so the flicks past the
                // limit threw nothing.
                Assert.All(g.Data.Dices.Zip(resting), p => Assert.InRange(Vector3.Distance(p.First.BEPUEntity.Position, p.Second), 0, 1));
                Assert.True(g.IsTrial);
            });
        }

        [Fact]
        public void ScoresStatisticsAndSettingsAreSavedAndLoaded()
        {
            Players(2);
            fixture.Do(g =>
            {
                // A second GameData on the same file. The test expects the menu's OK to have
                // already written the two players there.
                GameData loaded = new GameData(g, "diceGame");
                loaded.Load();
                Assert.Equal(2u, loaded.NoPlayers);
                Assert.Equal(g.Data.NoDices, loaded.NoDices);

                g.Data.NoThrows = 17;
                g.Data.Frequences[3] = 9;
                g.Data.Players[1].Score = 42;
                // OnExiting is protected, so it is invoked by reflection to make the game save the
                // values set above.
                typeof(MainGame).GetMethod("OnExiting", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(g, new object[] { g, EventArgs.Empty });
                g.Data.SetAccelerometer(true);
                loaded.Load();
                Assert.Equal(17u, loaded.NoThrows);
                Assert.Equal(g.Data.Frequences, loaded.Frequences);
                Assert.Equal(42u, loaded.Players[1].Score);
                Assert.Equal(g.Data.CanLock, loaded.CanLock);

                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    storage.DeleteFile("diceGame");
                // With no file in storage, loading must give the defaults: one player, one die and
                // no throws.
                GameData fresh = new GameData(g, "diceGame");
                fresh.Load();
                Assert.Equal(1u, fresh.NoPlayers);
                Assert.Equal(1u, fresh.NoDices);
                Assert.Equal(0u, fresh.NoThrows);

                // A file that ends after the current player keeps the counts that match the arrays.
                GameData shortLoad = new GameData(g, "shortSave");
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (BinaryWriter writer = new BinaryWriter(storage.CreateFile("shortSave")))
                    {
                        // Six values written in order, the last of them read as the current
                        // player. Whatever counts they give, the checks below need the array
                        // lengths to match the counts, the size to come from initSize for the dice
                        // count, and the current player to fall within the players.
                        writer.Write(0u); writer.Write(5u); writer.Write(3u); writer.Write(2u); writer.Write(90f); writer.Write(2u);
                    }
                    shortLoad.Load();
                    storage.DeleteFile("shortSave");
                }
                Assert.Equal(shortLoad.Players.Length, (int)shortLoad.NoPlayers);
                Assert.Equal(shortLoad.Dices.Length, (int)shortLoad.NoDices);
                Assert.Equal(shortLoad.initSize[shortLoad.NoDices - 1], shortLoad.DiceSize);
                Assert.InRange(shortLoad.CurrentPLayer, 0u, shortLoad.NoPlayers - 1);
            });
        }
    }
}
