/*
 * Runs a timed race to the map's exit. A LevelGoal is placed at the exit and the player is frozen
 * for a 3-second countdown. The clock then runs until the player's centre is within 0.5 of the
 * exit, after which the player is frozen again and the next level starts 10 seconds later. Update
 * just calls the current phase delegate, and DrawHud chooses what to draw by comparing that
 * delegate with the phase methods.
 */
using Explosive.Monsters;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
  public class GameRally: IGameMaster
  {
    private delegate void PhaseDelegate(float dt);
    
    /// <summary>
    /// Race time in seconds, added to only while Phase_CheckGoal is active; the frame that reaches
    /// the goal is not counted.
    /// </summary>
    private float time;
    private Game1 game;
    private LevelGoal goal;
    private PhaseDelegate phase;
    
    private float wait = 10.0f;
    private float setTime = 3.0f;
    
    public GameRally(Game1 g)
    {
      game = g;
      goal = new LevelGoal(g, game.Map.exitPosition);
      game.AddObject(goal);
      phase = Phase_Setup;
      setTime = 3.0f;
    }

    public void SetPlayerInitialParameters(Player p)
    {
      PlayerCanMove(false);
    }

    /// <summary>
    /// Sets jumping, moving and shooting together.
    /// </summary>
    private void PlayerCanMove(bool c)
    {
      Player p = game.Player;
      p.CanJump = c;
      p.CanMove = c;
      p.CanShoot = c;
    }
    
    private void Phase_Setup(float dt)
    {
      if (setTime > 0.0f)
      {
        setTime -= dt;
        
        if (setTime <= 0.0f) // This condition is within the if, due to float imprecision!
        {
          PlayerCanMove(true);
          phase = Phase_CheckGoal;
        }
      }
    }
    
    private void Phase_CheckGoal(float dt)
    {
      if (Vector2.Distance(game.Player.Centre, game.Map.exitPosition) < 0.5f)
      {
        phase = Phase_GoalReached;
        PlayerCanMove(false);
        wait = 10.0f;
      }
      else
      {
        time += dt;
      }
    }
    
    private void Phase_GoalReached(float dt)
    {
      wait -= dt;
      
      if (wait <= 0.0f)
      {
        game.NextLevel();
      }
    }
    
    public void Update(float dt)
    {
      phase(dt);
    }
    
    public void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
    {
    }

    public void DrawHud(GraphicsDeviceManager graphics, SpriteBatch batch)
    {
      // The equality holds because both delegates are built from the same instance method on the
      // same object.
      if (phase == Phase_GoalReached)
      {
        Viewport port = graphics.GraphicsDevice.Viewport;
        
        const string YourTime = "YOUR TIME";
        Vector2 yourTimeSize = Hud.GetTextSizePixels(YourTime);
        Hud.DrawText(batch, YourTime,
          new Vector2(port.Width / 2 - yourTimeSize.X, port.Height / 2 - 200),
          Color.Yellow, 2.0f);

        string timeStr;
        
        // Minutes, then seconds with two decimals, so 75.5 s gives 1 : 15.50.
        timeStr = string.Format("{0} : {1:00.00}", (int)(time / 60), time % 60);
        Vector2 timeSize = Hud.GetTextSizePixels(timeStr);
        // The x offset is half the measured width times the 2.5 draw scale; for the heading above
        // it is the full measured width, which is half of it times scale 2.
        Hud.DrawText(batch, timeStr,
          new Vector2(port.Width / 2 - timeSize.X / 2 * 2.5f, port.Height / 2 - 200 + yourTimeSize.Y + 20),
          Color.Orange, 2.5f);
      }
      else if (phase == Phase_CheckGoal)
      {
        string timeStr;
        
        timeStr = string.Format("{0} : {1:00.00}", (int)(time / 60), time % 60);
        
        Hud.DrawText(batch, timeStr,
          new Vector2(600, 80),
          Color.Yellow, 1.2f);
      }
      else
      {
        // Countdown digit during setup: truncation plus one, so 2.3 s left shows 3 and 0.4 s shows
        // 1.
        Hud.DrawNumbers(batch, (int)setTime + 1,
          new Vector2(900, 500), Color.White);
      }
    }
  }
}
