/*
 * A collectible checkpoint that animates in place. When the player touches it, it moves the map's
 * player start position to its own centre and disappears. Load must run first, because the
 * constructor sizes the animation from the shared static texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Explosive
{
    class CheckPoint : GameObject
    {
        #region Fields

        static Texture2D _texture;
        Animation mainAnim;

        #endregion

        #region Loading

        public static void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Objects/CheckPoint");
        }
        
        #endregion

        #region Life

        public CheckPoint(Game1 g, Vector2 centre)
            : base(g, null)
        {
            Texture2D tex = _texture;
            // Frames are squares laid along the texture width, so a 512x64 sheet gives 8 frames
            // and 0.8 as the sequence time.
            int nFrames = tex.Width / tex.Height;

            mainAnim = new Animation(tex,
                                        new Rectangle(0, 0, tex.Height, tex.Height),
                                        Animation.Flags.Loop);
            mainAnim.AddSimpleSequence(nFrames, nFrames * 0.1f);
            SetMainAnimation(mainAnim);

            Centre = centre;
            // Update triggers the pickup when the distance between centres is less than Radius
            // plus the player's radius; for example, 0.5 + 0.4 triggers within 0.9.
            Radius = 0.5f;
        }

        #endregion

        #region Update

        public override void Update(float dt)
        {
            base.Update(dt);
            
            // test collect

            if (Vector2.Distance(al.Player.Centre, Centre) < Radius + al.Player.Radius)
            {
                // RemoveObject is called first, yet the remaining steps here still run in the same
                // call: the start position, the effect and the sound.
                al.RemoveObject(this);
                // set the checkpoint - no reset unless fall off.
                al.Map.playerStartPosition = Centre;
                al.AddEffect(new CheckPointEffect(al, Centre, "CHECKPOINT", Color.Yellow));
                al.PlaySound("Checkpoint");
            }
        }

        #endregion

        #region Properties

        public static Texture2D MainTexture
        {
            get { return _texture; }
        }

        #endregion
    }
}
