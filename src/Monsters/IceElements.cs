/*
 * Builds ice patches along map surfaces and melts them away after a timeout. IceTrail walks
 * outward from a start point in both directions along the nearest map segments. It records a
 * position, rotation and formation speed for each slot, then spawns an IceElementShadow and an
 * IceElement for every slot that is flat enough. Each element plays a forming animation, holds a
 * looping frame, and after Meltdown or damage plays a meltdown animation and removes itself. When
 * the trail's lifetime runs out it melts every piece it spawned and detaches from its owner.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Explosive.Monsters
{
    class IceElement : GameObject
    {
        public const float DefaultRadius = 0.25f;
        public const float LifeTime = 2.0f;

        private static Texture2D _texture;
        private static Texture2D _mainTexture;
        private static Texture2D _shadowTexture;

        private Animation anim;
        private Animation formAnim;
        private Animation meltdownAnim;

        /// <summary>
        /// Starts at LifeTime, but Update only reacts once it is zero or below, which TakeDamage
        /// and Meltdown set.
        /// </summary>
        private float time = LifeTime;

        /// <summary>
        /// Reads the static texture, so Load must have run first; subclasses pass their own texture
        /// through the second constructor instead.
        /// </summary>
        public IceElement(Game1 g, Vector2 centre, float rot, float timeScale)
            : base(g, _texture)
        {
            SetupAnimations(_texture, centre, rot, timeScale);
        }

        public IceElement(Game1 g, Texture2D tex, Vector2 centre, float rot, float timeScale)
            : base(g, tex)
        {
            SetupAnimations(tex, centre, rot, timeScale);
        }

        /// <summary>
        /// Frames are square, with a side equal to the texture height. formAnim is built from anim
        /// and adds four frames of 0.06 * timeScale seconds each, so timeScale 0.5 gives 0.03 s per
        /// frame. It then hands over to the looping single frame. meltdownAnim is built from
        /// formAnim with four frames at a fixed 0.1 s. All three take the same rotation, so the
        /// sprite lies along its surface.
        /// </summary>
        private void SetupAnimations(Texture2D tex, Vector2 centre, float rot, float timeScale)
        {
            Centre = centre;

            int size = tex.Height;
            anim = new Animation(tex, new Rectangle(0, 0, size, size), Animation.Flags.Loop);
            anim.AddSimpleSequence(1, 1f);
            anim.Rotation = rot;

            formAnim = new Animation(anim);
            formAnim.AddSimpleSequence(4, 0.06f * timeScale);
            formAnim.Rotation = rot;
            formAnim.Next = anim;

            meltdownAnim = new Animation(formAnim);
            meltdownAnim.AddSimpleSequence(4, 0.1f);
            meltdownAnim.Rotation = rot;

            SetMainAnimation(formAnim);
            DrawAfterScene = true;
            Radius = DefaultRadius;
        }

        /// <summary>
        /// Any damage, whatever the amount, starts the meltdown on the next Update.
        /// </summary>
        public override void TakeDamage(GameObject offender, int amount)
        {
            base.TakeDamage(offender, amount);
            time = 0;
        }

        public void Meltdown()
        {
            time = 0;
        }

        /// <summary>
        /// Melting takes two phases. The first Update with time at or below zero swaps in
        /// meltdownAnim and returns, so the Ended check only ever sees the meltdown animation. A
        /// later Update removes the element once that animation has ended.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);
            if (time <= 0)
            {
                if (GetMainAnimation() != meltdownAnim)
                {
                    SetMainAnimation(meltdownAnim);
                    return;
                }
                if (GetMainAnimation().Ended)
                {
                    al.RemoveObject(this);
                }
            }
        }



        public static void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Monsters/IceElement");
        }
    }

    /*
     * Ice Element Smokes
     */
    class IceElementShadow : IceElement
    {
        private static Texture2D _texture;

        public IceElementShadow(Game1 g,Vector2 centre, float rot, float timeScale)
            : base(g,_texture, centre, rot,timeScale)
        {
        }

        /// <summary>
        /// Hides IceElement.Load rather than overriding it, so both Loads must be called to fill
        /// both static textures.
        /// </summary>
        new public static void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Monsters/IceElementShadow");
        }
    }

    /*
    * Ice Trail
    */
    class IceTrail : GameObject
    {

        const int ElementsCount = 10;
        /// <summary>
        /// Each step along the surface is CheckRadius / 2 * 1.5 = 0.375 units.
        /// </summary>
        const float CheckRadius = 0.5f;
        /// <summary>
        /// Pieces are lifted this far off the surface along its normal.
        /// </summary>
        const float IceDeltaPos = 0.01f;
        bool _isValid = false;

        private Snoman puppet;
        private float lifeTime;
        private Vector2 centre;
        private Game1 game;

        /// <summary>
        /// Slot 0 is the centre, slots 1 to 10 are the first side (toward negative X) and slots 11
        /// to 20 are the second side.
        /// </summary>
        Vector2[] epos = new Vector2[ElementsCount * 2 + 1];  // 2 full sides + 1 for right angle
        float[] erot = new float[ElementsCount * 2 + 1];
        float[] timeScale = new float[ElementsCount * 2 + 1];

        private IceElement[] elements = new IceElement[ElementsCount * 2 + 1];
        private IceElementShadow[] shadows = new IceElementShadow[ElementsCount * 2 + 1];

        /// <summary>
        /// The trail itself has no texture and zero radius. Generate spawns all its pieces at once,
        /// so the game's map must already be set up.
        /// </summary>
        public IceTrail(Game1 g, Snoman owner, Vector2 cent, Vector2 dir, float time) :
            base(g, null)
        {
            puppet = owner;
            centre = cent;
            lifeTime = time;
            game = g;
            Radius = 0f;
            Generate(cent, dir);
        }

        public void SetLifeTime(float s)
        {
            lifeTime = s;
        }


        void Generate(Vector2 point, Vector2 v)
        {
            // acos(0.71) is about 0.78 rad, roughly 45 degrees. A slot whose normal leans further
            // than this from +Y ends its side, and so does a slot never filled, which keeps its π
            // marker.
            double limitAngle = Math.Acos(0.71f);

            v.Normalize();
            // d is v turned a quarter turn: for v = (0, 1), d = (1, 0).
            Vector2 d = new Vector2(v.Y, -v.X);
            Vector2 curr = point;


            // The angle is measured from +Y and signed by X: normal (0, 1) gives 0, (1, 0) gives
            // π/2, and (-1, 0) gives -π/2.
            float rot = (float)Math.Acos(v.Y);
            if (v.X < 0)
            {
                rot = -rot;
            }

            epos[0] = curr + v * IceDeltaPos;
            centre = epos[0];
            erot[0] = rot;
            timeScale[0] = 0.5f;

            // The first pass forces d toward negative X; after the pass, side flips to +1 for the
            // other direction.
            float side = -1;
            Vector2 last = epos[0];

            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < ElementsCount; i++)
                {
                    // Math.Sign returns 0 when d.X is 0, so a vertical d is negated here but still
                    // steps straight.
                    if (Math.Sign(d.X) != side)
                    {
                        d = -d;
                    }
                    curr += d * (CheckRadius / 2f) * 1.5f;
                    

                    // The slot counts as steep until a surface point fills it, so the passes below
                    // end this side at the first slot left unfilled.
                    erot[j * ElementsCount + 1 + i] = MathHelper.Pi;
                    float dist = 0;
                    // Snaps curr onto the nearest segment within 0.5. If there is none, the slot
                    // stays unfilled and curr keeps advancing; the spawn passes end the side at
                    // that slot.
                    Segment s = game.Map.GetNearestSegment(curr, 0.5f, ref curr, ref dist);
                    if (s != null)
                    {
                        Vector2 ce = curr + s.n * IceDeltaPos;

                        // A map segment between the previous piece and the new position ends this
                        // side.
                        if (game.Map.CheckSegment(last, ce))
                        {
                            /* Hole in surface */
                            break;
                        }

                        rot = (float)Math.Acos(s.n.Y);
                        if (s.n.X < 0)
                        {
                            rot = -rot;
                        }

                        epos[j * ElementsCount + 1 + i] = ce;
                        erot[j * ElementsCount + 1 + i] = rot;
                        // Formation slows outward: i = 0 gives 0.5 and i = 9 gives 1.22. Frame
                        // times therefore grow from 0.03 s to about 0.073 s, and the ice spreads
                        // from the centre.
                        timeScale[j * ElementsCount + 1 + i] = 0.5f + ((float)i / 10f) * 0.8f;
                        // The next step follows this segment's tangent, so the trail bends with
                        // curved ground.
                        d = new Vector2(s.n.Y, -s.n.X);


                        last = ce;
                    }
                }

                side = -side;
                d = new Vector2(v.Y, -v.X);
                curr = point;
            }

            // Both spawn passes use the same stopping rule, so shadows and elements fill the same
            // slots. A steep slot on the first side sets i to ElementsCount, and the increment
            // resumes at slot 11. A steep centre or second-side slot ends the loop, so a steep
            // centre spawns nothing.
            for (int i = 0; i < ElementsCount * 2 + 1; i++)
            {
                if (Math.Abs(erot[i]) > limitAngle)
                {
                    if (i > 0 && i < ElementsCount + 1)
                    {
                        /* 2nd (different) full sise */
                        i = ElementsCount;
                        continue;
                    }
                    break;
                }
                else
                {
                    shadows[i] = new IceElementShadow(game, epos[i], erot[i], timeScale[i]);
                    game.AddObject(shadows[i]);
                }
            }
            for (int i = 0; i < ElementsCount * 2 + 1; i++)
            {
                if (Math.Abs(erot[i]) > limitAngle)
                {
                    if (i > 0 && i < ElementsCount + 1)
                    {
                        /* 2nd (different) full sise */
                        i = ElementsCount;
                        continue;
                    }

                    break;
                }
                else
                {
                    if (i == 0)
                    {
                        // Only reached when the centre slot spawns, which is what Valid reports.
                        _isValid = true;
                    }
                    elements[i] = new IceElement(game, epos[i], erot[i], timeScale[i]);
                    game.AddObject(elements[i]);
                }
            }
        }


        public override void Update(float dt)
        {
            base.Update(dt);
            lifeTime -= dt;
            // Melted pieces remove themselves once their animation ends. The trail then leaves the
            // game and its owner's list.
            if (lifeTime <= 0)
            {
                foreach (IceElement e in elements)
                {
                    if (e != null)
                    {
                        e.Meltdown();
                    }
                }
                foreach (IceElementShadow s in shadows)
                {
                    if (s != null)
                    {
                        s.Meltdown();
                    }
                }
                game.RemoveObject(this);
                puppet.RemoveIceTrail(this);
            }
        }

        public bool Valid
        {
            get
            {
                return _isValid;
            }
        }

        /// <summary>
        /// Returns the lifted centre slot position that Generate stored, not the raw constructor
        /// point.
        /// </summary>
        public Vector2 Centre
        {
            get
            {
                return centre;
            }
        }
    }



}
