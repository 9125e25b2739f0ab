/*
 * Runs the third boss fight: the constructor adds the boss and records the player's health and
 * lives, and Update calls whichever phase handler UpdateFunc holds while adding to the fight time.
 * During the fight a new bomb is added, on alternating sides, whenever none is active. When the
 * boss dies, reward gems spawn, DrawHud shows the results, and after a countdown the score bonus
 * is paid and the next level loads.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Explosive.Monsters;
using Microsoft.Xna.Framework.Input;


namespace Explosive
{
    public class GameBoss3 : IGameMaster
    {
        const float MaxFightTime = 60f;
        const int FlawlessGems = 3;
        const int QuickGems = 7;

        delegate void UpdateDelegate(float dt);
        /// <summary>
        /// Holds the current phase: Update_Start switches to Update_Base on its first call, and a
        /// dead boss switches it to Update_End.
        /// </summary>
        UpdateDelegate UpdateFunc;

        /// <summary>
        /// GetBombPos flips this before reading it, so starting at true sends the first bomb to
        /// RightPos and later ones alternate.
        /// </summary>
        private bool left = true;

        int startingHealth;
        int startingLives;
        Game1 game;
        float fightTime = 0;

        Boss3 boss;
        Vector2 LeftPos = new Vector2(6, 16.5f);
        Vector2 RightPos = new Vector2(24, 16.5f);

        bool ginglePlayed;
        bool showResults;
        float timer;


        public GameBoss3(Game1 g)
        {
            game = g;
            boss = new Boss3(game, new Vector2(15f, 9f));
            game.AddObject(boss);

            UpdateFunc = Update_Start;

            startingHealth = game.Player.health;
            startingLives = game.Player.Lives;
        }

		public void SetPlayerInitialParameters(Player p) 
		{			
			game.Player.Jackpot = 0;
		}


        public void Update(float dt)
        {
            if (UpdateFunc != null)
                UpdateFunc(dt);

            fightTime += dt;
        }


        public void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
        {

        }


        public void DrawHud(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
            if (showResults)
            {
                // Results
                
                Hud.DrawTextCentered(batch, "YOU WIN!!!",
                    400, Color.Yellow);

                // The timer starts at 10, so the bonus line shows 4 seconds after the win and the
                // flashing message shows from 10 seconds on.
                if (timer <= 6f)
                {
					Hud.DrawTextCentered(batch, "Bonus: 10 000 pts",
                        500, Color.Yellow, 1.5f);

                    if (timer < 0)
                    {
                        // Flips about seven times a second: at timer -0.1, (int)-0.7 is 0, which
                        // is even, so red; at -0.2, (int)-1.4 is -1, which is odd, so yellow.
                        bool flash = (((int)(timer * 7)) & 1) == 0;
                        Hud.DrawTextCentered(batch, "Moving To Next Stage",
                            600, flash? Color.Red : Color.Yellow, 1.5f);

                        // The flag makes this run once: the song gives way to the jingle and
                        // player control stays locked for the rest of the countdown.
                        if (!ginglePlayed)
                        {
                            game.StopSong();
                            game.soundBank.PlayCue("boss_winner");
                            ginglePlayed = true;

                            game.Player.CanMove = false;
                            game.Player.CanJump = false;
                            game.Player.CanShoot = false;
                        }
                    }
                }
            }
        }


        void Update_Start(float dt)
        {
            UpdateFunc = Update_Base;
        }


        void Update_Base(float dt)
        {                     
            if (boss.Health <= 0)
            {
                showResults = true;
                timer = 10f;
                UpdateFunc = Update_End;

                // Up to 60 s gives 7 gems; past that, 72 s gives 6 - (int)(12/5) = 4, and from 90
                // s on the result is 0 or less, so no time gems spawn.
                int gems = QuickGems;
                if (fightTime > MaxFightTime)
                    gems = 6 - (int)((fightTime - MaxFightTime)/5f);

                if (gems > 0)
                {
                    game.bonusManager.SpawnSpecialGem((int)GemBonus.SpecialGem.Time, boss.GetBonusSpawnPoint(), gems);
                }

                // Flawless gems need health and lives both unchanged from the values the
                // constructor recorded.
                if (game.Player.health == startingHealth && game.Player.Lives == startingLives)
                {
                    game.bonusManager.SpawnSpecialGem((int)GemBonus.SpecialGem.Flawless, boss.GetBonusSpawnPoint(), FlawlessGems);
                }
            }
                        
            // This still runs on the frame the boss dies; whenever no BigBomb is among the active
            // objects, a new one is added.
            bool hasBomb = false;

            foreach (GameObject obj in game.ActiveObjects)
            {
                if (obj is BigBomb)
                {
                    hasBomb = true;
                    break;
                }
            }

            if (!hasBomb)
            {
                BigBomb b = new BigBomb(game, GetBombPos(), Vector2.UnitY, 1f);
                b.SpawnBonuses = false;
                b.AllowCombos = false;
                b.IdleTime = 120f;
                game.AddObject(b);
            }
        }

        Vector2 GetBombPos()
        {
            left = !left;
            if (left)
            {
                return LeftPos;
            }
            else
            {
                return RightPos;
            }
        }

        void Update_End(float dt)
        {
            timer -= dt;

            // Fires once the timer has dropped from 10 to -6, which is 16 seconds after the boss
            // dies.
            if (timer <= -6f)
            {
                game.Player.Score += 10000;
                game.NextLevel();
            }
        }
    }
}
