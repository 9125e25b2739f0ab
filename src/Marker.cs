/*
 * Shows an armed bomb's blast area. Each Draw casts rays out to ExplosionRadius, clips them
 * against the map and smooths the outline with Catmull-Rom. It draws that outline both as lines
 * and as a textured triangle fan around the bomb, plus an inner ring that grows with Timer /
 * FuseTime. Update fades the marker in and advances its flash, colour and rotation state. It reads
 * the bomb's live centre and timer every frame, and BigBomb removes it on explosion or defuse.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System;
using Explosive.Effects;
using Effect = Explosive.Effects.Effect;

namespace Explosive
{

    class Marker : Effect
    {
        #region Constants

        const int Subdivisions = 32;
        const int CatmullSteps = 4;
        const float FlashStep = 0.08f;
        const int NPoints = 5;

        #endregion

        #region Texture
        private static Texture2D _texture;
        #endregion 

        #region Data

        VertexDeclaration vertexDeclaration;
        BigBomb bomb;


        float flashTime = FlashStep;
        Color[] colors = { Color.White, Color.LightYellow, Color.Yellow, Color.Orange, Color.Red, Color.Red };
        int currentColor = 0;

        float angle = 0;
        bool doDraw = true;
        float rotSpeed = 4;

        float radMulAng = 0;

        float currentAlpha = 0;

        float innerRadiusMul = 0;

        int VerticesCount;

        Vector2[] pt = new Vector2[NPoints];
        Vector2[] samples = new Vector2[Subdivisions];

        VertexPositionNormalTexture[] vertices;

        #endregion

        public Marker(Game1 g, BigBomb b)
            : base(g)
        {
            bomb = b;
            Layer = DrawLayer.AfterScene;
            // One triangle per Catmull-Rom step, so 32 samples x 4 steps x 3 = 384 vertices;
            // texture u spans the outline edge and v = 1 at the bomb centre.
            VerticesCount = Subdivisions * CatmullSteps * 3;
            vertices = new VertexPositionNormalTexture[VerticesCount];

            for (int i = 0; i < VerticesCount / 3; i++)
            {
                vertices[i * 3].TextureCoordinate = new Vector2(1, 0);
                vertices[i * 3 + 1].TextureCoordinate = new Vector2(0, 0);
                vertices[i * 3 + 2].TextureCoordinate = new Vector2(0.5f, 1);
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            flashTime -= dt;
            if (flashTime <= 0)
            {
                // Adds the step back rather than resetting, so the rhythm does not drift. Each
                // hide phase lasts one step (0.08 s) and each show phase four (0.32 s), and the
                // colour index advances on each show until the last colour.
                flashTime += FlashStep;
                doDraw = !doDraw;
                if (doDraw)
                    flashTime += FlashStep * 3; // flash - show - doesnt flash - etc
                if (doDraw && currentColor < colors.Length - 1) // increase color on drawing step
                    currentColor++;
            }

            angle += rotSpeed * dt * -Math.Sign(bomb.Velocity.X);
            radMulAng += 8 * dt;

            // Fades in over half a second.
            currentAlpha += 2 * dt;
            if (currentAlpha > 1) currentAlpha = 1;

            innerRadiusMul += 5 * dt;
            if (innerRadiusMul > 1) innerRadiusMul = -1;
        }


        public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
            base.Draw(graphics, batch);
            DrawSplashArea(graphics);
        }

        /// <summary>
        /// Wraps indices one lap either way, so the Catmull-Rom neighbours of the first and last
        /// samples come from the other end: -1 gives the last sample and Subdivisions gives the
        /// first.
        /// </summary>
        Vector2 GetSample(int i)
        {
            if (i < 0)
                return samples[Subdivisions + i];
            if (i >= Subdivisions)
                return samples[i - Subdivisions];
            return samples[i];
        }

        private void DrawSplashArea(GraphicsDeviceManager gfx)
        {
            float angle = 0;

            Vector2 last = Vector2.Zero;
            Vector2 originPos = bomb.Centre;

            Color color = new Color(1, 0.8f, 0, currentAlpha);

            for (int i = 0; i < Subdivisions; i++)
            {
                angle += MathHelper.TwoPi / (Subdivisions - 1);
                Vector2 destination = new Vector2((float)(bomb.Centre.X + Math.Cos(angle) * bomb.ExplosionRadius),
                    (float)(bomb.Centre.Y + Math.Sin(angle) * bomb.ExplosionRadius));

                Vector2 n = Vector2.Zero, coll = Vector2.Zero;
                // Where a ray hits the map the hit point is used instead, so the outline hugs
                // walls that would block the blast.
                bool blocked = game.Map.CheckSegment(bomb.Centre, destination, ref coll, ref n);
                if (!blocked) coll = destination;

                samples[i] = coll;
            }

            last = samples[0];


            for (int i = 0; i < Subdivisions; i++)
            {
                float iD = 0;
                for (int j = 0; j < CatmullSteps; j++)
                {
                    int p = i * CatmullSteps + j;

                    // Interpolates between samples i and i+1 at 0, 0.25, 0.5 and 0.75, using i-1
                    // and i+2 as the curve's neighbours.
                    Vector2 newMid = Utils.CatmullRom(GetSample(i - 1), GetSample(i), GetSample(i + 1), GetSample(i + 2), iD);

                    game.Map.DrawLine(last, newMid, 0.12f * currentAlpha, color);

                    // Fraction of the fuse used so far; the inner ring is the outline scaled
                    // toward the centre by it, so Timer 0.5 of a 1.0 fuse puts the ring halfway
                    // out.
                    float timeDir = bomb.Timer / bomb.FuseTime;
                    game.Map.DrawLine(originPos + Vector2.Normalize(last - originPos) * Vector2.Distance(originPos, last) * timeDir,
                        originPos + Vector2.Normalize(newMid - originPos) * Vector2.Distance(originPos, newMid) * timeDir,
                        0.01f + 0.04f * currentAlpha * timeDir, Color.Yellow);

                    // Fan triangle from the previous outline point to the new one, closed at the
                    // bomb centre.
                    vertices[p * 3].Position = new Vector3(newMid.X, newMid.Y, 0);
                    vertices[p * 3 + 1].Position = new Vector3(last.X, last.Y, 0);
                    vertices[p * 3 + 2].Position = new Vector3(originPos.X, originPos.Y, 0);

                    last = newMid;
                    iD += 0.25f;
                }
            }

            BasicEffect ef = game.basicEffect;
            gfx.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            gfx.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            ef.TextureEnabled = true;
            ef.Texture = _texture;
            ef.Alpha = currentAlpha;
            ef.DiffuseColor = new Vector3(1, 0.6f, 0);

            foreach (EffectPass pass in ef.CurrentTechnique.Passes)
            {
                pass.Apply();
                gfx.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, VerticesCount / 3 - 3);
            }
        }

        public static void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Objects/SplashArea");
        }
    }
}
