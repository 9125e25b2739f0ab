using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;

namespace Explosive
{
	/// <summary>
	/// Загрузчик и хранитель игровых уровней.
	/// Основные функции - жонглирование игровыми циклами, выдача уровней по номеру/тиру, подсчет игровых циклов/уровней.
	/// </summary>
    public class MapManager
    {
        public Dictionary<string, String[]> CachedLevels { get { return cachedLevels; } }

        Game1 game;

        /// <summary>
        /// A fixed culture keeps number parsing independent of the player's system locale.
        /// </summary>
        public static CultureInfo CultureInfo = new CultureInfo("en-US");

        public int TierCount = 1;       // номер текущего цикла уровней
        public int StartingTier = 1;    // 1 по умолчанию, мы можем стартовать игру с любого уровня для отладки и тестирования
        public String currentMapFile = "";

        int currentLevel = 0;           // индекс текущего уровня. Можно использовать для прыжка к любому уровню.
        bool playBonusMinigame = false; // toggle to playing/not playing minigame on next level load
        /// <summary>
        /// With two remembered names, a bonus level never repeats either of the last two bonuses
        /// played.
        /// </summary>
        string lastBonus = "";          // бонусные уровни не должны повторяться. эти переменные это контролируют.
        string secLastBonus = "";       // тоже следим за повторами.
        int levelHudCount;              // порядковый номер уровня, увеличивается с каждым уровнем, сбрасывается после босса к 1.

        Dictionary<String, String[]> cachedLevels = new Dictionary<string, string[]>();

        // предкэшированная последовательность уровней для хранения в памяти и быстрой циклической загрузки для бесконечной игры.
        string[] levelsList = new string[]{        
            "1-1_tuff_start_new",
            "?bonus 0", // bonus level

            "minimaze",
            "?bonus 0", // bonus level

            "level2",
            "?bonus 0", // bonus level

            "little_bubble",
            "?bonus 0", // bonus level

            "level0001_block",
            "?bonus 0", // bonus level

            "test",
            "?bonus 0", // bonus level

            "miner2049",
            "?bonus 0", // bonus level

            "flamer_start4",
            "?bonus 0", // bonus level

            "key_factor_nodoors",
            "?bonus 0", // bonus level

            "up",
            "?bonus 0", // bonus level

            "boss_1",
            "heres_da_flamah",
            "?bonus 1", // bonus level

            "bomber_plaza_nodoors",
            "?bonus 1", // bonus level

            "square_one",
            "?bonus 1", // bonus level

            "vertical_2",
            "?bonus 1", // bonus level

            "blocky1",
            "?bonus 1", // bonus level

            "big_bubble",
            "?bonus 1", // bonus level

	        "two_rooms_nodoors",
            "?bonus 1", // bonus level

            "its_me_katz",
            "?bonus 1", // bonus level

            "octagon",
            "?bonus 1", // bonus level

            "chinese_box",
            "?bonus 1", // bonus level

            "boss_2",
            "sno_ramps2",
            "?bonus 1", // bonus level

            "row",
            "?bonus 1", // bonus level

            "bombers_1",
            "?bonus 1", // bonus level
            "volcano_stairs",
            "?bonus 1", // bonus level
            "vertical_1",
            "?bonus 1", // bonus level

            "rocket_jumper",
            "?bonus 1", // bonus level

            "crank_it_up",
            "?bonus 1", // bonus level

            "circle",
            "?bonus 1", // bonus level

            "skyscraper",
            "?bonus 1", // bonus level

            "scivol",
            "?bonus 1", // bonus level

            "boss_3_d1",
            "the_cave",
            "?bonus 2", // bonus level

            "beehive",
            "?bonus 2", // bonus level

            "kitty_dangerous",
            "?bonus 2", // bonus level

            "the_leaning_tower",
            "?bonus 2", // bonus level

            "shattered_level",
            "?bonus 2", // bonus level

            "windy_land",
            "?bonus 2", // bonus level

	        "wave",
            "?bonus 2", // bonus level

            "crowd",
            "?bonus 2", // bonus level

            "egg",
            "?bonus 2", // bonus level

            "quantum_leap_full",
            "?bonus 2", // bonus level

            "boss_4_nobomb",
            "cross_fire",
            "?bonus 2", // bonus level

            "sausages",
            "?bonus 2", // bonus level

            "tube",
            "?bonus 2", // bonus level
            
            "zigzag",
            "?bonus 2", // bonus level

            "sewers",
            "?bonus 2", // bonus level

            "invaders_horizontal",
            "?bonus 2", // bonus level

            "heavy_gear",
            "?bonus 2", // bonus level
            "open_space",
            "?bonus 2", // bonus level
	        "wide_screen",
            "?bonus 2", // bonus level
            "ladder_up",
            "?bonus 2", // bonus level
            "boss_5",
        };

        public MapManager(Game1 g)
        {
            game = g;
            PrecacheMaps();
        }


