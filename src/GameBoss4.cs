/*
 * Runs the fourth boss fight. It adds the boss and records the player's health and lives, then
 * steps a small state machine held in UpdateFunc: Start, then Base, then End. Base waits for the
 * boss's health to reach zero, spawns the reward gems and starts a 10-second results timer.
 * DrawHud reveals the results in stages as that timer falls. End adds the bonus score and moves to
 * the next level once the timer reaches -6.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Explosive {
  public class GameBoss4 : IGameMaster {
    private const int FlawlessGems = 4;
    private const float MaxFightTime = 70f;
    private const int QuickGems = 10;
    private int startingHealth;
    private int startingLives;
    private float fightTime;
    private bool ginglePlayed;
    private bool showResults;
    private float timer;
    private UpdateDelegate UpdateFunc;
    private Game1 game;
    private Explosive.Monsters.Boss4 boss;
    public GameBoss4(Game1 g) {
      this.game = g;
      this.boss = new Explosive.Monsters.Boss4(this.game, new Vector2(15f, 9f));
      this.game.AddObject(this.boss);
      this.UpdateFunc = new UpdateDelegate(this.Update_Start);
      this.startingHealth = this.game.Player.health;
      this.startingLives = this.game.Player.Lives;
    }
    public void SetPlayerInitialParameters(Player p) {
      this.game.Player.Jackpot = 0;
    }
    public void Update(float dt) {
      if (this.UpdateFunc != null) {
        this.UpdateFunc(dt);
      }
      // fightTime grows on every call, even after the boss dies, but it is read only once, at the
      // moment of the kill.
      this.fightTime += dt;
    }
    public void Draw(GraphicsDeviceManager graphics, SpriteBatch batch) {
    }
    public void DrawHud(GraphicsDeviceManager graphics, SpriteBatch batch) {
      if (this.showResults) {
        Hud.DrawTextCentered(batch, "You WIN!!", 400f, Color.Yellow);
        // The timer starts at 10, so the bonus line appears 4 s after the kill and the blinking
        // "Moving To Next Stage" line appears after 10 s.
        if (this.timer <= 6f) {
          Hud.DrawTextCentered(batch, "Bonus: 15 000", 500f, Color.Yellow, 1.5f);
          if (this.timer < 0f) {
            // (int)(timer * 7) changes its low bit every 1/7 s, so the colour swaps between red
            // and yellow seven times a second.
            Color color = ((int)(this.timer * 7f) & 1) == 0 ? Color.Red : Color.Yellow;
            Hud.DrawTextCentered(batch, "Moving To Next Stage", 600f, color, 1.5f);
            // The flag keeps the song stop, the cue and the player freeze to a single frame,
            // because this draw runs every frame.
            if (!this.ginglePlayed) {
              this.game.StopSong();
              this.game.soundBank.PlayCue("boss_winner");
              this.ginglePlayed = true;
              this.game.Player.CanMove = false;
              this.game.Player.CanJump = false;
              this.game.Player.CanShoot = false;
            }
          }
        }
      }
    }
    private void Update_Start(float dt) {
      this.UpdateFunc = new UpdateDelegate(this.Update_Base);
    }
    private void Update_Base(float dt) {
      if (this.boss.Health <= 0) {
        this.showResults = true;
        this.timer = 10f;
        this.UpdateFunc = new UpdateDelegate(this.Update_End);
        int numGems = QuickGems;
        if (this.fightTime > MaxFightTime) {
          // Kills at 70 s or less give 10 gems. Past that the count falls by one every 5 s,
          // starting from 9: at 80 s it is 9 - (10 / 5) = 7, and from 115 s on it is 0 or less, so
          // no gems spawn.
          numGems = 9 - (int)((this.fightTime - MaxFightTime) / 5f);
        }
        if (numGems > 0) {
          this.game.bonusManager.SpawnSpecialGem((int)GemBonus.SpecialGem.Time, this.boss.GetBonusSpawnPoint(), numGems);
        }
        // The flawless gems need health and lives to match exactly the values captured in the
        // constructor.
        if (this.game.Player.health == this.startingHealth && this.game.Player.Lives == this.startingLives) {
          this.game.bonusManager.SpawnSpecialGem((int)GemBonus.SpecialGem.Flawless, this.boss.GetBonusSpawnPoint(), FlawlessGems);
        }
      }
    }
    private void Update_End(float dt) {
      this.timer -= dt;
      // This happens 16 s after the kill, which is 6 s after the blinking text appears.
      if (this.timer <= -6f) {
        this.game.Player.Score += 15000;
        this.game.NextLevel();
      }
    }
    private delegate void UpdateDelegate(float dt);
  }
}
