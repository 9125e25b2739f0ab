/*
 * Runs a boss stage. The constructor spawns a Boss2 and records the player's health and lives.
 * Each Update clamps the player to the left part of the arena and then calls whichever phase
 * method UpdateFunc holds, in the order Start, Base, End. Base keeps a big bomb in play, and when
 * the boss's health reaches zero it awards gems and starts a countdown; End moves to the next
 * level once that countdown ends. DrawHud reads the same timer to show the results, and it also
 * plays the win jingle and freezes the player once the timer passes zero.
 */
using Explosive.Monsters;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
  public class GameBoss2: IGameMaster
  {
    private delegate void UpdateDelegate(float dt);
    
    private const int FlawlessGems = 3;
    private const float MaxFightTime = 60.0f;
    private const int QuickGems = 7;

    private int startingHealth;
    private int startingLives;
    /// <summary>
    /// Holds the player's big-bomb multiplier saved by SetPlayerInitialParameters; Update_End
    /// writes it back, so that call has to come before the boss dies or 0 is restored.
    /// </summary>
    private float saveMul;
    /// <summary>
    /// Seconds since the first Update; only its value at the moment the boss dies feeds the gem
    /// count.
    /// </summary>
    private float fightTime = 0.0f;
    
    private bool ginglePlayed = false;
    
    private bool showResults = false;
    /// <summary>
    /// Set to 10 when the boss dies and counted down by Update_End to -6, so the results last 16
    /// seconds: from 10 to 6 only the win text shows, from 6 to 0 the bonus line is added, and
    /// below 0 the flashing stage message is added.
    /// </summary>
    private float timer = 0.0f;
    
    private UpdateDelegate UpdateFunc = null;
    
    private Game1 game;
    private Boss2 boss;
    
    public GameBoss2(Game1 g)
    {
      game = g;
      boss = new Boss2(game, new Vector2(22.5f, 14.7f));
      game.AddObject(boss);
      UpdateFunc = Update_Start;
      
      startingHealth = game.Player.health;
      startingLives = game.Player.Lives;
    }
    
    /// <summary>
    /// Ignores p and works on game.Player: lowers the big-bomb multiplier to 0.7 for the fight and
    /// clears Jackpot.
    /// </summary>
    public void SetPlayerInitialParameters(Player p)
    {
      saveMul = game.Player.BigBombExplosionMultiplier;
      game.Player.BigBombExplosionMultiplier = 0.7f;
      game.Player.Jackpot = 0;
    }

    public void Update(float dt)
    {
      // Enforce boundaries on the player
      if (game.Player.Centre.X > 14.5f)
      {
        game.Player.Centre = new Vector2(14.5f, game.Player.Centre.Y);
      }
      
      if (UpdateFunc != null)
      {
        UpdateFunc(dt);
      }
      
      fightTime += dt;
    }

    public void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
    {
    }
    
    public void DrawHud(GraphicsDeviceManager graphics, SpriteBatch batch)
    {
      if (showResults)
      {
        Hud.DrawTextCentered(batch, "YOU WIN!!!", 400.0f, Color.Yellow);
        
        if (timer <= 6.0f)
        {
          Hud.DrawTextCentered(batch, "Bonus: 10 000", 500.0f, Color.Yellow, 1.5f);
          
          if (timer < 0.0f)
          {
            // Toggles every seventh of a second; (int) truncates toward zero on the negative
            // timer, so -0.2 gives -1 and yellow, while -0.3 gives -2 and red.
            bool flash = (((int)(timer * 7.0f)) & 1) == 0;
            Hud.DrawTextCentered(batch, "Moving To Next Stage", 600.0f,
              flash ? Color.Red : Color.Yellow, 1.5f);
            
            // Runs once, on the first HUD draw after the timer goes negative, so the jingle and
            // the freeze on moving, jumping and shooting happen while drawing rather than in
            // Update.
            if (ginglePlayed == false)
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
    
    private void Update_Start(float dt)
    {
      // Only hands over to Update_Base, so the fight logic starts one frame later.
      UpdateFunc = Update_Base;
    }
    
    private void Update_Base(float dt)
    {
      if (boss.Health <= 0)
      {
        showResults = true;
        timer = 10.0f;
        UpdateFunc = Update_End;
        
        // Seven gems up to 60 seconds; past that it is 6 minus the whole 5-second steps over the
        // limit, so 60.1 s gives 6 and 72 s gives 6 - (int)2.4 = 4. From 90 s on the count is 0 or
        // less and no time gems spawn.
        int numGems = QuickGems;
        if (fightTime > MaxFightTime)
        {
          numGems = 6 - (int)((fightTime - MaxFightTime) / 5.0f);
        }
        if (numGems > 0)
        {
          game.bonusManager.SpawnSpecialGem((int)GemBonus.SpecialGem.Time,
            boss.GetBonusSpawnPoint(), numGems);
        }

        // Flawless gems spawn only when health and lives both still equal the values captured in
        // the constructor.
        if (game.Player.health == startingHealth
          && game.Player.Lives == startingLives)
        {
          game.bonusManager.SpawnSpecialGem((int)GemBonus.SpecialGem.Flawless,
            boss.GetBonusSpawnPoint(), FlawlessGems);
        }
      }
      else
      {
        // Keep up a continual bomb, so the player can always shoot
        bool bombFound = false;
        foreach (GameObject go in game.ActiveObjects)
        {
          if (go is BigBomb)
          {
            bombFound = true;
            break;
          }
        }
        
        if (bombFound == false)
        {
          // Spawn a big bomb
          BigBomb bomb = new BigBomb(game, new Vector2(5.0f, 2.0f),
            Vector2.UnitY, 1.0f);
          // The refill bomb yields no bonuses or combos.
          bomb.SpawnBonuses = false;
          bomb.AllowCombos = false;
          
          game.AddObject(bomb);
        }
      }
      
      // Second, tighter clamp that uses the player's radius: the right edge stays just under X =
      // 15, so a radius of 0.5 puts the centre at most at 14.49999. It also runs on the frame the
      // boss dies.
      Player p = game.Player;
      const float EdgeX = 15.0f;
      if (p.Centre.X + p.Radius > EdgeX)
      {
        p.Centre = new Vector2(EdgeX - 0.00001f - p.Radius, p.Centre.Y);
      }
    }

    private void Update_End(float dt)
    {
      timer -= dt;
      if (timer <= -6.0f)
      {
        // Once the timer reaches -6, restores the multiplier, pays the 10000 shown on the HUD and
        // advances the level.
        game.Player.BigBombExplosionMultiplier = saveMul;
        game.Player.Score += 10000;
        game.NextLevel();
      }
    }
  }
}
