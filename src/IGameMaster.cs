/*
 * Contract for an object that runs a game mode: it updates each frame, draws the world and the
 * HUD, and sets a player's starting parameters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Explosive.Effects;
using Explosive.Monsters;

namespace Explosive
{
    public interface IGameMaster
    {
        void Update(float dt);

        void Draw(GraphicsDeviceManager g, SpriteBatch batch);

        void DrawHud(GraphicsDeviceManager g, SpriteBatch batch);

        void SetPlayerInitialParameters(Player p);
    }
}
