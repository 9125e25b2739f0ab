/*
 * Holds game-wide movement tuning values; the const fields are fixed at compile time, while the
 * others are static fields that can be changed at run time. TileSize converts world units to
 * pixels, as the pattern backdrops do when scrolling.
 */
namespace Explosive {
    static class Physics {
        public static float TileSize { get { return _tileSize; } set { _tileSize = value; } }
        private static float _tileSize = 64;

        public const float BombInitialVSpeed = 4.5f;
        public const float BonusGemSpeed = 12;
        public const float BonusFruitSpeed = 15;
        public const float BaseMonsterSpeed = 5;
        public static float BombInitialHSpeed = 4.5f;
        public const float BombHorizontalDump = 2.5f;

        public static float Gravity = -30;
        public static float MaxHorizVelocity = 25;
        public static float MaxVertVelocity = 25;

        public static float PlayerSpeed = 8;
        public static float PlayerJumpSpeed = 14.5f;
        public static float PlayerJumpCorrection = 2.5f;
        public static float PlayerGroundInertia = 20;
        public static float PlayerJumpBoost = 6;
        public static float PlayerFlightMoveDamp = 0.8f;

        public const float DefaultWalkableLimit = 0.75f;
    }
}
