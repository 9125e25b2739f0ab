/*
 * Builds the fixed list of title-screen demos once and hands them out in a cycle. Each Record call
 * expands its (command, ticks) runs into one input byte per tick, so (None, 30), (Right, 60) gives
 * 30 bytes of None followed by 60 of Right. GetNextDemo returns the demo at the shared static
 * index next and then advances it. Reset sends the index back to the first demo.
 */
using System.Collections.Generic;

using static Explosive.Input.Commands;

namespace Explosive
{
    /// <summary>
    /// The demos played behind the title screen, handed out in turn. Each one is a seed, a cached
    /// level and runs of (command, ticks) expanded to one input byte per 1/60 s tick.
    /// </summary>
    public static class RecordeDemos
    {
        /// <summary>
        /// The array order is the order of play. The title-screen test expects the first demo's
        /// level before the second's.
        /// </summary>
        static readonly DemoData[] demos =
        {
            Record(1001, "1-1_tuff_start_new",
                (None, 30), (Right, 60), (Right | Jump, 20), (Right, 30), (None, 10),
                (Throw, 6), (None, 30), (Throw, 6), (None, 30),
                (Left, 45), (Left | Jump, 20), (Left, 30), (None, 10), (Throw, 6), (None, 40),
                (Right, 60), (Jump, 20), (None, 40)),

            Record(2002, "minimaze",
                (None, 30), (Right, 30), (Throw, 6), (None, 24), (Throw, 6), (None, 24),
                (Right, 60), (Throw, 6), (None, 24), (Right, 130),
                (Right | Jump, 25), (Right, 20), (Jump, 20), (None, 40)),

            Record(3003, "level2",
                (None, 30), (Right, 50), (Jump, 20), (None, 20), (Throw, 6), (None, 24),
                (Right | Jump, 30), (Right, 40), (Throw, 6), (None, 24), (Throw, 6), (None, 30),
                (Left, 60), (Left | Jump, 25), (None, 40)),
        };

        /// <summary>
        /// Index of the demo GetNextDemo returns next. It stays within 0 to demos.Length - 1.
        /// </summary>
        static int next;

        public static void Reset()
        {
            next = 0;
        }

        public static DemoData GetNextDemo()
        {
            DemoData demo = demos[next];
            // Wraps around to the start: after the third demo, (2 + 1) % 3 = 0 gives the first
            // again.
            next = (next + 1) % demos.Length;
            return demo;
        }

        static DemoData Record(int seed, string mapName, params (Input.Commands command, int ticks)[] runs)
        {
            List<byte> inputs = new List<byte>();
            foreach ((Input.Commands command, int ticks) run in runs)
                for (int i = 0; i < run.ticks; i++)
                    inputs.Add((byte)run.command);
            return new DemoData(seed, mapName, inputs.ToArray());
        }
    }
}
