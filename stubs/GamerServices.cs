// Stand-in for XNA's GamerServices (Xbox LIVE sign-in and marketplace), which MonoGame lacks.
// It is not rebuilt: nobody is ever signed in, the marketplace refuses as it does for a player
// with no signed-in profile, and the game stays in trial; only a test's own call sets it paid.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static bool isTrialMode = true;

        public static bool IsTrialMode
        {
            get { return isTrialMode; }
            internal set { isTrialMode = value; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new GamerPrivilegeException();
        }
    }

    public class GamerPrivilegeException : Exception
    {
    }

    public class Gamer
    {
        public static SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();

        public string Gamertag { get; private set; }
    }

    public class SignedInGamer : Gamer
    {
    }

    public class SignedInGamerCollection
    {
        public SignedInGamer this[PlayerIndex index]
        {
            get { return null; }
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
