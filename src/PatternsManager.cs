using System;
using System.Collections.Generic;

#if XBOX360
#endif

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Explosive
{
    public struct PatternDef
    {
        public String name;
        public Texture2D texture;

        public PatternDef(String name,Texture2D tex)
        {
            this.name = name;
            this.texture = tex;
        }
    }

    public class PatternsManager
    {
        private Dictionary<String, Texture2D> _textures;
        private String _patternsPath;

        private String[] tier1PatternFiles =
        {
            "pattern_1-1",
            "pattern_1-2",
            "pattern_1-3",
            "pattern_1-4",
            "pattern_1-5",
            "pattern_1-6",
            "pattern_1-7",
            "pattern_1-8",
            "pattern_1-9",
            "pattern_1-10",
        };

        private String[] tier2PatternFiles =
        {
            "pattern_2-1",
            "pattern_2-2",
            "pattern_2-3",
            "pattern_2-4",
            "pattern_2-5",
            "pattern_2-6",
            "pattern_2-7",
            "pattern_2-8",
            "pattern_2-9",
            "pattern_2-10",
        };

        private String[] tier3PatternFiles =
        {
            "pattern_3-1",
            "pattern_3-2",
            "pattern_3-3",
            "pattern_3-4",
            "pattern_3-5",
            "pattern_3-6",
            "pattern_3-7",
            "pattern_3-8",
            "pattern_3-9",
            "pattern_3-10",
        };

        private String[] tier4PatternFiles =
        {
            "pattern_4-1",
            "pattern03",
            "pattern_4-2",
            "pattern_4-3",
            "pattern_4-4",
            "pattern_4-5",
            "pattern_4-6",
            "pattern_4-8",
            "pattern_4-9",
            "pattern_4-10",
        };

        private String[] tier5PatternFiles =
        {
            "pattern_5-1",
            "pattern_5-2",
            "pattern_5-3",
            "pattern_5-4",
            "pattern_5-5",
            "pattern_5-6",
            "pattern_5-7",
            "pattern_5-10",
        };

        private String[] bonusPatterns =
        {
            "pattern"
        };

        private String[] bonusPatternList =
        {
            "pattern_1-1",
            "pattern_1-2",
            "pattern_1-3",
            "pattern_1-5",
            "pattern_1-8",
            "pattern_1-9",
            "pattern_2-1",
            "pattern_2-5",
            "pattern_2-6",
            "pattern_2-7",
            "pattern_3-4",
            "pattern_3-5",
            "pattern_3-7",
        };

        private List<String> currentPatternList = new List<String>();

        private int currentPattern;

        private Texture2D floorTexture;

        private int currentLevelPattern;

        private int currentBonusPattern;

        private String[] levelPatternList;

        private Dictionary<String, Texture2D> _bitmaps = new Dictionary<string, Texture2D>();
        private String _bitmapsPath;

        public Dictionary<String, Texture2D> Patterns
        {
            get { return _textures; }
        }

        public Texture2D FloorTexture
        {
            get { return floorTexture; }
        }

        public Texture2D GetTexture(String s)
        {
            return _textures[s];
        }

        private void AddPattern(ContentManager content, String s)
        {
            if (!_textures.ContainsKey(s))
            {
                _textures[s] = content.Load<Texture2D>(_patternsPath + s);
            }

            currentPatternList.Add(s);
        }

        public PatternDef GetNextPattern()
        {
           
            currentPattern++;
            if (currentPattern == currentPatternList.Count)
            {
                currentPattern = 0;
            }
            return new PatternDef(currentPatternList[currentPattern], _textures[currentPatternList[currentPattern]]);
        }

        public PatternDef GetPrevPattern()
        {
            currentPattern--;
            if (currentPattern < 0)
            {
                currentPattern = currentPatternList.Count - 1;
            }
            return new PatternDef(currentPatternList[currentPattern], _textures[currentPatternList[currentPattern]]);
        }

        public PatternDef GetNextLevelPattern()
        {
            currentLevelPattern++;
            if (currentLevelPattern == levelPatternList.Length)
            {
                currentLevelPattern = 0;
            }
            return new PatternDef(levelPatternList[currentLevelPattern], _textures[levelPatternList[currentLevelPattern]]);
        }

        public PatternDef GetPrevLevelPattern()
        {
            currentLevelPattern--;
            if (currentLevelPattern < 0)
            {
                currentLevelPattern = levelPatternList.Length - 1;
            }
            return new PatternDef(levelPatternList[currentLevelPattern], _textures[levelPatternList[currentLevelPattern]]);
        }

        public PatternDef GetNextBonusPattern()
        {
            currentBonusPattern++;
            if (currentBonusPattern == bonusPatternList.Length)
            {
                currentBonusPattern = 0;
            }
            return new PatternDef(bonusPatternList[currentBonusPattern], _textures[bonusPatternList[currentBonusPattern]]);
        }

        public PatternDef GetPrevBonusPattern()
        {
            currentBonusPattern--;
            if (currentBonusPattern < 0)
            {
                currentBonusPattern = bonusPatternList.Length - 1;
            }
            return new PatternDef(bonusPatternList[currentBonusPattern], _textures[bonusPatternList[currentBonusPattern]]);
        }

        public PatternDef GetRandomBonusPattern()
        {
            int index = Utils.Rnd(bonusPatternList.Length);
            return new PatternDef(bonusPatternList[index], _textures[bonusPatternList[index]]);
        }


        public PatternsManager(ContentManager content)
        {
            _patternsPath = "Images/Patterns/";

            floorTexture = content.Load<Texture2D>("Images/Patterns/floor");

            levelPatternList = tier1PatternFiles;

            _textures = new Dictionary<string, Texture2D>();
            foreach (String s in tier1PatternFiles)
            {
                AddPattern(content, s);
            }

            foreach (String s in tier2PatternFiles)
            {
                AddPattern(content, s);
            }

            foreach (String s in tier3PatternFiles)
            {
                AddPattern(content, s);
            }

            foreach (String s in tier4PatternFiles)
            {
                AddPattern(content, s);
            }

            foreach (String s in tier5PatternFiles)
            {
                AddPattern(content, s);
            }

            AddPattern(content, "bricks_boss2");
            AddPattern(content, "bricks_boss2_blue");

            AddPattern(content, "boss_1");

            AddPattern(content, "Red");
            AddPattern(content, "Orange");
            AddPattern(content, "Prad");
            AddPattern(content, "Prad1");
            AddPattern(content, "pattern_boss5");

            AddPattern(content, "pattern_tier1");
            AddPattern(content, "pattern_tier1_tr");
            AddPattern(content, "pattern_tier2-1");
            AddPattern(content, "pattern_tier2-1_gray");
            AddPattern(content, "pattern_tier3-1");
            AddPattern(content, "pattern_tier3-2");
            AddPattern(content, "pattern_tier3-ice");

            AddPattern(content, "pattern_tier4_rocky");
            AddPattern(content, "pattern_tier4_hex");
            AddPattern(content, "pattern_tier4_pastel");

            AddPattern(content, "pattern_tier5");
            AddPattern(content, "pattern_tier5_gray");
            AddPattern(content, "pattern_tier5_invaders");

            AddPattern(content, "pattern_final");
            AddPattern(content, "starfield");

            LoadBitmaps(content);
        }

        private void AddBitmap(ContentManager content, String s)
        {
            if (!_bitmaps.ContainsKey(s))
            {
                _bitmaps[s] = content.Load<Texture2D>(_bitmapsPath + s);
            }
        }

        public Texture2D GetBackdropImage(String s)
        {
            return _bitmaps[s];
        }

        private void LoadBitmaps(ContentManager content)
        {
            _bitmapsPath = "Images/Backdrops/";
            AddBitmap(content, "Orange_160_90");
            AddBitmap(content, "bm_tropical_blue");
            AddBitmap(content, "BG");
            AddBitmap(content, "bgboss1");
            AddBitmap(content, "BG_Boss4");
            AddBitmap(content, "Bonus1");
            AddBitmap(content, "Bonus2");
            AddBitmap(content, "Bonus3");
            AddBitmap(content, "Bonus4");
            AddBitmap(content, "Bonus5");
            AddBitmap(content, "backdrop_5-10");
            AddBitmap(content, "backdrop_tier1");
            AddBitmap(content, "backdrop2_tier1");
            AddBitmap(content, "backdrop_sunset");
            AddBitmap(content, "nightsky");
        }

    }
}
