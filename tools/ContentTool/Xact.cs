/*
 * Builds three binary XACT files from scratch: global settings with three categories and two
 * variables, a wave bank of silent waves, and a sound bank with one cue and one sound per name in
 * Cues. Each builder first works out its section offsets from fixed record sizes and name-table
 * lengths. It then writes a header holding those offsets, followed by the sections in the same
 * order, so every size and offset must stay in step. Index i in Cues selects the same cue, sound
 * and wave across both banks.
 */
using System;
using System.IO;
using System.Text;

namespace ContentTool
{
    // Placeholder XACT files in the layouts MonoGame 3.8.3 reads (shared/formats/xact.md):
    // one simple cue per name, each playing its own short silent 16-bit mono PCM wave
    // from an in-memory wave bank.
    static class Xact
    {
        /// <summary>
        /// Order matters: cue i, sound i and wave i all share index i, and the cue name table
        /// follows this order; there are 39 names.
        /// </summary>
        static readonly string[] Cues =
        {
            "fadein", "fadeout", "BombExplosion", "BombExplosion1", "BombExplosion2", "BombExplosion3",
            "bomb1", "FruitPick", "GemDown", "GemBounce", "pling", "pling1", "pling2", "KeyPick",
            "diamond_pop", "Boing", "BoingMid", "BoingLo", "GemContact1", "GemContactLo",
            "FireBallShot", "FireBallCrash", "FireTrail", "blob", "BombDrop", "Thunder",
            "yep_bonus", "no_bonus", "loud", "combo1", "combo2", "combo3", "combo4", "boss_winner",
            "Checkpoint", "BonusPick", "BOUNCE", "Fail2", "Fail",
        };

        /// <summary>
        /// DefaultCategory points at index 1 of this array, and every sound in the sound bank uses
        /// it.
        /// </summary>
        static readonly string[] Categories = { "Global", "Default", "Music" };
        const int DefaultCategory = 1;

        const string BankName = "Wave Bank";
        const int SampleRate = 22050;
        /// <summary>
        /// One tenth of a second of 16-bit mono audio: 22050 / 10 = 2205 samples x 2 bytes = 4410
        /// bytes per wave.
        /// </summary>
        const int WaveBytes = SampleRate / 10 * 2;
        /// <summary>
        /// Format word stored in every wave entry, with SampleRate shifted to start at bit 5;
        /// changing SampleRate changes both this word and WaveBytes.
        /// </summary>
        const uint PcmMono16 = 0x80000000u | (2u << 23) | ((uint)SampleRate << 5) | (1u << 2);