        /// <summary>
        /// Сгенерировать строку Tier-Level, типа "1-1", "3-Boss", "1-3".
        /// </summary>
        /// <returns></returns>
        public string GetLevelString()
        {
            // newTier is set when a boss map loads, so a boss level shows as "2-Boss" instead of
            // its count.
            return GetLevelString(TierCount, IsBossLevel ? 0 : LevelCount);
        }

        /// <summary>
        /// Сгенерировать строку Tier-Level, типа "1-1", "3-Boss", "1-3".
        /// </summary>
        /// <param name="tier"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public string GetLevelString(int tier, int level)
        {
            return tier.ToString() + "-" + (level == 0 ? "Boss" : level.ToString());
        }

		/// <summary>
		/// Load first map. Check starting tier and give mapFile name needed.
        /// Returns the map name to start with. If you already have a map name a GamePhase wants to play,
        /// just pass it to the function, and it will return back to you.
		/// </summary>
        /// <returns>Starting map name.</returns>
        public String StartCycle(String mapFile)
        {
            // выбираем карту для запуска
            if (mapFile == null)
            {
                newTier = false;
                levelHudCount = 1;
                if (StartingTier == 1)
                {
                    currentLevel = 1;
                    return currentMapFile = levelsList[0];
                }
                else
                {
                    currentLevel = 0;
                    TierCount = 1;
                    // Skips entries until StartingTier - 1 boss maps are passed; StartingTier 3
                    // returns the level after the second boss, and a value above the boss count
                    // runs off the list.
                    while (TierCount < StartingTier)
                    {
                        // This match is exact on "boss"; other checks use "boss_".
                        if (levelsList[currentLevel].StartsWith("boss"))
                            TierCount++;
                        currentLevel++;
                    }
                    return currentMapFile = levelsList[currentLevel++];
                }
            }
            // или то, что просит GamePhase 
            else
            {
                return mapFile;
            }
        }

        private void LoadMapFromCache(String mapFile)
        {
        }
        /// <summary>
        /// Generate the level path name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private String MakeMapFileName(String name)
        {
            return System.IO.Path.Combine(AppContext.BaseDirectory, "Content", "Levels", name + ".lvl");
        }

        /// <summary>
        /// Load the map.
        /// </summary>
        /// <param name="name">Map name.</param>
        public void LoadMap(String name)
        {
            // Cached names are started with the cached flag; any other name is turned into a .lvl
            // path and read from disk.
            if (cachedLevels.ContainsKey(name))
            {
                currentMapFile = name;
                game.StartGame(currentMapFile, game.Player, true);
            }
            else
            {
                currentMapFile = MakeMapFileName(name);
                game.StartGame(currentMapFile, game.Player, false);
            }
        }

        /// <summary>
        /// Вызывается для запуска игры бонуса. Вызывается из NextLevel.
        /// </summary>
        /// <param name="level"></param>
        public void PlayBonusMinigame(int level)
        {
            string bonus;
            do
            {
                // выбираем бонус из колоды, и обеспечиваем равномерную разброску по сложности качалкой FRnd()
                while (level > 0)
                {
                    if (Utils.FRnd() < 0.5f)
                        level--;
                    else
                        break;
                }
                // The level argument must lie between 0 and 2, the rows of bonusTier.
                string[] bonuses = bonusTier[level];
                // выбираем карту бонусов, но учитываем, что последние 2 бонуса не должны повторяться,
                bonus = bonuses[Utils.Rnd(bonuses.Length)];
            }
            while (bonus == lastBonus || bonus == secLastBonus);
            LoadMap(bonus);
            secLastBonus = lastBonus;
            lastBonus = bonus;


        }

        /// <summary>
        /// Load next level.
        /// </summary>
        public void NextLevel()
        {
            NextLevel(true);
        }

        public void NextLevel(bool playBonus)
        {
            string levelName;

            // With playBonus false, "?bonus" entries are skipped until a real map is found.
            while (true)
            {
                // The end of the list wraps to the start, as in NextTier.
                if (currentLevel == levelsList.Length)
                {
                    currentLevel = 0;
                    TierCount = 0;
                }
                levelName = levelsList[currentLevel++];

                // если след. уровень - начало сборника бонусов...
                if (levelName.StartsWith("?bonus"))
                {
                    if (playBonus)
                    {
                        // The text after "?bonus" is parsed as the tier, so "?bonus 2" gives 2.
                        int level = int.Parse(levelName.Substring(6));
                        PlayBonusMinigame(level);
                        this.CheckSong(levelName);
                        return;
                    }
                } else
                    break;
            }

            // если следующий уровень - босс, генерим босса и сбрасываем инфо в HUDе о циклах и уровнях
            if (levelName.StartsWith("boss"))
            {
                Player player = game.Player;
                // A boss level refills the player's health; an ordinary level restores one point.
                // The refill comes before the boss's game master records the starting health.
                if (player != null && player.health < player.maxHealth)
                {
                    player.health = player.maxHealth;
                }
                LoadMap(levelName);
                // A trial run stops at the first boss: its arena shows, paused under the trial panel.
                if (levelName == "boss_1" && Guide.IsTrialMode)
                    game.TrialLimitReached = true;
                this.CheckSong(levelName);
                newTier = true;
            }
            // если следующий уровень не босс
            else
            {
                if (game.Player != null && game.Player.health < game.Player.maxHealth)
                {
                    game.Player.health++;
                }
                LoadMap(levelName);
                // The first ordinary level after a boss starts a new tier with its count back at
                // 1.
                if (newTier)
                {
                    newTier = false;
                    levelHudCount = 0;
                    TierCount++;
                }
                levelHudCount++;
                this.CheckSong(levelName);
            }
        }

