/*
 * Keeps the game's settings, per-face throw counts and player scores, saves them to the
 * application's isolated storage in a fixed binary layout, and rebuilds the dice when the dice
 * count changes. Each change to the player or dice count is guarded by a range check and followed
 * by Save. Dice are created and removed together in the game's component list and its physics
 * space. Draw orders set here stack the desk, dice and GUI.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.IsolatedStorage;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Devices.Sensors;

namespace Dice3D
{
    /// <summary>
    /// A value type, so changes must be written through the array element (Players[i].Score += n);
    /// changing a copy held in a local would leave the array unchanged.
    /// </summary>
    public struct Player : IComparable<Player>
    {
        public uint NoThrows { get; set; }
        public uint Score { get; set; }

        /// <summary>
        /// Reversed order: a higher Score compares as smaller, so a sort puts the leader first.
        /// </summary>
        public int CompareTo(Player other)
        {
            if (Score < other.Score)
                return 1;
            else if (Score > other.Score)
                return -1;
            else
                return 0;
        }
    }
    public class GameData
    {
        MainGame game;
        string fileStorageName;
        public uint NoThrowsTrial { get; set; }
        public uint NoThrows { get; set; }
        /// <summary>
        /// Throw counts per face: index 0 holds face 1 and index 5 holds face 6.
        /// </summary>
        public int[] Frequences;
        public uint NoPlayers { get; private set; }
        public uint NoDices { get; private set; }
        public bool CanLock { get; private set; }
        public bool AccelerometerEnabled { get; set; }
        public uint CurrentPLayer { get; private set; }
        public Player[] Players { get; private set; }
        public GameGUI GUI { get; private set; }
        public GameDesk Desk { get; private set; }
        public GameDice[] Dices { get; private set; }
        public uint Score { get; set; }
        public float DiceSize { get; set; }
        public Accelerometer GameAccelerometer;

        /// <summary>
        /// Starting die edge length, indexed by NoDices - 1: one die gets 110 and six dice get 60.
        /// Counts outside 1 to 6 would index past this table.
        /// </summary>
        public float[] initSize = new float[] { 110, 100, 90, 80, 70, 60 };

        public GameData(MainGame game, string fileStorageName)
        {
            this.game = game;
            this.fileStorageName = fileStorageName;

            NoThrows = 0;
            NoThrowsTrial = 0;
            Frequences = new int[6];

            NoPlayers = 1;
            NoDices = 1;
            CurrentPLayer = 0;

            CanLock = true;

            DiceSize = initSize[NoDices - 1];

            Players = new Player[NoPlayers];
            Dices = new GameDice[NoDices];
        }

        /// <summary>
        /// Indexes 0 to 5 map to a face count. Any other index reads as -1, and a write to it is
        /// dropped.
        /// </summary>
        public int this[int i]
        {
            get
            {
                if (i >= 0 && i <= 5)
                    return Frequences[i];
                return -1;
            }
            set
            {
                if (i >= 0 && i <= 5)
                    Frequences[i] = value;
            }
        }

        /// <summary>
        /// Faces and the current player are shown 1-based, so CurrentPLayer 0 prints as "Current
        /// Player: 1".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("Number of Throws: " + NoThrows);
            builder.AppendLine("Frequences:");

            for(int i = 0; i < Frequences.Length; i++)
                builder.AppendLine("   Face " + (i + 1)+ ": "+Frequences[i] + "x");
            
            builder.AppendLine("");
            builder.AppendLine("Number of Players: " + NoPlayers);
            builder.AppendLine("Current Player: " + (CurrentPLayer + 1));

            return builder.ToString();
        }

        /// <summary>
        /// Reads in exactly the order Save writes; on a missing, short or bad file the catch puts
        /// back the counts, the current player, the players and the dice size set before, so the
        /// counts match the arrays again.
        /// </summary>
        public void Load()
        {            
            uint noPlayers = NoPlayers, noDices = NoDices, currentPlayer = CurrentPLayer;
            Player[] players = Players;
            float diceSize = DiceSize;
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    using (BinaryReader reader = new BinaryReader(storage.OpenFile(fileStorageName, FileMode.Open, FileAccess.Read)))
                    {                        
                        NoThrowsTrial = reader.ReadUInt32();
                        NoThrows = reader.ReadUInt32();
                        NoPlayers = reader.ReadUInt32();
                        NoDices = reader.ReadUInt32();
                        // Read only to keep the stream in step with Save's layout; the table value
                        // below replaces it.
                        DiceSize = reader.ReadSingle();
                        CurrentPLayer = reader.ReadUInt32();

                        CanLock = reader.ReadBoolean();
                        
                        DiceSize = initSize[NoDices-1];

                        for(int i = 0;i < Frequences.Length; i++)
                            Frequences[i] = reader.ReadInt32();

                        Players = NoPlayers > 0 ? new Player[NoPlayers] : null;
                        for (int i = 0; i < NoPlayers; i++)
                        {
                            Players[i].NoThrows = reader.ReadUInt32();
                            Players[i].Score = reader.ReadUInt32();
                        }

                        // Sizes the array only; its slots stay empty until CreateDices fills them.
                        Dices = new GameDice[NoDices];
                    }
                }
                catch 
                {
                    NoPlayers = noPlayers;
                    NoDices = noDices;
                    CurrentPLayer = currentPlayer;
                    Players = players;
                    DiceSize = diceSize;
                }
            }
        }
        /// <summary>
        /// The write order must match Load's read order exactly: counters, player and dice counts,
        /// size, current player, lock flag, six face counts, then two values per player.
        /// </summary>
        public void Save()
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (BinaryWriter writer = new BinaryWriter(storage.CreateFile(fileStorageName)))
                {
                    writer.Write(NoThrowsTrial);
                    writer.Write(NoThrows);
                    writer.Write(NoPlayers);
                    writer.Write(NoDices);
                    writer.Write(DiceSize);
                    writer.Write(CurrentPLayer);

                    writer.Write(CanLock);

                    for (int i = 0; i < Frequences.Length; i++)
                        writer.Write(Frequences[i]);

                    for (int i = 0; i < NoPlayers; i++)
                    {
                        writer.Write(Players[i].NoThrows);
                        writer.Write(Players[i].Score);
                    }
                }
            }            
        }

        /// <summary>
        /// The new array starts every player at zero score and zero throws.
        /// </summary>
        public void AddPlayer()
        {
            if(NoPlayers < 6)
            {
                NoPlayers++;
                Players = new Player[NoPlayers];
                Save();
            }        
        }
        /// <summary>
        /// Pulls the current player back into range; for example, with 3 players and index 2
        /// current, removing one makes index 1 current.
        /// </summary>
        public void RemovePLayer()
        {
            if (NoPlayers > 1)
            {
                NoPlayers--;
                if (CurrentPLayer >= NoPlayers)
                    CurrentPLayer = NoPlayers - 1;

                Players = NoPlayers > 0 ? new Player[NoPlayers] : null;
                Save();
            }
        }

        public void AddDice()
        {
            if (NoDices < 6)
            {
                // RemoveDices loops up to NoDices, so it must run before the count changes.
                RemoveDices();
                NoDices++;
                CreateDices();
                Save();
            }
        }
        public void RemoveDice()
        {
            if (NoDices > 1)
            {
                RemoveDices();
                NoDices--;
                CreateDices();
                Save();
            }
        }

        /// <summary>
        /// Lower DrawOrder draws first: desk 0, dice 1, GUI 2.
        /// </summary>
        public void CreateComponentsWithoutDices()
        {
            //Desk
            Desk = new GameDesk(game);
            Desk.DrawOrder = 0;
            game.Components.Add(Desk);

            //GUI
            GUI = new GameGUI(game);
            GUI.DrawOrder = 2;
            game.Components.Add(GUI);
        }
        public void RemoveDices()
        {
            //Dices
            for (int i = 0; i < NoDices; i++)
            {
                game.BEPUSpace.Remove(Dices[i].BEPUEntity);
                game.Components.Remove(Dices[i]);
            }

            Dices = null;
        }
        /// <summary>
        /// Dice are cubes of edge s, placed at random x and y in [-2s, 2s) and stacked 2s apart in
        /// z. For example, 3 dice give s = 90, x and y in [-180, 180), and z = 0, 180 and 360.
        /// </summary>
        public void CreateDices()
        {
            Dices = new GameDice[NoDices];

            //Dices 
            float initDiceSize = initSize[NoDices-1];
            Random rnd = new Random();
            for (int i = 0; i < NoDices; i++)
            {
                Dices[i] = new GameDice(game, new Vector3(initDiceSize, initDiceSize, initDiceSize), 
                    new Vector3(rnd.Next(-(int)initDiceSize * 2, (int)initDiceSize * 2),
                    rnd.Next(-(int)initDiceSize * 2, (int)initDiceSize * 2),
                    2 * i * initDiceSize));
                Dices[i].DrawOrder = 1;
                game.Components.Add(Dices[i]);
            }
        }

        /// <summary>
        /// Turning locking off also releases every die that is currently locked.
        /// </summary>
        public void SetDiceLock(bool value)
        {
            CanLock = value;
            if (!value)
            {
                for (int i = 0; i < NoDices; i++)
                {
                    if (Dices[i].IsLocked)
                        Dices[i].ToggleLock();
                }
            }
        }
        /// <summary>
        /// The flag is stored even when no sensor has been assigned.
        /// </summary>
        public void SetAccelerometer(bool value)
        {
            AccelerometerEnabled = value;
            if (GameAccelerometer != null)
            {
                if (value)
                    GameAccelerometer.Start();
                else
                    GameAccelerometer.Stop();
            }
        }

        /// <summary>
        /// Does not call Save, unlike AddPlayer.
        /// </summary>
        public void ClearPLayersScores()
        {
            Players = new Player[NoPlayers];
            CurrentPLayer = 0;
        }
        public void ClearStatistics()
        {
            NoThrows = 0;
            Frequences = new int[6];
        }

        /// <summary>
        /// Wraps round: with 3 players, the order runs 0, 1, 2, 0.
        /// </summary>
        public void NextPLayer()
        {
            CurrentPLayer++;
            if (CurrentPLayer == NoPlayers)
                CurrentPLayer = 0;
        }
        public void PreviousPLayer()
        {
            if (CurrentPLayer == 0)
                CurrentPLayer = NoPlayers - 1;
            else
                CurrentPLayer--;
        }

        /// <summary>
        /// Adds this throw's Score to the current player and counts one throw for them.
        /// </summary>
        public void AddScore()
        {
            game.Data.Players[game.Data.CurrentPLayer].Score += game.Data.Score;
            game.Data.Players[game.Data.CurrentPLayer].NoThrows++;
        }
    }
}
