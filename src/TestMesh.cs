/*
 * Draws a loaded 3D model for testing. Load fetches the shared model, Update turns it with the
 * first gamepad's right stick, and Draw renders every mesh with default lighting from a fixed
 * perspective camera. Load must run before Draw, since the model is static.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using System.Xml.Serialization;
using Explosive.Effects;
using Explosive.Monsters;

namespace Explosive
{
    public class TestMesh
    {
        GraphicsDeviceManager graphics;
        ContentManager content;
        private static Model ship;
        private float RotationY = 0f;
        private float RotationX = 0f;
        private Vector3 Position = Vector3.One;
        private float Zoom = 300;
        private Matrix MyWorldRotation;

        public TestMesh(GraphicsDeviceManager gfx)
        {
            graphics = gfx;
        }

        public static void Load(ContentManager content)
        {
            ship = content.Load<Model>("Dude");
        }

        public void Update(GameTime gameTime)
        {
            // The matrix is built before RotationY changes, so stick input shows up one Update
            // later.
            MyWorldRotation = Matrix.CreateRotationX(MathHelper.ToRadians(RotationX)) * Matrix.CreateRotationY(MathHelper.ToRadians(RotationY));
            GamePadState gamePad = GamePad.GetState(PlayerIndex.One);
            // Adds up to 10 degrees per Update at full deflection, with no scaling by elapsed
            // time.
            RotationY += gamePad.ThumbSticks.Right.X * 10;
        } 

        private void DrawModel(Model m)
        {
            Matrix[] transforms = new Matrix[m.Bones.Count];

            float aspectRatio = (float)graphics.GraphicsDevice.Viewport.Width / (float)graphics.GraphicsDevice.Viewport.Height;

            m.CopyAbsoluteBoneTransformsTo(transforms);

            float fov = MathHelper.ToRadians(45);

            // A 45 degree view with near plane 10 and far plane 10000, from a camera at (20, 20,
            // Zoom) looking at the origin.
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(fov, aspectRatio, 10, 10000);
            Matrix view = Matrix.CreateLookAt(new Vector3(20, 20, Zoom), Vector3.Zero, Vector3.Up);

            graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            foreach (ModelMesh mesh in m.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.View = view;
                    effect.Projection = projection;
                    // Rotation applies first in the mesh's own space, then the bone's absolute
                    // transform, then the move to Position.
                    effect.World = MyWorldRotation * 
                        transforms[mesh.ParentBone.Index] *
                        Matrix.CreateTranslation(Position);
                }
                mesh.Draw();
            }
        }

        #region Public methods

        public void Draw(GameTime gameTime)
        { 
            DrawModel(ship);
        }

        #endregion
    }
}