        private void CheckSong(String s)
        {
            Song song = null;
            if (s.StartsWith("boss_"))
            {
                song = game.BossSong;
            }
            else 
            {
                song = game.GameSong;
            }
            // A song is restarted only when it changes, so consecutive levels keep playing the
            // same track.
            if (song != game.CurrentSong)
            {
                game.PlaySong(song);
            }
        }

        /// <summary>
        /// Load next tier.
        /// </summary>
        public void NextTier()
        {
            String s;
            do
            {
                s = levelsList[currentLevel++];
                // Reaching the end of the list wraps to the start with TierCount 0, which the
                // NextLevel call raises to 1.
                if (currentLevel == levelsList.Length)
                {
                    currentLevel = 0;
                    TierCount = 0;
                }
            }
            while (!s.StartsWith("boss_") && currentLevel != 0);
            newTier = true;
            NextLevel();
        }

        /// <summary>
        /// Go to a certain level even if it is pretty random now.
        /// </summary>
        /// <param name="tier"></param>
        /// <param name="level"></param>
        public void GotoLevel(int tier, int level)
        {
            currentLevel = 0;
            TierCount = 0;
            int currentTier = 0;

            // finding boss with given tier
            while (currentTier < tier - 1)
            {
                if (levelsList[currentLevel++].StartsWith("boss_"))
                    currentTier++;
            }
            
            // finding level with given number
            if (level == 0)
            {
                // the level being searched is boss
                newTier = true;
                while (!levelsList[currentLevel].StartsWith("boss_"))
                    currentLevel++;
            }
            else
            {
                newTier = false;
                // the level count is decreased by the count of reserved prefixed levels

                int levelsCount = 0;

                // Only entries without a reserved prefix count, so level 3 is the third ordinary
                // map after the chosen boss.
                while (levelsCount <= level)
                {
                    bool inc = true;

                    foreach (var prefix in reservedPrefixes)
                        if (levelsList[currentLevel].StartsWith(prefix))
                        {
                            inc = false;
                            break;
                        }

                    if (inc)
                        levelsCount++;

                    if (levelsCount < level)
                        currentLevel++;
                }
            }

            TierCount = tier;
            levelHudCount = level;

            LoadMap(levelsList[currentLevel++]);
            
        }

        private void AddToCache(String s)
        {
            FileReader fr = new FileReader(MakeMapFileName(s));
            cachedLevels[s] = fr.Tokens;
        }

        const string PrefixBoss = "boss_";
        const string PrefixBonus = "bonus_";
        const string PrefixBuilt = "?bonus";
        static string[] reservedPrefixes = { PrefixBoss, PrefixBonus, PrefixBuilt };

        static string[][] bonusTier = {
            new string[] { "bonus_bomb_0", "bonus_bomb_1", "bonus_bomb_2", "bonus_bomb_b0", "bonus_bomb_b1", "bonus_bomb_b2", 
                                    "bonus_bb_0", "bonus_bb_1", "bonus_bb_rnd_0", "bonus_bb_rnd_1" },
            new string[] { "bonus_bomb_c0", "bonus_bomb_d0", "bonus_bb_2", "bonus_bb_vault", "bonus_bomb_bounce1" },
            new string[] { "bonus_bb_tee0", "bonus_bb_tee_b0", "bonus_bomb_3", "bonus_bomb_4", "bonus_bb_bounce", "bonus_bomb_bbounce" }};


        /// <summary>
        /// Precache level files at the game startup for faster level loading and stuttering removal.
        /// </summary>
        private void PrecacheMaps()
        {
            for (int i = 0; i < bonusTier.Length; i++)
                for (int j = 0; j < bonusTier[i].Length; j++)
                    AddToCache(bonusTier[i][j]);
            // Entries starting with "?" are bonus placeholders, not files, so they are not cached.
            for (int i = 0; i < levelsList.Length; i++)
                if (!levelsList[i].StartsWith("?"))
                    AddToCache(levelsList[i]);
        }

        /// <summary>
        /// Reset the level counters. Call if you need to restart cycle.
        /// </summary>
        public void ResetCounters()
        {
        }

        public int LevelCount { get { return levelHudCount; } set { levelHudCount = value; } }
        bool newTier;

        public bool IsBossLevel { get { return newTier; } }

        public PatternsManager Patterns
        {
            get { return game.Patterns; }
        }
    }
}
