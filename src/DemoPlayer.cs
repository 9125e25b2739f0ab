using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

namespace Explosive
{
    /// <summary>
	/// Рекордер демо-режима. Демо-последовательность нужна для показа игры
	/// при бездействии в течение длтельного времени.
    /// В простейшем варианте демо-режим заключается в записи нажатий клавиш
    /// </summary>
    public class Demo
    {
        /// <summary>
        /// One recorded input mask per tick, so playback must advance exactly once per 1/60 second
        /// step to stay in sync.
        /// </summary>
        public const float DefaultDT = 1.0f/60.0f;  // default demo playback speed
        const int PositionSlots = 30;               // number of test positions to cross-check

        Game1 game;

        Boolean CheckPosition = false;
        Boolean SavePositions = false;
        public Boolean Recording = false;
        public Boolean Playing = false;

        int tick;
        string mapFile;
        int seed;
        bool ended = false;
        public int currentInputMask = 0;    // used when playing

        List<Vector2> positions = new List<Vector2>();
        List<Int32> demoMoves = new List<Int32>();

        public Demo(Game1 g)
        {
            game = g;
        }

        public Demo(Game1 g, DemoData ddata)
            : this(g)
        {
            seed = ddata.seed;
            mapFile = ddata.mapName;
            demoMoves.Clear();
            tick = 0;
            foreach (byte b in ddata.inputs)
                demoMoves.Add(b);
            // Requires at least one input byte; an empty recording throws here.
            currentInputMask = demoMoves[0];
        }

        public void Stop()
        {
            Recording = false;
            ended = true;
        }

        public void Play()
        {
            // The seed is restored before the game starts so random events repeat exactly as when
            // recorded.
            Utils.SetSeed(seed);
            game.StartGame(mapFile, new Player(game, PlayerIndex.One), true);
            game.ReplayingDemo = true;
            tick = 0;
            currentInputMask = demoMoves[0];
        }

        public void NextTick()
        {
            if (ended)
                return;
            tick++;
            // Past the last recorded tick the input falls back to None and further calls do
            // nothing.
            if (tick == demoMoves.Count)
            {
                ended = true;
                currentInputMask = (int)Input.Commands.None;
                return;
            }
            currentInputMask = demoMoves[tick];
        }

        public bool Ended { get { return ended; } }
    }

    /// <summary>
    /// While recording we store direct sequence of user inputs.
    /// After the record here the sequence stored in this structre.
    /// </summary>
    public class DemoData
    {
        public int seed;
        public string mapName;
        public byte[] inputs;
        public DemoData(int s, string name, byte[] data)
        {
            seed = s;
            mapName = name;
            inputs = data;
        }
    }
}
