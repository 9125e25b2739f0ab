using Microsoft.Xna.Framework.Content;


namespace Explosive.Effects
{
    class StaticLoader
    {
        /// <summary>
        /// Loads the shared effect content once, before any of these effects is created.
        /// </summary>
        public static void Load(ContentManager content)
        {
            Stars.Load(content);
            SmokePuff.Load(content);
            Muzzle.Load(content);
            BonusStars.Load(content);
            BigSpawn.Load(content);
            Sparkles.Load(content);
        }
    }
}
