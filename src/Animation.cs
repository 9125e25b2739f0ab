/*
 * Plays frame-based sprite animations cut from one texture. Frames come either from slicing equal
 * cells off a reference rectangle, using a running x cursor that a copied Animation continues
 * from, or from explicit rectangles. With an eyes-anchor flag set, each added frame scans its
 * pixels for a marker to set its anchor and eyes points. Play resets the clock. Update moves on
 * one frame once the current frame's length times the time scale has passed, and fires OnEnd at
 * the end. Draw renders the current frame with the stored rotation, scale and flip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
    public class Animation
    {
        public delegate void EventDelegate();

        /// <summary>
        /// Bit flags. Several later names share a bit with an earlier one: MainFramesAnchor and
        /// RelativeFrame equal TopLeftRelative, MobFace, PixelAnchor and HotSpotAnchor equal
        /// MobEyesAnchor, and LoopBack equals Loop. A test cannot tell these apart. Of all these
        /// flags, the code here reads only Loop, PlayerEyesAnchor and MobEyesAnchor.
        /// </summary>
        public enum Flags {
            Loop                = 1 << 0,
            PlayerEyesAnchor    = 1 << 1,
            MobEyesAnchor       = 1 << 2,
            TopLeftRelative     = 1 << 3,

            None                = 0,
            DefaultFlags        = Loop | PlayerEyesAnchor,
            MainFramesAnchor    = TopLeftRelative,
            RelativeFrame       = TopLeftRelative,
            MobFace             = MobEyesAnchor,
            PixelAnchor         = MobEyesAnchor,
            HotSpotAnchor       = MobEyesAnchor,
            LoopBack            = Loop,
            FlipHorizontal      = 1 << 4,
            Symmetric           = 1 << 5,
            Initialized         = 1 << 6,
            Mirrored            = 1 << 7,
            Front               = 1 << 8,
            Random              = 1 << 9,
            Bounce              = 1 << 10,
            YoYo                = 1 << 11,
            PlaySpeed           = 1 << 12,
            Idempotent          = 1 << 13,
            Own                 = 1 << 14,
            Center              = 1 << 15,
        }

        /// <summary>
        /// One cell of the animation: its source rectangle in the texture, how long it stays on
        /// screen, the draw origin and the two marker points.
        /// </summary>
        public class Frame
        {
            public float Length;
            public Rectangle Rect;
            public Vector2 EyesPoint;
            public Vector2 AnchorPoint;
            public Vector2 SpriteOffset;

            /// <summary>
            /// Defaults the origin to the cell centre using integer division, so a 33x20 cell gets
            /// (16, 10).
            /// </summary>
            public Frame(Rectangle rect, float len)
                : this(rect, len, new Vector2(rect.Width / 2, rect.Height / 2))
            { }

            public Frame(Rectangle rect, float len, Vector2 soffset)
            {
                Length = len;
                Rect = rect;
                SpriteOffset = soffset;
            }

            /// <summary>
            /// Uses the non-player offsets.
            /// </summary>
            public void SetAnchorPoint(Vector2 pos)
            {
                SetAnchorPoint(pos, false);
            }

            /// <summary>
            /// Stores pos as the anchor and derives the eyes point from it by a fixed offset: (-8,
            /// -11) when player is true, (-9, -18) otherwise.
            /// </summary>
            public void SetAnchorPoint(Vector2 pos, bool player)
            {
                float x = -8;
                float y = -11;

                if (!player)
                {
                    x = -9;
                    y = -18;
                }

                AnchorPoint = pos;
                EyesPoint = pos + new Vector2(x, y);
            }
        }
        /// <summary>
        /// Update, Draw and CurrentFrame all read this list at the current index, so Draw and
        /// CurrentFrame need at least one frame in it.
        /// </summary>
        public List<Frame> frames = new List<Frame>();
        /// <summary>
        /// Called by Update each time playback passes the last frame, both when a loop wraps and
        /// when a non-looping run finishes.
        /// </summary>
        public EventDelegate OnEnd;
        public Vector2 SpriteOffset;

        private bool flip;
        private Animation _next;
        private Rectangle referenceRect;
        /// <summary>
        /// X of the next cell AddSimpleFrame will cut. It starts at the reference rectangle's X, or
        /// where a copied-from animation stopped, and grows by one reference width per cut.
        /// </summary>
        private int _currentX;
        /// <summary>
        /// Stays zero until Play or TimeScale sets it. While it is zero, Update's threshold is 0,
        /// so every call advances a frame.
        /// </summary>
        private float timeScale;
        private int index;
        private float scale = 1.0f;
        private Texture2D texture;
        private float time;
        private Flags flags;
        private bool ended;
        private float rotation;
        private float rotationSpeed;

        public Animation(Texture2D tex, Flags fl)
        {
            texture = tex;
            flags = fl;
            // The reference covers the whole texture, so AddSimpleFrame cuts cells as wide as the
            // texture, starting from a cursor of 0.
            referenceRect = new Rectangle(0, 0, tex.Width, tex.Height);
        }

        public Animation(Texture2D tex, Rectangle refRect, Flags fl)
        {
            texture = tex;
            flags = fl;
            referenceRect = refRect;

            // Cutting starts at the reference rectangle's left edge.
            _currentX = refRect.X;
        }

        public Animation(Texture2D tex, Rectangle refRect)
            : this(tex, refRect, Flags.None)
        { }

        public Animation(Animation from)
            : this(from, Flags.None)
        { }

        /// <summary>
        /// Shares the texture and reference rectangle but starts its cursor where the source
        /// stopped, so a follow-on animation takes the next cells of the same strip. Frames, scale,
        /// rotation and flip are not copied. For example, if the source has cells of height h and
        /// cut one h-wide cell at x 0, the new one starts cutting at x h.
        /// </summary>
        public Animation(Animation from, Flags fl)
        {
            texture = from.Texture;
            flags = fl;
            referenceRect = from.ReferenceRectangle;

            _currentX = from.LastXPosition;
        }

        public void AddSimpleFrame(float len)
        {
            // Throws when the reference rectangle has no width, since every cut cell takes its
            // size from it.
            if (referenceRect.Width == 0)
                throw new InvalidOperationException(
                    "Animation.AddSimpleFrame(): no reference rect set.");

            // The cell uses the reference's Y and size at the current cursor. With width 32 and a
            // start of 0, three calls cut at x 0, 32 and 64 and leave the cursor at 96.
            Rectangle frameRect = new Rectangle(
                _currentX, referenceRect.Y,
                referenceRect.Width, referenceRect.Height
            );

            AddFrame(frameRect, len);
            _currentX += referenceRect.Width;
        }

        public void AddSimpleSequence(int count, float len)
        {
            if (referenceRect.Width == 0)
                throw new InvalidOperationException(
                    "Animation.AddSimpleSequence(): no reference rect set.");

            // Cuts count consecutive cells; a count of zero or less adds nothing.
            for (int i = 0; i < count; i++)
            {
                AddSimpleFrame(len);
            }
        }

        /// <summary>
        /// Places the cell by slot number from the texture's left and top edges, ignoring the
        /// reference X, the reference Y and the cursor; slot 3 with width 32 gives x 96. The cursor
        /// is not moved.
        /// </summary>
        public void AddFrame(int slot, float len)
        {
            int x = slot * referenceRect.Width;
            Rectangle frameRect = new Rectangle(
                x, 0, referenceRect.Width, referenceRect.Height
            );

            AddFrame(frameRect, len);
        }

        public void AddFrame(int slot, float len, Vector2 spriteOffset)
        {
            int x = slot * referenceRect.Width;
            Rectangle frameRect = new Rectangle(
                x, 0, referenceRect.Width, referenceRect.Height
            );

            AddFrame(frameRect, len, spriteOffset);
        }

        public void AddFrame(Rectangle rect, float len, Vector2 spriteOffset)
        {
            Frame newframe = new Frame(rect, len, spriteOffset);

            // With either eyes-anchor flag set, the cell's pixels are read to locate the marker
            // before the frame is stored.
            if ((flags & Flags.PlayerEyesAnchor) != 0
                | (flags & Flags.MobEyesAnchor) != 0)
            {
                SetEyesPoint(ref newframe);
            }

            frames.Add(newframe);
        }

        /// <summary>
        /// The default origin is the cell centre, using integer division.
        /// </summary>
        public void AddFrame(Rectangle rect, float len)
        {
            AddFrame(rect, len, new Vector2(rect.Width / 2, rect.Height / 2));
        }

        /// <summary>
        /// Scans row by row from the cell's top-left for the first pixel whose low 24 bits equal
        /// 0xFF00FF. It puts the anchor there and the eyes point at an offset of (-8, -11), or (-9,
        /// -18) when MobEyesAnchor is set. Both points are relative to the cell, not the texture.
        /// If no pixel matches, both stay at zero.
        /// </summary>
        private void SetEyesPoint(ref Frame frame)
        {
            float x = -8;
            float y = -11;

            if ((flags & Flags.MobEyesAnchor) != 0)
            {
                x = -9;
                y = -18;
            }

            // Index i maps back to column i % width and row i / width; in a 16-wide cell, i = 37
            // gives (5, 2).
            int count = frame.Rect.Width * frame.Rect.Height;
            uint[] pixels = new uint[count];

            // Reads the cell's rectangle from mip level 0, one packed uint per pixel.
            texture.GetData<uint>(0, frame.Rect, pixels, 0, count);

            for (int i = 0; i < count; i++)
            {
                if ((pixels[i] & 0xFFFFFF) == 0xFF00FF)
                {
                    frame.AnchorPoint = new Vector2(
                                i % frame.Rect.Width,
                                i / frame.Rect.Width);

                    frame.EyesPoint = new Vector2(
                                i % frame.Rect.Width + x,
                                i / frame.Rect.Width + y);

                    return;
                }
            }
        }

        /// <summary>
        /// Appends to a fixed text file one SetAnchorPoint call line per frame, prefixed by header
        /// and numbered from 0, followed by a blank line.
        /// </summary>
        public void DumpPoints(string header)
        {
            StreamWriter sw = new StreamWriter("C:/animpoints.txt", true);
            int i = 0;

            foreach (Frame f in frames)
            {
                sw.WriteLine(header + ".GetFrame(" + i.ToString() + ").SetAnchorPoint(new Vector2(" + f.AnchorPoint.X + ", " + f.AnchorPoint.Y + "));");
                i++;
            }

            sw.WriteLine();
            sw.Close();

        }

        /// <summary>
        /// Restarts from frame 0 with a cleared clock and a time scale of 1. Flags, rotation and
        /// flip are kept.
        /// </summary>
        public void Play()
        {
            time = 0.0f;
            timeScale = 1.0f;
            ended = false;
            index = 0;
        }

        public void Stop()
        {
            ended = true;
        }

        /// <summary>
        /// Rotation follows rotationSpeed even when stopped or empty. The clock resets to 0 on each
        /// advance, so any overshoot is dropped and at most one frame passes per call. For example,
        /// looping over 3 frames of 0.1 at scale 1: once time reaches 0.1 on frame 2, index becomes
        /// 3, wraps to 0 and OnEnd fires.
        /// </summary>
        public void Update(float dt)
        {
            time += dt;

            if (rotationSpeed != 0)
                rotation += rotationSpeed * dt;
            
            if (frames.Count == 0 || ended)
                return;

            if (time >= frames[index].Length * timeScale)
            {
                time = 0.0f;
                index++;

                if (index == frames.Count)
                {
                    if ((flags & Flags.Loop) != 0)
                    {
                        index = 0;
                    }
                    else
                    {
                        // Without Loop, the last frame stays shown and Ended turns true. OnEnd
                        // fires once, because later calls return early.
                        index--;
                        ended = true;
                    }

                    if (OnEnd != null)
                        OnEnd();
                }
            }
        }

        public void Draw(SpriteBatch batch, Vector2 position, float scaling)
        {
            Draw(batch, position, false, scaling, Color.White);
        }

        public void Draw(SpriteBatch batch, Vector2 position, float scaling, Color spriteColor)
        {
            Draw(batch, position, false, scaling, spriteColor);
        }

        public void Draw(SpriteBatch batch, Vector2 position)
        {
            Draw(batch, position, false, 1.0f, Color.White);
        }

        /// <summary>
        /// The origin is the frame's SpriteOffset, so position marks that point of the cell, unless
        /// topleft makes it zero. The final scale is instantScaling times ScaleFactor, and the
        /// sprite is drawn at layer depth 0.97.
        /// </summary>
        public void Draw(SpriteBatch batch, Vector2 position, bool topleft, float instantScaling, Color spriteColor)
        {
            batch.Draw(texture, position, frames[index].Rect, spriteColor, rotation,
                topleft ? Vector2.Zero : frames[index].SpriteOffset,
                instantScaling * scale,
                flip ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0.97f);
        }

        /// <summary>
        /// Cursor after the last cut cell; the copy constructor reads it.
        /// </summary>
        public int LastXPosition
        {
            get { return _currentX; }
        }

        public Texture2D Texture
        {
            set { texture = value; }
            get { return texture; }
        }

        public Rectangle ReferenceRectangle
        {
            get { return referenceRect; }
        }

        public Vector2 EyesPoint
        {
            get { return CurrentFrame.EyesPoint; }
        }

        public Vector2 AnchorPoint
        {
            get { return CurrentFrame.AnchorPoint; }
        }

        /// <summary>
        /// The list indexer throws when no frame exists; EyesPoint and AnchorPoint both go through
        /// this property.
        /// </summary>
        public Frame CurrentFrame
        {
            get { return frames[index]; }
        }

        public Animation Next
        {
            set { _next = value; }
            get { return _next; }
        }

        public float TimeScale
        {
            set { timeScale = value; }
            get { return timeScale; }
        }

        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public void Rotate(float radians)
        {
            rotation += radians;
        }

        public float RotationSpeed
        {
            get { return rotationSpeed; }
            set { rotationSpeed = value; }
        }

        /// <summary>
        /// Tests the current angle, not rotationSpeed.
        /// </summary>
        public bool HasRotation()
        {
            return rotation != 0;
        }   

        public bool IsFlipped()
        {
            return flip;
        }

        public void Flip(bool f)
        {
            flip = f;
        }

        public float ScaleFactor
        {
            get { return scale; }
            set { scale = value; }
        }

        public bool Ended
        {
            get { return ended; }
        }

        public Flags FlagsMask
        {
            get { return flags; }
        }

        public Frame GetFrame(int i)
        {
            return frames[i];
        }

        public int GetFramesCount()
        {
            return frames.Count;
        }
    }
}
