/*
 * Runs the fight as a step machine: Update calls whichever step UpdateFunc holds, then adds dt to
 * fightTime, so the fight clock keeps running through the results too. The constructor adds the
 * boss and records the player's health and lives. The start step hands over to Update_Base, which
 * polls the boss's health. On the kill, Update_End counts timer down from 10, and DrawHud reads
 * that same timer to stage its text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Explosive.Monsters;


namespace Explosive
{
    /// <summary>
    /// First boss fight. Boss1 drops its own big bombs, so this master only waits for the kill,
    /// then spawns the time and no-damage gems and after the results screen adds 10 000 points
    /// and moves to the next level.
    /// </summary>
    public class GameBoss1 : IGameMaster
    {
        const float MaxFightTime = 60f;
        const int FlawlessGems = 3;
        const int QuickGems = 7;

        delegate void UpdateDelegate(float dt);
        UpdateDelegate UpdateFunc;

        int startingHealth;
        int startingLives;
        Game1 game;
        float fightTime = 0;

        Boss1 boss;

        bool ginglePlayed;
        bool showResults;
        float timer;


        public GameBoss1(Game1 g)
        {
            game = g;
            boss = new Boss1(game);
            game.AddObject(boss);

            UpdateFunc = Update_Start;

            // These are baselines for the flawless check in Update_Base: losing any health or any
            // life before the kill withholds the FlawlessGems.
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
                Hud.DrawTextCentered(batch, "YOU WIN!!!",
                    400, Color.Yellow);

                // timer starts at 10, so the bonus line appears 4 s after the kill, and the
                // flashing line appears 10 s after it, once timer drops below 0.
                if (timer <= 6f)
                {
                    Hud.DrawTextCentered(batch, "Bonus: 10 000",
                        500, Color.Yellow, 1.5f);

                    if (timer < 0)
                    {
                        // The colour flips every 1/7 s. At timer -0.1, (int)-0.7 is 0, which is
                        // even, so the line is red; at -0.2, (int)-1.4 is -1, which is odd, so it
                        // is yellow.
                        bool flash = (((int)(timer * 7)) & 1) == 0;
                        Hud.DrawTextCentered(batch, "Moving To Next Stage",
                            600, flash ? Color.Red : Color.Yellow, 1.5f);

                        // ginglePlayed limits the jingle and the player freeze to the first drawn
                        // frame with timer below 0.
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
                // Leaving Update_Base here makes the kill count once, even though boss.Health
                // stays at or below 0 afterwards.
                UpdateFunc = Update_End;

                // Up to MaxFightTime the reward is QuickGems; after that it starts one lower and
                // loses one per 5 seconds, so none spawn from 95 s on.
                int gems = QuickGems;
                if (fightTime > MaxFightTime)
                    gems = QuickGems - 1 - (int)((fightTime - MaxFightTime) / 5f);

                if (gems > 0)
                {
                    game.bonusManager.SpawnSpecialGem((int)GemBonus.SpecialGem.Time, boss.GetBonusSpawnPoint(), gems);
                }

                if (game.Player.health == startingHealth && game.Player.Lives == startingLives)
                {
                    game.bonusManager.SpawnSpecialGem((int)GemBonus.SpecialGem.Flawless, boss.GetBonusSpawnPoint(), FlawlessGems);
                }
            }
        }

        void Update_End(float dt)
        {
            timer -= dt;

            // timer began at 10, so the score and the level change come 16 s after the kill,
            // matching the "Bonus: 10 000" text in DrawHud.
            if (timer <= -6f)
            {
                game.Player.Score += 10000;
                game.NextLevel();
            }
        }
    }
}
