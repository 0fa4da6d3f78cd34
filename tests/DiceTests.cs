/*
 * Tests that drive the one shared game through GameFixture, with flicks and taps fed in through
 * MouseTouch, tilts raised straight on the game's accelerometer, and dice moved by hand, then read
 * back on the game thread. Each test begins from the state that Ready sets. The tests check how
 * throws are counted, how held dice and the sensor act, how a lost die is put back, how a model's
 * bounding box is built, and that a die falls one physics step each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Stubs;
using Xunit;

namespace Dice3D.Tests
{
    [Collection("game")]
    public class DiceTests
    {
        readonly GameFixture fixture;

        public DiceTests(GameFixture fixture)
        {
            this.fixture = fixture;
            // The game and its fixture are shared by every test in the "game" collection, so each
            // test resets the screen, locks, sensor and trial count before it starts.
            fixture.Ready();
        }

        [Fact]
        public void AFlickThrowsTheDiceAndTheRestingThrowIsCountedOnce()
        {
            uint throws = fixture.Do(g => g.Data.NoThrows);
            uint trialThrows = fixture.Do(g => g.Data.NoThrowsTrial);
            // A copy of the game's array, so the expected counts can be built on it and compared
            // with the game's own array at the end.
            int[] frequences = fixture.Do(g => (int[])g.Data.Frequences.Clone());

            fixture.Flick();
            Assert.True(fixture.Do(GameFixture.Moving));
            // Set if the throw count ever rises while any die still moves, which would mean the
            // throw was counted before the dice came to rest.
            bool countedWhileMoving = false;
            Assert.True(fixture.WaitFor(g =>
            {
                countedWhileMoving |= GameFixture.Moving(g) && g.Data.NoThrows != throws;
                return g.Data.NoThrows != throws;
            }));
            // Thirty more frames give a second count of the same throw the time to show, if one
            // came.
            fixture.Frames(30);

            Assert.False(countedWhileMoving);
            fixture.Do(g =>
            {
                Assert.Equal(throws + 1, g.Data.NoThrows);
                Assert.Equal(trialThrows + 1, g.Data.NoThrowsTrial);
                // WinFaceIndex counts from 0, so a die lying on index 2 adds one to the third
                // face. The score adds each index plus one: dice on indexes 2 and 4 give 3 + 5 =
                // 8.
                foreach (GameDice die in g.Data.Dices)
                    frequences[die.WinFaceIndex]++;
                Assert.Equal(frequences, g.Data.Frequences);
                Assert.Equal(g.Data.Dices.Sum(d => d.WinFaceIndex + 1), g.Data.Score);
            });

            // A later drag with a single move to the left throws the dice to the left, whatever
            // the last flick's moves were.
            Assert.True(fixture.AllAtRest());
            // A single move of 40 pixels to the left, with no move up or down.
            Vector2 at = new Vector2(600, 400), left = new Vector2(560, 400);
            fixture.Do(g => MouseTouch.Touch(TouchLocationState.Pressed, at));
            fixture.Do(g => MouseTouch.Touch(TouchLocationState.Moved, left));
            fixture.Do(g => MouseTouch.Touch(TouchLocationState.Released, left));
            Vector3 thrown = fixture.Do(g => g.Data.Dices.Aggregate(Vector3.Zero, (sum, d) => sum + d.BEPUEntity.LinearVelocity));
            // The summed velocity must point mostly along -X. For example (-50, 20, z) passes,
            // because |20| < 50, but (-50, 60, z) fails.
            Assert.True(thrown.X < 0 && Math.Abs(thrown.Y) < -thrown.X, thrown.ToString());
        }

        [Fact]
        public void TheBoxOfAModelTakesEachPartFromItsOwnPlaceInASharedVertexBuffer()
        {
            BoundingBox box = fixture.Do(g =>
            {
                // Four vertices in one buffer. The first part reads the vertices from offset 0 and
                // the second part reads them from offset 2.
                VertexBuffer buffer = new VertexBuffer(g.GraphicsDevice, VertexPosition.VertexDeclaration, 4, BufferUsage.None);
                buffer.SetData(new[] { new VertexPosition(new Vector3(0, 0, 0)), new VertexPosition(new Vector3(1, 1, 1)),
                    new VertexPosition(new Vector3(4, 4, 4)), new VertexPosition(new Vector3(5, 5, 5)) });
                List<ModelMeshPart> parts = new List<ModelMeshPart>
                {
                    new ModelMeshPart { VertexBuffer = buffer, VertexOffset = 0, NumVertices = 2 },
                    new ModelMeshPart { VertexBuffer = buffer, VertexOffset = 2, NumVertices = 2 },
                };
                ModelBone bone = new ModelBone { Transform = Matrix.Identity };
                ModelMesh mesh = new ModelMesh(g.GraphicsDevice, parts) { ParentBone = bone };
                Model model = new Model(g.GraphicsDevice, new List<ModelBone> { bone }, new List<ModelMesh> { mesh }) { Root = bone };
                return GameHelper.Instance.GetModelBB(model);
            });
            // The box reaches (5, 5, 5) only if the second part reads its own vertices at offset
            // 2. If both parts read from offset 0, the box would stop at (1, 1, 1).
            Assert.Equal(new BoundingBox(Vector3.Zero, new Vector3(5)), box);
        }

        [Fact]
        public void ATapHoldsADieThatNoFlickMovesNorCountsAndASecondTapFreesIt()
        {
            // The die with the highest Z, so that a tap on its projected centre lands on it and
            // not on a die in front of it.
            GameDice die = fixture.TopDie();
            GameDice[] dice = fixture.Do(g => g.Data.Dices);
            fixture.Tap(fixture.OnScreen(die));
            Assert.True(die.IsLocked);
            // Every other die is toggled too, so that all the dice are held when the flick comes.
            fixture.Do(g => { foreach (GameDice other in dice) if (other != die) other.ToggleLock(); });
            Vector3[] held = fixture.Do(g => dice.Select(d => d.BEPUEntity.Position).ToArray());
            uint throws = fixture.Do(g => g.Data.NoThrows);

            fixture.Flick();
            fixture.Frames(60);

            fixture.Do(g =>
            {
                // No held die moved, and the flick counted no throw.
                Assert.Equal(held, dice.Select(d => d.BEPUEntity.Position));
                Assert.Equal(throws, g.Data.NoThrows);
            });
            fixture.Tap(fixture.OnScreen(die));
            Assert.False(die.IsLocked);

            // With holding switched off in the game data, a tap on the same die must leave every
            // die free.
            fixture.Do(g => g.Data.SetDiceLock(false));
            fixture.Tap(fixture.OnScreen(die));
            Assert.All(dice, d => Assert.False(d.IsLocked));
        }

        [Fact]
        public void OnlyAChangeOfTiltAbove006GPushesTheDiceAndNotWhileTheMenuIsOpen()
        {
            // A tilt change of 0.05 g is below the 0.06 g that the test's name sets, so no die may
            // move.
            fixture.Do(g => g.Data.GameAccelerometer.Raise(0.05, 0, -1));
            fixture.Frames(10);
            Assert.False(fixture.Do(GameFixture.Moving));

            // While the menu is open, even a full 1 g tilt must push nothing.
            fixture.Do(g => g.Data.GUI.frame = EFrame.F_MENU);
            fixture.Do(g => g.Data.GameAccelerometer.Raise(0, -1, -1));
            fixture.Frames(10);
            Assert.False(fixture.Do(GameFixture.Moving));

            fixture.Do(g => g.Data.GUI.frame = EFrame.F_GAME);
            // Back on the game screen, a 1 g tilt along Y must set a die moving within two
            // seconds.
            fixture.Do(g => g.Data.GameAccelerometer.Raise(0, 1, -1));
            Assert.True(fixture.WaitFor(GameFixture.Moving, 2));
        }

        [Fact]
        public void ADieThatLeavesTheDeskBoxIsPutBackInside()
        {
            GameDice die = fixture.Do(g => g.Data.Dices[0]);
            // Far outside the desk box on all three axes.
            fixture.Do(g => die.BEPUEntity.Position = new Vector3(600, -300, 2000));
            fixture.Frames(1);
            fixture.Do(g =>
            {
                // The die is put back one and a half dice sizes inside each wall. With a DiceSize
                // of 90, inside is 135, so the die goes to X 265 and Y -105, with Z between 1655
                // and 1665.
                float inside = 1.5f * g.Data.DiceSize;
                Assert.Equal(400 - inside, die.BEPUEntity.Position.X, 0.5f);
                Assert.Equal(-240 + inside, die.BEPUEntity.Position.Y, 0.5f);
                Assert.InRange(die.BEPUEntity.Position.Z, 1790 - inside, 1800 - inside);
            });
        }

        [Fact]
        public void ADieFallsOnePhysicsStepAFrameAndLandingOnTheTablePlaysTheDiceSound()
        {
            // The dice sound must be loaded, or the landing below could play nothing.
            Assert.True(fixture.Do(g => GameHelper.Instance.Sounds.ContainsKey("DiceDice")));
            // GameTick is read before the drop, so that a change in it marks the sound that the
            // landing plays.
            long lastSound = GameHelper.Instance.GameTick;
            fixture.Do(g =>
            {
                // The die starts high above the table with a spin, so it falls freely for the ten
                // frames that follow.
                g.Data.Dices[0].BEPUEntity.Position = new Vector3(0, 0, 900);
                g.Data.Dices[0].BEPUEntity.AngularVelocity = new Vector3(1, 2, 0);
            });
            fixture.Frames(10);
            // Eleven steps of 1/30 s under a gravity of 98.1 take a die down about 7 units.
            Assert.InRange(fixture.Do(g => g.Data.Dices[0].BEPUEntity.Position.Z), 890, 897);
            // The landing has to change the tick within ten seconds.
            Assert.True(fixture.WaitFor(g => GameHelper.Instance.GameTick != lastSound, 10));
        }
    }
}
