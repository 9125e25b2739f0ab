/*
 * Runs a frog monster that hops around the map and catches bombs with its tongue. Update picks a
 * branch from the current main animation. While airborne it resolves map contacts and applies
 * gravity. On the ground it waits out idleTime, then either plays the bomb explosion or chooses a
 * jump by simulating candidates in FeasibleJump. UpdateTongue runs whenever no meal pause is
 * active: CheckBombs picks a target, then the tongue reels out, links the bomb, reels it in and
 * swallows it, which sets ateBomb for the next grounded turn. Load must run before any Frog is
 * built, because the constructor reads the static texture.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using Explosive.Effects;


namespace Explosive.Monsters
{
    class Frog : Monster
    {
        // Constants
        const float BaseSpeed = 4.0f;
        /// <summary>
        /// MaxJumpDistance caps the path length that FeasibleJump simulates. MaxTravelDistance caps
        /// how far a landing spot may be from startingPosition, which keeps the frog within 15
        /// units of where it spawned.
        /// </summary>
        const float MaxJumpDistance = 14.0f;
        const float MaxTravelDistance = 15.0f;

        /// <summary>
        /// After the tongue fully retracts, this many seconds must pass before UpdateTongue runs
        /// again.
        /// </summary>
        const float TotalMealTime = 1.0f;

        /// <summary>
        /// The tongue reaches at most 2 units and extends at 25 units/s. After grabbing a bomb it
        /// starts reeling in at speed 0 and accelerates at 40 units/s² up to 15, which takes 0.375
        /// s.
        /// </summary>
        const float MaxTongueLen = 2.0f;
        const float ReelingOutSpeed = 25.0f;
        const float ReelingInSpeed = 15.0f;
        const float ReelingAccel = 40.0f;

        /// <summary>
        /// This is the minimum cosine between the facing direction and the direction to a bomb,
        /// about a 53 degree cone either side. It is used both to pick a bomb and to abort a reach
        /// when the bomb leaves the cone.
        /// </summary>
        const float GrabAngleDot = 0.6f;

        // Local
        enum TonguePhase { Rest, In, Out}

        Animation jumpAnim, landAnim, flyAnim, fallAnim, explodeAnim;
        /// <summary>
        /// The X part is mirrored by the sign of am.X, so the mouth sits on the side the frog
        /// faces.
        /// </summary>
        readonly Vector2 MouthOffset = new Vector2(0.4f, -0.1f);
        /// <summary>
        /// This is the reference point for the MaxTravelDistance check in FeasibleJump.
        /// </summary>
        Vector2 startingPosition;

        /// <summary>
        /// trackedBomb is the bomb the tongue is reaching for. linkedBomb is the bomb that has been
        /// grabbed and is being reeled in. bombPosition records where it was grabbed.
        /// </summary>
        Bomb trackedBomb, linkedBomb;
        Vector2 bombPosition;
        float mealTime;
        Vector2 tonguePos;
        TonguePhase tonguePhase;
        float tongueLen, tongueSpeed;

        /// <summary>
        /// Set when a linked bomb reaches the mouth. While it is set, landing uses a shorter wait
        /// and the next grounded turn plays explodeAnim instead of jumping.
        /// </summary>
        bool ateBomb;
        /// <summary>
        /// Counts down the jumps left before the frog turns toward the player. Zero or below
        /// changes how the next direction is chosen.
        /// </summary>
        int nJumps;

        Animation walk, idle, spit;
        Vector2 start;
        /// <summary>
        /// Seconds the frog stays on the ground before its next action.
        /// </summary>
        float idleTime;

        // Main texture
        protected static Texture2D _texture;

        public Frog(Game1 g, Vector2 pos)
            : base(g, _texture)
        {
            Centre = pos;
            startingPosition = pos;

            // Frames are 64-pixel-wide columns of the texture, and the frame numbers passed to
            // AddFrame index those columns.
            int s = 64;
            Vector2 origin = new Vector2(s / 2, s / 2);

            idle = new Animation(_texture, new Rectangle(0, 0, s, _texture.Height), Animation.Flags.MobEyesAnchor | Animation.Flags.Initialized);
            idle.AddFrame(0, 0.1f, origin);// stage 0

            // The jump plays frames 3, 1, 2 and then hands over to the looping flyAnim through
            // Next.
            jumpAnim = new Animation(idle, Animation.Flags.MobEyesAnchor);
            jumpAnim.AddFrame(3, 0.03f, origin);// stage 3-start of jump
            jumpAnim.AddFrame(1, 0.05f, origin);// stage 1            
            jumpAnim.AddFrame(2, 0.2f, origin);// stage 2

            flyAnim = new Animation(idle, Animation.Flags.MobEyesAnchor | Animation.Flags.Initialized);
            flyAnim.AddFrame(1, 0.04f, origin);
            jumpAnim.Next = flyAnim;

            landAnim = new Animation(idle, Animation.Flags.MobEyesAnchor);
            landAnim.AddFrame(3, 0.1f, origin);// stage 3-start of jump
            landAnim.Next = idle;

            fallAnim = new Animation(_texture, new Rectangle(0, 0, s, _texture.Height), Animation.Flags.MobEyesAnchor | Animation.Flags.Initialized);
            fallAnim.AddFrame(0, 0.1f, origin);// stage 0

            // Frame 4 is repeated with origins shifted by about 3.2 and 3.84 pixels, which makes
            // the sprite shake.
            explodeAnim = new Animation(idle, Animation.Flags.MobEyesAnchor);
            explodeAnim.AddFrame(4, 0.1f, origin + new Vector2(-s * 0.05f, -s * 0.06f));
            explodeAnim.AddFrame(4, 0.1f, origin + new Vector2(s * 0.05f, s * 0.06f));
            explodeAnim.AddFrame(4, 0.1f, origin + new Vector2(0.0f, -s * 0.05f));
            explodeAnim.AddFrame(4, 0.1f, origin);


            // Rightmost frame of texture contains the rolling animation
            animRolling = new Animation(_texture, new Rectangle(_texture.Width - s, 0, s, s), Animation.Flags.Loop);
            animRolling.AddSimpleFrame(1.0f);

            // The sign of am.X is the facing used for flipping, mouth side, tongue aim and jump
            // direction. The frog starts facing right at BaseSpeed.
            am = new Vector2(BaseSpeed, 0.0f);
            // Starting in flyAnim puts the frog in the airborne branch, so it falls and lands
            // through the normal collision path.
            SetMainAnimation(flyAnim);

            Radius = 0.5f;
            Health = 1;
            MaxHealth = 1;

            start = Centre;
            // Jump at least once
            nJumps = Utils.Rnd(1, 6);

            tonguePhase = TonguePhase.Rest;
        }

        /// <summary>
        /// Loads the static texture.
        /// </summary>
        public static void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Monsters/Frog");
        }

        /// <summary>
        /// Draw method. Draws the tongue when needed
        /// </summary>
        /// <param name="batch"></param>
        public override void Draw(SpriteBatch batch)
        {
            base.Draw(batch);

            if (tonguePhase != TonguePhase.Rest)
            {
                al.Map.DrawLine(CalculateMouthPos(), tonguePos, 0.1f, Color.Red);
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // No point doing more
            if (Dying)
            {
                // A bomb the tongue was reaching for is let go, so other frogs can target it.
                if (trackedBomb != null)
                {
                    trackedBomb.Tracked = false;
                    trackedBomb = null;
                }
                if (linkedBomb != null)
                {
                    // A linked bomb has its fuse pushed far out and gravity off, so it is removed
                    // rather than left hanging.
                    al.RemoveObject(linkedBomb);
                    linkedBomb = null;
                    tonguePhase = TonguePhase.Rest;
                }

                return;
            }

            // The main animation serves as the frog's state: explode, airborne, or grounded
            // (idle/land).
            Animation anim = GetMainAnimation();

            if (anim == explodeAnim)
            {
                // Clearing this at once ensures one swallowed bomb triggers only one explosion.
                ateBomb = false;

                if (anim.Ended)
                {
                    // The smoke comes out on the facing side. The second puff is given a
                    // horizontal speed of 2–3 units/s in that direction.
                    float s = Math.Sign(am.X);
                    idleTime = 0.4f;

                    al.AddEffect(new SmokePuff(al, SmokePuff.Kind.Black, Centre + new Vector2(s * 0.6f, 0.0f)));
                    al.AddEffect(new SmokePuff(al, SmokePuff.Kind.Black, Centre + new Vector2(s * 0.8f, Utils.FRnd(-0.3f, 0.3f)),
                        new Vector2(s * Utils.FRnd(2.0f, 3.0f), 0.0f)));

                    SetMainAnimation(idle);
                    // Restores the open eyes, which were swapped for closed ones when the
                    // explosion started.
                    SetEyesAnimation(animEyes);
                }
            }
            else if (anim != idle && anim != landAnim)
            {
                Vector2 point = Vector2.Zero;
                // GetFreePosition pushes the frog out of solid map cells. If it moved, the push
                // direction shows which kind of surface was hit.
                point = al.Map.GetFreePosition(Centre, Radius);

                if (point != Centre)
                {
                    Vector2 normal = Vector2.Normalize(point - Centre);
                    Centre = point;
                    
                    // A push with a small vertical part means a wall: the horizontal speed is
                    // reflected and the frog bounces up at 15 (4 × 3 + 3). A push pointing down
                    // means a ceiling, and the vertical speed is zeroed. A push of (0.6, 0.8) has
                    // Y ≥ 0.707, so it counts as a floor and the frog lands.
                    if (normal.Y < 0.707f && normal.Y > -0.4f)
                    {
                        Velocity = new Vector2(-Velocity.X, BaseSpeed * 3.0f + 3.0f);
                        am.X = Velocity.X;
                        SetMainAnimation(jumpAnim);
                    }
                    else if (normal.Y < -0.4f)
                    {
                        Velocity = new Vector2(Velocity.X, 0.0f);
                        SetMainAnimation(flyAnim);
                    }
                    else
                    {
                        SetMainAnimation(landAnim);
                        Velocity = Vector2.Zero;

                        if (ateBomb)
                        {
                            // After eating a bomb the frog waits only 0.3 s before exploding.
                            // Otherwise it waits 0.5 s plus a random extra.
                            idleTime = 0.3f;
                        }
                        else
                        {
                            idleTime = 0.5f + Utils.FRnd(0.5f);
                        }
                    }
                }
            }
            else
            {
                idleTime -= dt;

                // The frog acts only after its wait has run out and while IsInHotSpot returns
                // true. Otherwise idleTime keeps going further negative.
                if (idleTime < 0.0f && IsInHotSpot())
                {
                    if (ateBomb)
                    {
                        SetMainAnimation(explodeAnim);
                        SetEyesAnimation(animClosedEyes);
                    }
                    else
                    {
                        // Example: a failed attempt sets nJumps to 0, and the next decrement makes
                        // it -1. The frog then jumps opposite to am.X, so it turns back. Reaching
                        // exactly 0 aims at the player instead.
                        nJumps--;

                        float dir;

                        if (nJumps == 0)
                        {
                            // This gives 0 when the player is directly above or below. The jump is
                            // then vertical, and the guard further down keeps am.X unchanged.
                            dir = Math.Sign(al.Player.Centre.X - Centre.X);
                        }
                        else if (nJumps < 0)
                        {
                            dir = Math.Sign(-am.X);
                        }
                        else
                        {
                            dir = Math.Sign(am.X);
                        }

                        // The low jump uses a horizontal speed of 3.6–4.4 and a vertical speed of
                        // 15. If it cannot land, it is retried at half the horizontal speed.
                        Vector2 v1 = new Vector2(dir * BaseSpeed * Utils.FRnd(0.9f, 1.1f), BaseSpeed * 3.0f + 3.0f);
                        Vector2 topPoint = Vector2.Zero;

                        bool success = false;

                        success = FeasibleJump(v1, ref topPoint);
                        
                        if (!success)
                        {
                            v1.X = v1.X * 0.5f;
                            success = FeasibleJump(v1, ref topPoint);
                        }

                        // The high jump has a vertical speed of 20. It wins if the low jump
                        // failed, or if it lands closer to the player than the low jump.
                        Vector2 v2 = new Vector2(dir * BaseSpeed * Utils.FRnd(0.9f, 1.1f), BaseSpeed * 5.0f);
                        Vector2 endPoint = Vector2.Zero;
                        bool jump2success;

                        jump2success = FeasibleJump(v2, ref endPoint);

                        if (jump2success)
                        {
                            if (!success || Vector2.Distance(al.Player.Centre, endPoint) < Vector2.Distance(al.Player.Centre, topPoint))
                            {
                                v1 = v2;
                                success = true;
                            }
                        }

                        if (success)
                        {
                            // After a successful jump the countdown restarts at a random value
                            // from Utils.Rnd(1, 4).
                            nJumps = Utils.Rnd(1, 4);
                            SetMainAnimation(jumpAnim);
                            Velocity = v1;

                            if (v1.X != 0.0f)
                                am.X = v1.X;
                        }
                        else
                        {
                            nJumps = 0;
                        }
                    }
                }
            }

            // Updating the tongue is suspended while a meal pause counts down. SubToZero stops
            // mealTime at exactly zero, so the equality check becomes true again.
            if (mealTime == 0.0f)
            {
                UpdateTongue(dt);
            }
            else
            {
                mealTime = Utils.SubToZero(mealTime, dt);
            }

            anim = GetMainAnimation();

            // Gravity and movement apply only in airborne states. A grounded frog stays exactly
            // where it landed.
            if (anim != idle && anim != landAnim && anim != explodeAnim)
            {
                velocity.Y += Physics.Gravity * dt;
                FlipSprite(am.X < 0);
                Velocity = CheckVelocity(Velocity);
                Centre += Velocity * dt;
            }

            // A downward speed above 9 (BaseSpeed × 2.25) switches to the fall pose. Negative Y is
            // therefore downward here.
            if (Velocity.Y < -BaseSpeed * 2.25f && anim != fallAnim)
            {
                SetMainAnimation(fallAnim);
            }
        }

        /// <summary>
        /// Returns true if a jump lands within MaxJumpDistance of travel and no farther than MaxTravelDistance
        /// from the starting position.
        /// </summary>
        /// <param name="vel">The  velocity of the jump</param>
        /// <param name="landingSpot">Where the frog would land on a successful jump</param>
        /// <returns>Returns true if a jump is possible</returns>
        bool FeasibleJump(Vector2 vel, ref Vector2 landingSpot)
        {
            // Steps a ballistic path at 60 Hz, using the same wall, ceiling and floor rules as
            // Update. The jump succeeds at the first floor contact, provided that spot is within
            // MaxTravelDistance of startingPosition. It fails once the path length reaches
            // MaxJumpDistance. landingSpot is written only when a floor is reached.
            if (vel.Length() == 0.0f)
                throw new InvalidCastException("Will loop forever!");

            Vector2 point = Vector2.Zero;
            Vector2 lastPoint = Centre;
            float dt = 1.0f / 60.0f;
            float traveled = 0.0f;

            while (traveled < MaxJumpDistance)
            {
                point = al.Map.GetFreePosition(lastPoint, Radius);

                if (point != lastPoint)
                {
                    Vector2 normal = Vector2.Normalize(point - lastPoint);
                    lastPoint = point;

                    if (normal.Y < 0.707f && normal.Y > -0.4f)
                    {
                        vel = new Vector2(-vel.X, BaseSpeed * 3.0f + 3.0f);
                        traveled -= 0.0f;
                    }
                    else if (normal.Y < -0.4f)
                    {
                        vel = new Vector2(vel.X, 0.0f);
                    }
                    else
                    {
                        landingSpot = lastPoint;

                        if (Vector2.Distance(landingSpot, startingPosition) > MaxTravelDistance)
                            return false;

                        return true;
                    }
                }

                vel.Y += Physics.Gravity * dt;
                Vector2 displ = vel * dt;
                traveled += displ.Length();
                lastPoint += displ;
            }

            return false;
        }

        Vector2 CalculateMouthPos()
        {
            // Example: with Centre (10, 5) and am.X negative, the mouth is at (9.6, 4.9).
            Vector2 mouthPos = Centre;
            mouthPos.X += MouthOffset.X * Math.Sign(am.X);
            mouthPos.Y += MouthOffset.Y;
            return mouthPos;
        }

        void UpdateTongue(float dt)
        {
            Vector2 mouth = CalculateMouthPos();

            // When at rest, the frog looks for a new bomb. Marking it Tracked makes other frogs'
            // CheckBombs skip it.
            if (tonguePhase == TonguePhase.Rest)
            {
                if (trackedBomb == null)
                {
                    trackedBomb = CheckBombs();

                    if (trackedBomb != null)
                    {
                        trackedBomb.Tracked = true;
                        tonguePos = mouth;
                        tonguePhase = TonguePhase.Out;
                        tongueSpeed = ReelingOutSpeed;
                    }
                }
            }

            // The step size is the same for both phases. Only tongueSpeed differs, and it is 0
            // right after a grab.
            float tongueDispl = tongueSpeed * dt;

            if (tonguePhase == TonguePhase.Out)
            {
                // This is the cosine between the direction to the bomb and the facing. It is
                // checked against GrabAngleDot every frame the tongue is out.
                float angleDot = Vector2.Dot(Vector2.Normalize(trackedBomb.Centre - mouth), Vector2.UnitX * Math.Sign(am.X));
                // tongueLen counts the distance stepped, not the actual tip distance. At 25
                // units/s it hits the 2-unit limit after 0.08 s, and the tongue then retracts
                // empty.
                tongueLen += tongueDispl;

                if (tongueLen >= MaxTongueLen)
                {
                    tonguePhase = TonguePhase.In;
                    tongueLen = MaxTongueLen;
                    if (trackedBomb != null)
                        trackedBomb.Tracked = false;
                }
                else
                {
                    // The bomb moved out of the forward cone, so the reach is abandoned and the
                    // bomb released for others.
                    if (trackedBomb != null && angleDot < GrabAngleDot)
                    {
                        tonguePhase = TonguePhase.In;
                        trackedBomb.Tracked = false;
                    }
                    else if (tongueDispl > Vector2.Distance(tonguePos, trackedBomb.Centre))
                    {
                        // The bomb is caught once it is within one step of the tip. Its fuse is
                        // pushed far out, its motion and gravity are stopped, and the tongue's
                        // speed is reset so the reel-in starts from 0 and accelerates.
                        linkedBomb = trackedBomb;
                        linkedBomb.Linked = true;
                        linkedBomb.FuseTime = 1e6f;
                        linkedBomb.Velocity = Vector2.Zero;
                        linkedBomb.ApplyGravity(false);

                        bombPosition = linkedBomb.Centre;
                        tonguePos = bombPosition;
                        tonguePhase = TonguePhase.In;
                        tongueSpeed = 0;
                    }
                    else
                    {
                        // The tip advances along the current direction from the mouth to the bomb,
                        // so it follows a moving bomb. It is clamped to a circle of MaxTongueLen
                        // around the mouth.
                        tonguePos += Vector2.Normalize(trackedBomb.Centre - mouth) * tongueDispl;

                        if (Vector2.Distance(mouth, tonguePos) > MaxTongueLen)
                        {
                            tonguePos = mouth + Vector2.Normalize(tonguePos - mouth) * MaxTongueLen;
                            tongueLen = MaxTongueLen;
                        }
                    }
                }
            }
            else if (tonguePhase == TonguePhase.In)
            {
                // Retraction also counts down the stepped length. When it reaches 0, the meal
                // pause starts, any linked bomb is removed from the world, and ateBomb is set.
                tongueLen -= tongueDispl;

                if (tongueSpeed < ReelingInSpeed)
                {
                    tongueSpeed += ReelingAccel * dt;
                    if (tongueSpeed > ReelingInSpeed)
                        tongueSpeed = ReelingInSpeed;
                }

                if (tongueLen <= 0.0f)
                {
                    tongueLen = 0.0f;
                    mealTime = TotalMealTime;
                    tonguePhase = TonguePhase.Rest;

                    if (linkedBomb != null)
                    {
                        linkedBomb.Centre = mouth;
                        al.RemoveObject(linkedBomb);
                        linkedBomb = null;

                        ateBomb = true;
                    }

                    trackedBomb = null;
                }

                if (mouth != tonguePos)
                {
                    // The tip, and any linked bomb with it, moves toward the current mouth
                    // position, which follows the frog as it moves.
                    tonguePos += Vector2.Normalize(mouth - tonguePos) * tongueDispl;

                    if (linkedBomb != null)
                        linkedBomb.Centre = tonguePos;

                    if (Vector2.Distance(mouth, tonguePos) > MaxTongueLen)
                    {
                        tonguePos = mouth + Vector2.Normalize(tonguePos - mouth) * MaxTongueLen;
                        tongueLen = MaxTongueLen;
                    }
                }
            }
        }

        Bomb CheckBombs()
        {
            // Every qualifying bomb overwrites the previous one, so the last match in
            // ActiveObjects is chosen, not the nearest.
            Bomb result = null;
            Vector2 mouth = CalculateMouthPos();

            foreach (GameObject o in al.ActiveObjects)
            {
                float dist = MaxTongueLen;
                // am has no vertical part, so this compares the direction to each object with the
                // facing.
                float dot = Vector2.Dot(Vector2.Normalize(o.Centre - mouth),
                    Vector2.Normalize(am));

                if (o is Bomb)
                {
                    Bomb b = o as Bomb;

                    // A bomb qualifies when no frog has tracked or linked it, it is within 2 units
                    // of the mouth, CheckSegment reports nothing between mouth and bomb, and it
                    // lies inside the forward cone.
                    if (!b.Linked && !b.Tracked && Vector2.Distance(mouth, o.Centre) < dist
                         && !al.Map.CheckSegment(mouth, o.Centre) && dot >= GrabAngleDot)
                       
                    {
                        result = b;                     
                    }
                }
            }

            return result;
        }

        public override void OnKill(GameObject killer)
        {
            base.OnKill(killer);
            // Stops the tongue from being drawn after death. The bomb cleanup happens in the Dying
            // branch of Update.
            tonguePhase = TonguePhase.Rest;
        }

        public override int SplashKillScore
        {
            get { return 100; }
        }

        public override int DirectKillScore
        {
            get { return 300; }
        }

        public static Texture2D MainTexture
        {
            // Stays null until Load has been called.
            get { return _texture; }
        }
    }
}