        /// <summary>
        /// Both banks embed BankName in a fixed 64-byte field, so the same string lands in each.
        /// </summary>
        public static void Write(string dir)
        {
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "audio.xgs"), GlobalSettings());
            File.WriteAllBytes(Path.Combine(dir, "Wave Bank.xwb"), WaveBank());
            File.WriteAllBytes(Path.Combine(dir, "Sound Bank.xsb"), SoundBank());
        }

        static byte[] GlobalSettings()
        {
            var vars = new[] { "OrientationAngle", "Distance" };
            // The header is 77 bytes (4+2+2+11+2+2+10+4+4+16+5x4). Each category record is 10
            // bytes and each variable 13, so categories start at 77, variables at 107 and names at
            // 133.
            const int header = 77, catsAt = header, varsAt = catsAt + 3 * 10, namesAt = varsAt + 2 * 13;

            var s = new MemoryStream();
            var w = new BinaryWriter(s);
            w.Write(Encoding.ASCII.GetBytes("XGSF"));
            w.Write((ushort)0);
            w.Write((ushort)42);
            w.Write(new byte[11]);
            w.Write((ushort)Categories.Length);
            w.Write((ushort)vars.Length);
            w.Write(new byte[10]);
            w.Write(catsAt);
            w.Write(varsAt);
            w.Write(new byte[16]);
            // The category names take 21 bytes, so variable names start at 154 and the file ends
            // at 180; the last three offsets all point at that end.
            int varNamesAt = namesAt + NameTable(Categories).Length;
            int end = varNamesAt + NameTable(vars).Length;
            w.Write(namesAt);
            w.Write(varNamesAt);
            w.Write(end);
            w.Write(end);
            w.Write(end);

            foreach (string category in Categories)
            {
                // These fields add up to the 10 bytes per category that varsAt assumes; widening
                // any of them shifts every later offset.
                w.Write((byte)0xFF);
                w.Write((ushort)0);
                w.Write((ushort)0);
                w.Write((byte)0);
                w.Write((ushort)0);
                w.Write((byte)0xB4);
                w.Write((byte)(category == "Music" ? 3 : 2));
            }

            // Each variable is a flag byte and three floats (13 bytes): OrientationAngle with
            // -180, -180, 180 and Distance with 0, 0, float.MaxValue.
            w.Write((byte)5);
            w.Write(-180f);
            w.Write(-180f);
            w.Write(180f);
            w.Write((byte)5);
            w.Write(0f);
            w.Write(0f);
            w.Write(float.MaxValue);

            w.Write(NameTable(Categories));
            w.Write(NameTable(vars));
            return s.ToArray();
        }

        static byte[] WaveBank()
        {
            // The header is 4 + 4 + 4 plus five 8-byte offset/length pairs, which is 52. With 96
            // bytes of bank data and 24 per entry, entries start at 148 and data at 148 + 39 x 24
            // = 1084.
            const int header = 52, bankData = 96, entrySize = 24;
            int metaAt = header + bankData;
            int dataAt = metaAt + Cues.Length * entrySize;
            int dataLength = Cues.Length * WaveBytes;

            var s = new MemoryStream();
            var w = new BinaryWriter(s);
            w.Write(Encoding.ASCII.GetBytes("WBND"));
            w.Write(46);
            w.Write(44);
            w.Write(header); w.Write(bankData);
            w.Write(metaAt); w.Write(Cues.Length * entrySize);
            // The two regions between the entries and the data are empty: both sit at dataAt with
            // length 0.
            w.Write(dataAt); w.Write(0);
            w.Write(dataAt); w.Write(0);
            w.Write(dataAt); w.Write(dataLength);

            // Bank data is flags, entry count, the 64-byte name and three ints, making 84 bytes,
            // then zero-padded to 96.
            w.Write(0);
            w.Write(Cues.Length);
            w.Write(Padded(BankName, 64));
            w.Write(entrySize);
            w.Write(64);
            w.Write(4);
            w.Write(new byte[bankData - 84]);

            for (int i = 0; i < Cues.Length; i++)
            {
                // Six ints per entry to match entrySize: 2205 samples shifted left 4 (35280), the
                // format, offset i x 4410 into the data, length 4410 and two zeros.
                w.Write((WaveBytes / 2) << 4);
                w.Write(PcmMono16);
                w.Write(i * WaveBytes);
                w.Write(WaveBytes);
                w.Write(0);
                w.Write(0);
            }

            // All-zero 16-bit samples are silence; the region is 39 x 4410 = 171990 bytes.
            w.Write(new byte[dataLength]);
            return s.ToArray();
        }

        static byte[] SoundBank()
        {
            byte[] names = NameTable(Cues);
            // The header is 74 bytes, so the bank name sits at 74 and the cue names at 138. Cue
            // records (5 bytes each) follow the names, and sound records (12 bytes each) follow
            // the cues.
            const int header = 74, bankNameAt = header, namesAt = bankNameAt + 64;
            int cuesAt = namesAt + names.Length;
            int soundsAt = cuesAt + Cues.Length * 5;

            var s = new MemoryStream();
            var w = new BinaryWriter(s);
            w.Write(Encoding.ASCII.GetBytes("SDBK"));
            w.Write((ushort)0);
            w.Write((ushort)43);
            w.Write(new byte[11]);
            w.Write((ushort)Cues.Length);
            w.Write((ushort)0);
            w.Write((ushort)0);
            w.Write((ushort)Cues.Length);
            w.Write((byte)1);
            w.Write((ushort)Cues.Length);
            // Counts and the name-table length are written as ushort, so they hold only while they
            // stay below 65536.
            w.Write((ushort)names.Length);
            w.Write((ushort)0);
            w.Write(cuesAt);
            w.Write(0);
            w.Write(namesAt);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(bankNameAt);
            w.Write(0);
            w.Write(0);
            w.Write(soundsAt);

            w.Write(Padded(BankName, 64));
            w.Write(names);

            // Cue i is a flag byte plus the absolute offset of sound i; sounds are 12 bytes apart,
            // so cue 2 points at soundsAt + 24.
            for (int i = 0; i < Cues.Length; i++)
            {
                w.Write((byte)0);
                w.Write(soundsAt + i * 12);
            }

            // Each 12-byte sound uses category 1 (Default) and carries wave index i, tying it to
            // the i-th wave bank entry.
            for (int i = 0; i < Cues.Length; i++)
            {
                w.Write((byte)0);
                w.Write((ushort)DefaultCategory);
                w.Write((byte)0xB4);
                w.Write((short)0);
                w.Write((byte)0);
                w.Write((ushort)0);
                w.Write((ushort)i);
                w.Write((byte)0);
            }
            return s.ToArray();
        }

        static byte[] NameTable(string[] names)
        {
            // Joins the names with NUL and adds a final one, so Categories becomes 21 bytes;
            // callers compute offsets from this length, so it must match the bytes later written.
            return Encoding.UTF8.GetBytes(string.Join("\0", names) + "\0");
        }

        static byte[] Padded(string text, int length)
        {
            // The array is zero-filled, so shorter text is NUL-padded; text whose UTF-8 form is
            // longer than length makes GetBytes throw.
            var bytes = new byte[length];
            Encoding.UTF8.GetBytes(text, 0, text.Length, bytes, 0);
            return bytes;
        }
    }
}
