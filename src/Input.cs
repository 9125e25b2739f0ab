using System;

namespace Explosive
{
    /// <summary>
    /// Demo input, one byte of these bits per 1/60 s tick; the Player tests the same bits as plain
    /// masks.
    /// </summary>
    public static class Input
    {
        [Flags]
        public enum Commands
        {
            None = 0,
            Right = 1,
            Left = 2,
            Throw = 4,
            Jump = 8,
        }
    }
}
