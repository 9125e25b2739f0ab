/*
 * Generates placeholder game content as .xnb files under a chosen root folder. It writes
 * solid-colour textures sized per asset and two Song entries that point at .ogg files, then hands
 * off to Xact and EffectWriter for the audio banks and effects. WriteTextures names each asset and
 * its size through Strip or Box. Box fills one pixel buffer with the folder's colour and passes a
 * content callback to WriteXnb, which wraps it with the reader table and the file header. All
 * writers share the static root set at the start of Main, and textureCount gathers the total for
 * the closing summary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentTool
{
    // Writes the placeholder content under src/Content: flat-colour textures, the Song .xnb files
    // and the XACT banks. MainFont.xnb and the two .ogg files are prebuilt and committed (see
    // README.md); the effects come from EffectWriter.
    static class Program
    {
        /// <summary>
        /// Side in pixels of one square animation frame; Strip lays frames side by side, so every
        /// strip is FrameSize tall.
        /// </summary>
        const int FrameSize = 64;

        /// <summary>
        /// Absolute output folder, assigned once at the start of Main; WriteXnb and WriteSongs
        /// build every path from it, so they must not run before Main sets it.
        /// </summary>
        static string root;
        /// <summary>
        /// Counts every name Box writes, so a name repeated within one call is counted twice even
        /// though the second write replaces the first file.
        /// </summary>
        static int textureCount;

        static int Main(string[] args)
        {
            // With no argument the folder is src/Content relative to the current working
            // directory, made absolute so the summary line shows the real location.
            root = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("src", "Content"));
            Directory.CreateDirectory(root);

            WriteTextures();
            WriteSongs();
            // The XACT files go into root/Audio, the same folder that holds the Song .xnb files
            // and their .ogg files.
            Xact.Write(Path.Combine(root, "Audio"));
            EffectWriter.Write(root);

            // The fixed "2 songs" and "3 XACT files" match the two names in WriteSongs and the
            // three files Xact.Write creates.
            Console.WriteLine("{0} textures, 2 songs, 3 XACT files written to {1}", textureCount, root);
            return 0;
        }

        static void WriteTextures()
        {
            // Every dir used below must be a key of FolderColours, because Box looks its colour up
            // there and an absent key throws KeyNotFoundException.
            string dir = "Images/Player";
            Strip(dir, 19, "katz19");
            Strip(dir, 20, "paw20");
            Strip(dir, 7, "eyes");
            Strip(dir, 2, "Ouch");
            Strip(dir, 4, "RocketJump");
            Box(dir, 256, 256, "catwin", "catout");

            dir = "Images/Objects";
            // All names in one Strip call share a size: here 3 frames makes each texture 192 x 64.
            Strip(dir, 3, "Bomb1", "BlueBomb", "RedBomb", "GreenBomb", "PurpleBomb", "mine2");
            Strip(dir, 1, "reflex", "BlueBombReflex", "RadiusMarker", "SplashArea",
                "Target", "TargetDArrow", "Goal", "CheckPoint");
            Strip(dir, 4, "BombFire");
            Strip(dir, 2, "LevelExit", "Crate");
            Strip(dir, 8, "HiddenBonus");

            dir = "Images/Effects";
            Strip(dir, 4, "ExplosionCartoon", "ExplosionFireball", "ExplosionWave",
                "SpawnStar", "EffectStar", "EffectStarBig",
                "SmokePuffMed", "WhiteSmokeNT", "SmokePuffLil", "WhiteSmokeLil", "Muzzle");
            Strip(dir, 1, "ExplosionFlash", "ExplosionBit", "BigBombTrail");

            dir = "Images/Bonus";
            Strip(dir, 4, "SpawnBonus", "BlueGemEffect", "Bonus_Diamond");
            Strip(dir, 3, "gems");
            Strip(dir, 2, "Bonus_Pearl");
            Strip(dir, 1, "RedDiamond", "BlueDiamond",
                "Bonus_OneLife", "Bonus_HealthFull", "Bonus_Crown",
                "Bonus_BlackBomb", "Bonus_BlueBomb", "Bonus_RedBomb", "Bonus_GreenBomb",
                "Bonus_Banana", "Bonus_Apple1", "Bonus_Pineapple", "Bonus_Grapefruit", "Bonus_Carrot",
                "Bonus_CakeSlice", "Bonus_Cake", "Bonus_IceCream1", "Bonus_PizzaSlice", "Bonus_Steak");

            dir = "Images/Hud";
            Box(dir, 240, 40, "bigFatNumbers");
            Strip(dir, 4, "Bubble");
            Box(dir, 256, 64, "FirstTouchCombo", "ChainReactionCombo", "DirectHitCombo",
                "OnTheFlyCombo", "LoudCombo", "SupaLoudCombo");
            Box(dir, 64, 64, "BlueGemGhost", "HudBlueBomb", "HudRedBomb", "HudGreenBomb",
                "Button_A", "Button_B");
            Box(dir, 48, 48, "hudBomb", "Heart", "HeartEmpty");
            Box(dir, 96, 96, "Head");
            Box(dir, 24, 48, "BonusMeter", "BonusMeterEmpty");
            Box(dir, 32, 32, "GreenMarker1", "YellowMarker1", "RedMarker1");
            Box(dir, 800, 200, "Cataboom");
            Box(dir, 256, 144, "ExitBanner");
            Box(dir, 512, 128, "Winnest");

            dir = "Images/Monsters";
            Strip(dir, 6, "mobsEyes", "mobsEyesYellow", "Fire", "Frog", "Volcano");
            Strip(dir, 4, "sparkles", "SpawnBonus", "Worm", "fiammella", "SnowBallSquash",
                "Whirlwind", "Tuff", "PurpleBullet");
            Strip(dir, 2, "SweatEffect");
            Strip(dir, 11, "Drake1", "RedDrake");
            Strip(dir, 5, "RedDrakeFireball", "Fireball1", "WindWaker");
            Strip(dir, 9, "Cloud", "IceElement", "IceElementShadow", "BruteNew1");
            Strip(dir, 3, "Spider", "Bomber", "MosquitoNew");
            Strip(dir, 8, "SpiderWeb", "FireBall", "FireBallCrash", "FireBallLil",
                "FireballSquash", "FireballDeath");
            Strip(dir, 12, "SnowMan");
            Strip(dir, 1, "ThunderGlow", "SpiderBullet", "SnowBall", "BomberBomb", "PropBlurred");
            Box(dir, 256, 128, "BotTuff1", "YoyoMec");
            Box(dir, 128, 128, "PropMec", "RoofPatrolMec", "MissileTurretMec");

            dir = "Images/Bosses";
            Box(dir, 256, 256, "Boss1", "Boss2", "Boss3");
            Box(dir, 512, 128, "Boss5_1");
            Box(dir, 128, 128, "BossDragonHead copy", "BossDragonBody", "BossDragonTail");
            Strip(dir, 1, "Boss1_Prop", "Boss1Blob", "Boss2_Gear");
            Strip(dir, 3, "PlasmaCannon");
            Strip(dir, 4, "PlasmaBallGreen", "Rocket");

            dir = "Images/Backdrops";
            Box(dir, 256, 144, "background1_2", "background_boss2", "Orange_160_90", "FinalBG",
                "Bonus1", "Bonus2", "Bonus3", "Bonus4", "Bonus5",
                "bm_tropical_blue", "BG", "bgboss1", "BG_Boss4", "backdrop_5-10",
                "backdrop_tier1", "backdrop2_tier1", "backdrop_sunset", "nightsky");
            Box(dir, 128, 128, "Blackhole");

            dir = "Images/Patterns";
            var patterns = new List<string> { "floor", "pattern03" };
            // Builds pattern_1-1 through pattern_5-10 but skips pattern_4-7, pattern_5-8 and
            // pattern_5-9. That leaves 50 - 3 = 47 names, so with the 2 before and 23 after, 72
            // textures of 128 x 128 are written.
            for (int tier = 1; tier <= 5; tier++)
                for (int n = 1; n <= 10; n++)
                    if (!(tier == 4 && n == 7) && !(tier == 5 && (n == 8 || n == 9)))
                        patterns.Add("pattern_" + tier + "-" + n);
            patterns.AddRange(new[] {
                "bricks_boss2", "bricks_boss2_blue", "boss_1", "Red", "Orange", "Prad", "Prad1",
                "pattern_boss5", "pattern_tier1", "pattern_tier1_tr", "pattern_tier2-1",
                "pattern_tier2-1_gray", "pattern_tier3-1", "pattern_tier3-2", "pattern_tier3-ice",
                "pattern_tier4_rocky", "pattern_tier4_hex", "pattern_tier4_pastel", "pattern_tier5",
                "pattern_tier5_gray", "pattern_tier5_invaders", "pattern_final", "starfield" });
            Box(dir, 128, 128, patterns.ToArray());

            dir = "Images/Cartoon";
            Box(dir, 640, 400, "1", "2", "3", "4", "5", "6", "end1", "end2", "end3", "HelpNote");
            Box(dir, 256, 144, "BG");

            dir = "Images/Edit";
            Box(dir, 32, 32, "cursor", "null");
            Box(dir, 64, 64, "grid", "marchingants");
        }

        /// <summary>
        /// Keyed by the exact dir strings passed to Box; each uint is laid into every pixel as
        /// described on Box.
        /// </summary>
        static readonly Dictionary<string, uint> FolderColours = new Dictionary<string, uint>
        {
            { "Images/Player", 0xFF3C78C8 },
            { "Images/Objects", 0xFFC87878 },
            { "Images/Effects", 0xFF50B4DC },
            { "Images/Bonus", 0xFF5ABE5A },
            { "Images/Hud", 0xFFAA64AA },
            { "Images/Monsters", 0xFF5050BE },
            { "Images/Bosses", 0xFF783C96 },
            { "Images/Backdrops", 0xFF8C6E5A },
            { "Images/Patterns", 0xFF808080 },
            { "Images/Cartoon", 0xFF6478A0 },
            { "Images/Edit", 0xFFA0A064 },
        };

        /// <summary>
        /// Turns a frame count into one horizontal strip: 19 frames gives 1216 x 64.
        /// </summary>
        static void Strip(string dir, int frames, params string[] names)
        {
            Box(dir, frames * FrameSize, FrameSize, names);
        }

        // Colours are packed as in SurfaceFormat.Color: bytes R, G, B, A in memory, i.e. 0xAABBGGRR.
        static void Box(string dir, int width, int height, params string[] names)
        {
            uint colour = FolderColours[dir];
            // One buffer is filled once and reused for every name in the call, since all of them
            // share the same size and folder colour.
            var pixels = new byte[width * height * 4];
            // BitConverter writes in host byte order. On a little-endian host 0xFF3C78C8 is stored
            // as C8 78 3C FF, giving R=0xC8, G=0x78, B=0x3C and A=0xFF.
            for (int i = 0; i < pixels.Length; i += 4)
                BitConverter.TryWriteBytes(new Span<byte>(pixels, i, 4), colour);

            foreach (string name in names)
            {
                // Content for Texture2DReader: format 0, width, height, one mip level, then that
                // level's byte count and its pixel bytes.
                WriteXnb(Path.Combine(dir, name), new[] { "Texture2DReader" }, w =>
                {
                    w.Write(0);
                    w.Write(width);
                    w.Write(height);
                    w.Write(1);
                    w.Write(pixels.Length);
                    w.Write(pixels);
                });
                textureCount++;
            }
        }

        // Each Song .xnb names an .ogg of the same name beside it; the .ogg files are made once with sox.
        static void WriteSongs()
        {
            // Each .xnb stores only the .ogg file name, so these names must match the .ogg files
            // kept in Audio.
            foreach (string name in new[] { "musicsite.example-three-drops", "musicsite.example-bookofthemonkey" })
            {
                // A missing .ogg only prints a warning; the .xnb is still written and Main still
                // returns 0.
                if (!File.Exists(Path.Combine(root, "Audio", name + ".ogg")))
                    Console.Error.WriteLine("warning: Audio/{0}.ogg is missing", name);
                // SongReader reads the .ogg name, then an object whose 7-bit reader index 2
                // selects Int32Reader, the second entry in the list, followed by the integer 1000.
                WriteXnb(Path.Combine("Audio", name), new[] { "SongReader", "Int32Reader" }, w =>
                {
                    w.Write(name + ".ogg");
                    w.Write7BitEncodedInt(2);
                    w.Write(1000);
                });
            }
        }

        /// <summary>
        /// The body is built in memory first because the header must carry the total file length
        /// before the body bytes.
        /// </summary>
        static void WriteXnb(string asset, string[] readers, Action<BinaryWriter> writeContent)
        {
            var body = new MemoryStream();
            var w = new BinaryWriter(body, Encoding.UTF8);
            // Reader table: a count, then each reader's assembly-qualified type name with version
            // 0. List order sets the 1-based indices that the content refers to.
            w.Write7BitEncodedInt(readers.Length);
            foreach (string reader in readers)
            {
                w.Write("Microsoft.Xna.Framework.Content." + reader
                    + ", MonoGame.Framework, Version=3.8.3.0, Culture=neutral, PublicKeyToken=null");
                w.Write(0);
            }
            // Zero shared resources, then reader index 1, which points the primary object at the
            // first listed reader.
            w.Write7BitEncodedInt(0);
            w.Write7BitEncodedInt(1);
            writeContent(w);
            // Flushed before body.Length and ToArray are read, so every written byte is counted.
            w.Flush();

            // asset is relative to root and may contain folders, which are created as needed;
            // File.Create replaces any existing file.
            string path = Path.Combine(root, asset + ".xnb");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = new BinaryWriter(File.Create(path)))
            {
                file.Write(Encoding.ASCII.GetBytes("XNBd"));
                file.Write((byte)5);
                file.Write((byte)1);
                // The header is 4 + 1 + 1 + 4 = 10 bytes, so this is the whole file length: a
                // 200-byte body gives 210.
                file.Write((uint)(10 + body.Length));
                file.Write(body.ToArray());
            }
        }
    }
}
