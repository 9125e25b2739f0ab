/*
 * Hands one ContentManager to the static Load of five backdrop classes in turn, so all their
 * shared content is loaded by a single call.
 */
using Microsoft.Xna.Framework.Content;


namespace Explosive.Backdrops
{
    class StaticLoader
    {
        public static void Load(ContentManager content)
        {
            StaticCastleBackdrop.Load(content);
            Boss2Background.Load(content);
            Boss3Background.Load(content);
            FinalBackdrop.Load(content);
            BonusBackground.Load(content);
        }
    }
}
