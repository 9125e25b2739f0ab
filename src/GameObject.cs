/*
 * Serves as the base for objects in the game scene, holding position, velocity, a texture or
 * animations, a collision radius and flicker state. Update advances the main, eyes and named
 * extra-channel animations, switching a finished non-looping animation to its Next, then applies
 * optional gravity and flickering. Draw renders the main animation and places the eyes and channel
 * animations relative to its current frame, mirroring their offsets when it is flipped. Without a
 * main animation it draws the plain texture centred on the object. Collision tests compare centre
 * distance with summed radii.
 */
using Explosive.Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Explosive
{
    public class GameObject
    {
        public enum SpritePriorityType
        {
            AfterScene,
            Bonus,
            Front,
            Back
        }
        /// <summary>
        /// An extra animation drawn at the main animation's AnchorPoint plus this channel's
        /// anchorOffset.
        /// </summary>
        private class AnimationChannel
        {
            public Animation anim;
            public Vector2 anchorOffset;
            public AnimationChannel(Vector2 p)
            {
                this.anchorOffset = p;
                this.anim = null;
            }
            public void SetAnimation(Animation a)
            {
                this.anim = a;
            }
        }
        /// <summary>
        /// Source rectangle for the plain-texture draw path; the Texture setter resets it to the
        /// first square frame.
        /// </summary>
        public Rectangle TextureRect = new Rectangle(0, 0, 0, 0);
        public Color SpriteColor = Color.White;
        /// <summary>
        /// Keyed by channel name: adding a name twice throws, and SetAnimation or GetAnimation with
        /// an unknown name throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, GameObject.AnimationChannel> extraChannels = new Dictionary<string, GameObject.AnimationChannel>();
        /// <summary>
        /// Forces the eyes to be drawn mirrored even when the main animation is not.
        /// </summary>
        protected bool FlipEyes;
        private bool visible = true;
        /// <summary>
        /// Flicker timing counts Update calls, not seconds; a zero in either frequency disables it.
        /// </summary>
        private int flickerFreq;
        private int invisibleFlickerFreq;
        private int flickerCount;
        /// <summary>
        /// Collision radius; both constructors set it to 0.5.
        /// </summary>
        public float Radius;
        public bool DrawAfterScene;
        public bool RequestOnCollision;
        protected Game1 al;
        protected Animation mainAnimation;
        protected Animation eyesAnimation;
        protected int currentFrame;
        protected int frameWidth;
        protected int frameCount = 1;
        protected bool singleFrame = true;
        /// <summary>
        /// A field as well as a property because Vector2 is a struct: subclasses can change one
        /// component in place, which the Velocity property's returned copy would not allow.
        /// </summary>
        protected Vector2 velocity;
        private Vector2 centre;
        private Texture2D texture;
        private List<GameObject> children;
        private GameObject parent;
        private bool _spriteFlip;
        private float _spriteRotation;
        private GameObject.SpritePriorityType priority = GameObject.SpritePriorityType.Front;
        /// <summary>
        /// Checked only on the other object in CollidingWith, so an object with this false can
        /// still detect hits but is never detected by others.
        /// </summary>
        public bool TriggersCollisions = true;
        private float _spriteScaling = 1f;
        private bool applyGravity;
        private Vector2 spaceOffset;
        public int PixWidth;
        public int PixHeight;
        public float Width;
        public float Height;
        private int _pixwidth;
        private int _pixheight;
        /// <summary>
        /// Returns the runtime type's name, so subclasses report their own name unless they
        /// override it.
        /// </summary>
        public virtual string ClassName
        {
            get
            {
                return this.GetType().Name;
            }
        }
        public Vector2 Velocity
        {
            get
            {
                return this.velocity;
            }
            set
            {
                this.velocity = value;
            }
        }
        public Vector2 Centre
        {
            get
            {
                return this.centre;
            }
            set
            {
                this.centre = value;
            }
        }
        public Texture2D Texture
        {
            get
            {
                return this.texture;
            }
            // Treats the texture as a strip of square frames, so frame width and pixel size come
            // from its height; assigning null would throw, which the constructors avoid by
            // skipping a null texture.
            set
            {
                this.texture = value;
                this.frameWidth = this.texture.Height;
                this.PixWidth = this.frameWidth;
                this.PixHeight = this.texture.Height;
                this.TextureRect = new Rectangle(0, 0, this.PixWidth, this.PixHeight);
            }
        }
        public GameObject(Game1 g, Texture2D tex)
        {
            this.al = g;
            if (tex != null)
            {
                this.Texture = tex;
            }
            this.Width = 1f;
            this.Height = 1f;
            this.Radius = 0.5f;
        }
        /// <summary>
        /// Registers with the parent's child list and shares its game; unlike the other constructor
        /// it leaves Width and Height at 0.
        /// </summary>
        public GameObject(GameObject parent, Texture2D tex)
        {
            this.parent = parent;
            parent.AddChild(this);
            this.al = parent.al;
            if (tex != null)
            {
                this.Texture = tex;
            }
            this.Radius = 0.5f;
        }
        /// <summary>
        /// Reapplies the stored flip so a replacement animation faces the same way, then starts it;
        /// null is allowed and makes Draw fall back to the texture.
        /// </summary>
        public void SetMainAnimation(Animation anim)
        {
            this.mainAnimation = anim;
            if (anim != null)
            {
                anim.Flip(this._spriteFlip);
                anim.Play();
            }
        }
        public void SetEyesAnimation(Animation anim)
        {
            this.eyesAnimation = anim;
            if (anim != null)
            {
                anim.Play();
            }
        }
        public Animation GetMainAnimation()
        {
            return this.mainAnimation;
        }
        public Animation GetEyesAnimation()
        {
            return this.eyesAnimation;
        }
        /// <summary>
        /// Yields Next only when a non-looping animation has ended, so looping animations never
        /// chain; a null Next leaves the ended animation in place.
        /// </summary>
        private Animation CheckNextAnimation(Animation anim)
        {
            if (anim.Ended && (anim.FlagsMask & Animation.Flags.Loop) == Animation.Flags.None)
            {
                return anim.Next;
            }
            return null;
        }
        public void AddAnimationChannel(string name, Vector2 offset)
        {
            this.extraChannels.Add(name, new GameObject.AnimationChannel(offset));
        }
        public void SetAnimation(string channel, Animation anim)
        {
            this.extraChannels[channel].SetAnimation(anim);
            if (anim != null)
            {
                anim.Play();
            }
        }
        public Animation GetAnimation(string channel)
        {
            return this.extraChannels[channel].anim;
        }
        public void SetAnimationFrame(int f)
        {
            this.currentFrame = f;
        }
        public virtual void Update(float dt)
        {
            if (this.mainAnimation != null)
            {
                this.mainAnimation.Update(dt);
                Animation next = this.CheckNextAnimation(this.mainAnimation);
                if (next != null)
                {
                    this.SetMainAnimation(next);
                }
            }
            if (this.eyesAnimation != null)
            {
                this.eyesAnimation.Update(dt);
                Animation next = this.CheckNextAnimation(this.eyesAnimation);
                if (next != null)
                {
                    this.SetEyesAnimation(next);
                }
            }
            // Replacing a channel's animation changes a field of the channel object, not the
            // dictionary, so the enumeration stays valid.
            foreach (KeyValuePair<string, GameObject.AnimationChannel> channel in this.extraChannels)
            {
                Animation anim = channel.Value.anim;
                if (anim != null)
                {
                    anim.Update(dt);
                    Animation next = this.CheckNextAnimation(anim);
                    if (next != null)
                    {
                        channel.Value.SetAnimation(next);
                        if (next != null)
                        {
                            next.Play();
                        }
                    }
                }
            }
            // Gravity and movement by velocity run only after ApplyGravity(true); otherwise this
            // base Update does not move the object.
            if (this.applyGravity)
            {
                this.UpdatePhysics(dt);
            }
            this.UpdateFlickering(dt);
        }
        protected void UpdatePhysics(float dt)
        {
            if (this.velocity.X == float.NaN || this.velocity.Y == float.NaN)
            {
                throw new InvalidOperationException();
            }
            // Gravity is added before clamping, and the clamped velocity is what moves the centre
            // this step.
            this.velocity.Y += Physics.Gravity * dt;
            this.velocity = this.CheckVelocity(this.velocity);
            this.Centre += this.velocity * dt;
        }
        /// <summary>
        /// Draws the object with alpha 1 and then restores the previous alpha; Color is a struct,
        /// so the field is changed in place.
        /// </summary>
        public void DrawShadow(SpriteBatch batch)
        {
            byte a = this.SpriteColor.A;
            this.SpriteColor.A = 1;
            this.Draw(batch);
            this.SpriteColor.A = a;
        }
        public virtual void Draw(SpriteBatch batch)
        {
            if (!this.visible)
            {
                return;
            }
            // The map's sprite scale times this object's own scaling, used for every part drawn
            // below.
            float scale = this.al.Map.SpriteScale * this._spriteScaling;
            if (this.mainAnimation != null)
            {
                Vector2 screenCoords = this.al.Map.GetScreenCoords(this.centre);
                // Screen position of the frame's top-left corner, found by subtracting the scaled
                // SpriteOffset; eyes and channels are placed from this point.
                Vector2 position = new Vector2(screenCoords.X - this.mainAnimation.CurrentFrame.SpriteOffset.X * scale, screenCoords.Y - this.mainAnimation.CurrentFrame.SpriteOffset.Y * scale);
                this.mainAnimation.Draw(batch, screenCoords, scale, this.SpriteColor);
                if (this.eyesAnimation != null)
                {
                    bool flip = this.mainAnimation.IsFlipped() || this.FlipEyes;
                    this.eyesAnimation.Flip(flip);
                    Vector2 eyesPoint = this.mainAnimation.EyesPoint;
                    if (flip)
                    {
                        // Mirrors the eyes within the main frame: with frame width 32, EyesPoint.X
                        // 20 and an eyes frame 8 wide, X becomes 32 - 20 - 8 = 4.
                        eyesPoint.X = this.mainAnimation.CurrentFrame.Rect.Width - this.mainAnimation.EyesPoint.X - this.eyesAnimation.CurrentFrame.Rect.Width;
                    }
                    this.eyesAnimation.Draw(batch, position + eyesPoint * scale, true, scale, this.SpriteColor);
                }
                foreach (KeyValuePair<string, GameObject.AnimationChannel> channel in this.extraChannels)
                {
                    Animation anim = channel.Value.anim;
                    if (anim != null)
                    {
                        bool flipped = this.mainAnimation.IsFlipped();
                        anim.Flip(flipped);
                        Vector2 offset = (this.mainAnimation.AnchorPoint + channel.Value.anchorOffset) * scale;
                        if (flipped)
                        {
                            // Same mirroring as the eyes, computed in unscaled pixels and then
                            // scaled; the Y offset keeps its unflipped value.
                            offset.X = (this.mainAnimation.CurrentFrame.Rect.Width - this.mainAnimation.AnchorPoint.X - channel.Value.anchorOffset.X - anim.CurrentFrame.Rect.Width) * scale;
                        }
                        anim.Draw(batch, position + offset, (anim.FlagsMask & Animation.Flags.TopLeftRelative) != Animation.Flags.None, scale, this.SpriteColor);
                    }
                }
                // The texture path below runs only when there is no main animation.
                return;
            }
            if (this.texture != null)
            {
                Vector2 screenCoords = this.al.Map.GetScreenCoords(this.centre);
                int width = (int)(this.TextureRect.Width * scale);
                int height = (int)(this.TextureRect.Height * scale);
                // Centres a rectangle of the scaled size on the screen point: a 32-pixel-wide
                // TextureRect at scale 1.5 gives width 48 and a left edge at X minus 24, with
                // integer truncation.
                Rectangle destinationRectangle = new Rectangle((int)screenCoords.X - width / 2, (int)screenCoords.Y - height / 2, width, height);
                batch.Draw(this.texture, destinationRectangle, this.TextureRect, this.SpriteColor);
            }
        }
        public void ApplyGravity(bool mode)
        {
            this.applyGravity = mode;
        }
        public virtual void OnAddToScene()
        {
        }
        public virtual void OnRemoveFromScene()
        {
        }
        /// <summary>
        /// Strict comparison, so circles that just touch do not collide.
        /// </summary>
        public bool CollidingWith(GameObject g)
        {
            return g.TriggersCollisions && Vector2.Distance(g.Centre, this.Centre) < g.Radius + this.Radius;
        }
        /// <summary>
        /// Same test with rad in place of this object's own Radius.
        /// </summary>
        public bool CollidingWith(GameObject g, float rad)
        {
            return g.TriggersCollisions && Vector2.Distance(g.Centre, this.Centre) < g.Radius + rad;
        }
        /// <summary>
        /// Clamps each axis on its own to the Physics limits, so a diagonal speed can exceed either
        /// limit.
        /// </summary>
        protected Vector2 CheckVelocity(Vector2 v)
        {
            if (v.Y == float.NaN || v.X == float.NaN)
            {
                throw new InvalidOperationException("Invalid velocity!");
            }
            v.X = MathHelper.Clamp(v.X, -Physics.MaxHorizVelocity, Physics.MaxHorizVelocity);
            v.Y = MathHelper.Clamp(v.Y, -Physics.MaxVertVelocity, Physics.MaxVertVelocity);
            return v;
        }
        protected void AddChild(GameObject p)
        {
            if (this.children == null)
            {
                this.children = new List<GameObject>();
            }
            this.children.Add(p);
        }
        /// <summary>
        /// Without a main animation nothing changes, not even the stored flag, so a later
        /// SetMainAnimation uses the previous flip state.
        /// </summary>
        public void FlipSprite(bool t)
        {
            if (this.mainAnimation != null)
            {
                this.mainAnimation.Flip(t);
                this._spriteFlip = t;
            }
        }
        /// <summary>
        /// Sets the same scaling field as the Scale property.
        /// </summary>
        public void ScaleSprite(float r)
        {
            this._spriteScaling = r;
        }
        public float Scale
        {
            get
            {
                return this._spriteScaling;
            }
            set
            {
                this._spriteScaling = value;
            }
        }
        public float Rotation
        {
            get
            {
                return this._spriteRotation;
            }
            set
            {
                this._spriteRotation = value;
            }
        }
        public GameObject.SpritePriorityType SpritePriority
        {
            get
            {
                return this.priority;
            }
            set
            {
                this.priority = value;
            }
        }
        /// <summary>
        /// A zero in either count disables flickering and forces the object visible; nonzero counts
        /// leave the current counter and visibility as they are.
        /// </summary>
        protected void SetFlickering(int vis, int invis)
        {
            if (vis == 0 || invis == 0)
            {
                this.visible = true;
            }
            this.flickerFreq = vis;
            this.invisibleFlickerFreq = invis;
        }
        /// <summary>
        /// Toggles visibility each time the counter reaches the current phase's count: with vis 3
        /// and invis 2, the third call hides the object and the second call after that shows it
        /// again; dt is not used.
        /// </summary>
        protected void UpdateFlickering(float dt)
        {
            if (this.flickerFreq == 0 || this.invisibleFlickerFreq == 0)
            {
                return;
            }
            this.flickerCount++;
            if (this.visible)
            {
                if (this.flickerCount >= this.flickerFreq)
                {
                    this.flickerCount = 0;
                    this.visible = false;
                    return;
                }
            }
            else if (this.flickerCount >= this.invisibleFlickerFreq)
            {
                this.flickerCount = 0;
                this.visible = true;
            }
        }
        /// <summary>
        /// Empty hooks for subclasses; nothing in this class calls them.
        /// </summary>
        public virtual void OnCollision(GameObject g)
        {
        }
        public virtual void TakeDamage(GameObject offender, int amount)
        {
        }
    }
}
