/*
 * A food pickup worth a fixed score by kind, collected on touch with a sound and a points effect.
 * Its texture comes from a static array indexed by the FruitType value and filled by Load, so Load
 * must run before any fruit is built. Unlike the other bonuses it asks for collision callbacks,
 * and a BigBombExplosion hitting it removes the fruit and spawns one gem in its place, thrown
 * upward and away from the blast.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Explosive.Effects;

namespace Explosive
{
    class BonusFruit : BonusObject
    {
        public const float DefaultLifeTime = 12;
        public enum FruitType
        {
            Banana = 0,
            Apple,
            Pineapple,
            Grapefruit,
            Carrot,
            CakeSlice,
            Cake,
            IceCream1,
            PizzaSlice,
            Steak,

            /// <summary>
            /// Not a fruit: its value sizes the texture array.
            /// </summary>
            Count
        }

        FruitType fruitType;
        Animation idleAnim;
        int Score;

        /// <summary>
        /// Indexing _texture by the enum value throws for Count or any value outside the array.
        /// </summary>
        public BonusFruit(Game1 g, FruitType t, Vector2 pos, Vector2 vel)
            : base(g, _texture[(int)t], pos, vel, DefaultLifeTime)
        {
            fruitType = t;
            UntouchableTime = 0.4f;

            Texture2D tex = _texture[(int)t];
            TextureRect = new Rectangle(0, 0, tex.Width, tex.Height);

            idleAnim = new Animation(tex, TextureRect, Animation.Flags.Loop);
            idleAnim.AddSimpleFrame(1); // Rest

            // Animation chaining
            spawnAnim.Next = idleAnim;
            // Each fruit plays its spawn effect at a random 0.8 to 1.2 speed, so a batch spawned
            // together does not animate in step.
            spawnAnim.TimeScale = Utils.FRnd(0.8f, 1.2f);

            SpritePriority = SpritePriorityType.Back;

            Score = GetScore(t);

            // Needed for OnCollision to receive the bomb explosion; BonusObject turns this off by
            // default.
            RequestOnCollision = true;
        }

        /// <summary>
        /// Kinds missing from the switch, such as Count, score 0.
        /// </summary>
        private int GetScore(FruitType t)
        {
            switch (t)
            {
                case FruitType.Banana: return 50;
                case FruitType.Apple: return 100;
                case FruitType.Pineapple: return 150;
                case FruitType.Grapefruit: return 150;
                case FruitType.Carrot: return 150;
                case FruitType.Steak: return 150;
                case FruitType.CakeSlice: return 200;
                case FruitType.Cake: return 250;
                case FruitType.IceCream1: return 250;
                case FruitType.PizzaSlice: return 300;
            }
            return 0;
        }

        protected override void OnPlayerContact()
        {
            base.OnPlayerContact();

            al.AddEffect(new BonusPoints(al, Centre, Score, Color.LightGreen));

            al.Player.Score += Score;
            al.PlaySound("FruitPick");
        }

        public override void OnCollision(GameObject g)
        {
            base.OnCollision(g);

            if (g is BigBombExplosion)
            {
                // BOOM !
                al.RemoveObject(this);

                Vector2 dir = Vector2.UnitY;
                // Normalizing a zero vector is undefined, so a fruit exactly at the blast centre
                // falls back to straight up.
                if (Centre != g.Centre) dir = Vector2.Normalize(this.Centre - g.Centre);

                // Fixed upward speed of 12, with sideways speed at 40% of that along the push
                // direction; a fruit straight right of the blast gets (4.8, 12).
                Vector2 vel = Vector2.UnitY * 12 * 1.0f;
                vel.X = dir.X * 12 * 0.4f;
                al.bonusManager.SpawnSingleGem(Centre, vel);
            }
        }

        public static Texture2D[] _texture = new Texture2D[(int)FruitType.Count];

        static Texture2D LoadTex(ContentManager content, string name)
        {
            return content.Load<Texture2D>("Images/Bonus/" + name);
        }

        /// <summary>
        /// Slots must follow the FruitType order, since constructors read _texture by enum value.
        /// </summary>
        public static new void Load(ContentManager content)
        {
            _texture[0] = LoadTex(content, "Bonus_Banana");        //Banana = 0,
            _texture[1] = LoadTex(content, "Bonus_Apple1");        //Apple,
            _texture[2] = LoadTex(content, "Bonus_Pineapple");     //Pineapple,
            _texture[3] = LoadTex(content, "Bonus_Grapefruit");    //Grapefruit,
            _texture[4] = LoadTex(content, "Bonus_Carrot");        //Carrot,
            _texture[5] = LoadTex(content, "Bonus_CakeSlice");     //CakeSlice,
            _texture[6] = LoadTex(content, "Bonus_Cake");          //Cake,
            _texture[7] = LoadTex(content, "Bonus_IceCream1");     //IceCream1,
            _texture[8] = LoadTex(content, "Bonus_PizzaSlice");    //PizzaSlice,
            _texture[9] = LoadTex(content, "Bonus_Steak");         //Steak,
        }
    }
}
