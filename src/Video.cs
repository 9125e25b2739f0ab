/*
 * Global display state: a fixed 1920x1080 virtual screen size, the desktop mode captured at start,
 * and ResScale, the ratio of the real viewport width to 1920. Initialize must run before any
 * conversion; until then ResScale is 1 and the conversions pass values through unchanged.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
	class Video
	{
		private const bool FullScreen = false;
		public static float ResScale = 1;
		public static float ScreenWidth = 1920;
		public static float ScreenHeight = 1080;
		public static int DesktopWidth;
		public static int DesktopHeight;
		public static GraphicsDeviceManager graphics;

		public static void Initialize(GraphicsDeviceManager graphics)
		{
			Video.graphics = graphics;

			DesktopWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
			DesktopHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;

			// Size of Draw Area
			graphics.PreferredBackBufferWidth = 1920;
			graphics.PreferredBackBufferHeight = 1080;
			graphics.SynchronizeWithVerticalRetrace = true;
			graphics.PreferMultiSampling = true;
			graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;

			// ApplyChanges runs before the viewport is read, so ResScale reflects the back buffer
			// just requested.
			graphics.ApplyChanges();

			ResScale = graphics.GraphicsDevice.Viewport.Width / 1920f;
		}

		//*************************************************************************
		// Convert From Screen Coordinates to virtual coordinates. 
		// The Virtual Screen is 1920x1080; on a smaller display, this scales them.
		public static Vector2 GetVirtualCoords(Vector2 screenCoords)
		{
			// Example: a 1280-wide viewport gives ResScale 0.667, so the screen point (640, 360)
			// maps to virtual (960, 540).
			return screenCoords / ResScale;
		}

		//*************************************************************************
		public static Vector2 VirtualToScreenCoords(Vector2 vCoords)
		{
			return vCoords * ResScale;
		}
	}

}
