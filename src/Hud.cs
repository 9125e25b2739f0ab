/*
 * Static drawing helpers for the heads-up display: flat and gradient quads, rounded panels, scaled
 * sprites, shadowed text and digit strips. Load must run before any draw call, because the effect,
 * font and digit texture it fills are used without checks. Quad and corner drawing rewrite shared
 * static vertex and index arrays, project pixel coordinates to clip space through MakePoint, and
 * draw with the effect's "Face" technique, alpha blending and no depth test. Sprite, text and
 * number helpers take positions in unscaled units, multiply them by Video.ResScale, and pass them
 * to a SpriteBatch the caller has already begun.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Explosive
{
	class Hud
	{
		/// <summary>
		/// Corner vertices of the one quad, in the order top-left, top-right, bottom-right,
		/// bottom-left. Every DrawQuad overload overwrites their positions and colours before
		/// drawing, so nothing here lasts beyond one call.
		/// </summary>
		static VertexPositionColor[] quadPointList = 
		{
			new VertexPositionColor(new Vector3(-1f,  1f, 0), Color.White),
			new VertexPositionColor(new Vector3( 1f,  1f, 0), Color.White),
			new VertexPositionColor(new Vector3( 1f, -1f, 0), Color.White),
			new VertexPositionColor(new Vector3(-1f, -1f, 0), Color.White)
		};
		
		/// <summary>
		/// Two triangles share the diagonal from vertex 2 to vertex 0 and together cover the quad;
		/// Length/3 gives the primitive count of 2.
		/// </summary>
		static short[] quadTriIndices =
		{
			0, 1, 2,
			2, 3, 0
		};
		
		/// <summary>
		/// Scratch buffers for DrawCorner. A fan with div segments needs div+2 vertices and 3*div
		/// indices, so these sizes allow div up to 30.
		/// </summary>
		static VertexPositionColor[] roundPoints = new VertexPositionColor[32];
		
		static short[] roundIndices = new short[96];
		
		static Effect fx;
		
		static SpriteFont mainFont;
		
		/// <summary>
		/// This offset is added after scaling, so the shadow stays 2 pixels down and right at any
		/// resolution.
		/// </summary>
		static Vector2 textShadowOffset = new Vector2(2f, 2f);
		
		static Texture2D numbersTexutre;
		
		public static void Load(ContentManager content)
		{
			fx = content.Load<Effect>("Effects/QuadEffect");
			mainFont = content.Load<SpriteFont>("MainFont");
			numbersTexutre = content.Load<Texture2D>("Images/Hud/BigFatNumbers");
		}
		
		public static void Init(GraphicsDevice dev)
		{
			
		}
		
		public static void DrawQuad(GraphicsDevice dev, Rectangle rect, Color color)
		{
			DrawQuad(dev, rect, color, color, color, color);
		}
		
		/// <summary>
		/// Vertical gradient: both top corners get colorTop and both bottom corners get
		/// colorBottom.
		/// </summary>
		public static void DrawQuad(GraphicsDevice dev, Rectangle rect, Color colorTop, Color colorBottom)
		{
			DrawQuad(dev, rect, colorTop, colorTop, colorBottom, colorBottom);
		}
		
		public static void DrawQuad(GraphicsDevice dev, Rectangle rect, Color tl, Color tr, Color br, Color bl)
		{
			// Rectangle edges are in unscaled screen pixels; MakePoint maps them to the -1..1
			// range the effect receives.
			quadPointList[0].Position = MakePoint(rect.Left, rect.Top);
			quadPointList[1].Position = MakePoint(rect.Right, rect.Top);
			quadPointList[2].Position = MakePoint(rect.Right, rect.Bottom);
			quadPointList[3].Position = MakePoint(rect.Left, rect.Bottom);
			
			quadPointList[0].Color = tl;
			quadPointList[1].Color = tr;
			quadPointList[2].Color = br;
			quadPointList[3].Color = bl;
			
			// Alpha blending lets translucent colours show what lies beneath, and with the depth
			// test off the quad always lands on top of the scene.
			dev.BlendState = BlendState.AlphaBlend;
			dev.DepthStencilState = DepthStencilState.None;
			
			fx.CurrentTechnique = fx.Techniques["Face"];
			foreach(EffectPass pass in fx.CurrentTechnique.Passes)
			{
				pass.Apply();
				dev.DrawUserIndexedPrimitives<VertexPositionColor>(
					PrimitiveType.TriangleList,
					quadPointList, 0, quadPointList.Length,
					quadTriIndices, 0, quadTriIndices.Length/3);
			}
			
		}
		
		public static void DrawQuad(GraphicsDevice dev, Vector2 ptl, Vector2 ptr, Vector2 pbr, Vector2 pbl,  Color color)
		{
			DrawQuad(dev, ptl, ptr, pbr, pbl, color, color, color, color);
		}
		
		/// <summary>
		/// Fills any four corners, so skewed shapes work too. The corners should go around in order
		/// so that triangles 0-1-2 and 2-3-0 meet without overlapping.
		/// </summary>
		public static void DrawQuad(GraphicsDevice dev, Vector2 ptl, Vector2 ptr, Vector2 pbr, Vector2 pbl,  Color tl, Color tr, Color br, Color bl)
		{
			quadPointList[0].Position = MakePoint(ptl);
			quadPointList[1].Position = MakePoint(ptr); 
			quadPointList[2].Position = MakePoint(pbr);
			quadPointList[3].Position = MakePoint(pbl);
			
			quadPointList[0].Color = tl;
			quadPointList[1].Color = tr;
			quadPointList[2].Color = br;
			quadPointList[3].Color = bl;
			
			dev.DepthStencilState = DepthStencilState.None;
			dev.BlendState = BlendState.AlphaBlend;
			
			fx.CurrentTechnique = fx.Techniques["Face"];
			foreach(EffectPass pass in fx.CurrentTechnique.Passes)
			{
				pass.Apply();
				dev.DrawUserIndexedPrimitives<VertexPositionColor>(
					PrimitiveType.TriangleList,
					quadPointList, 0, quadPointList.Length,
					quadTriIndices, 0, quadTriIndices.Length/3);
			}
			
		}
		
		public static void DrawSprite(SpriteBatch batch, Texture2D tex, Vector2 pos, Color color)
		{
			DrawSprite(batch, tex, pos, color, 1f);
		}
		
		/// <summary>
		/// The destination size is the texture size times Video.ResScale and scale, truncated to
		/// whole pixels. For example, a 64-pixel texture at ResScale 1.5 and scale 0.5 draws 48
		/// pixels wide. The whole texture is used as the source.
		/// </summary>
		public static void DrawSprite(SpriteBatch batch, Texture2D tex, Vector2 pos, Color color, float scale)
		{
			int sw = tex.Width;
			int sh = tex.Height;
			float w = sw*Video.ResScale*scale;
			float h = sh*Video.ResScale*scale;
			pos*=Video.ResScale;
			
			batch.Draw(tex, new Rectangle((int)pos.X, (int)pos.Y, (int)w, (int)h), new Rectangle(0, 0, sw, sh), color);
		}

		/// <summary>
		/// The sprite turns about the destination's top-left corner, because the origin passed is
		/// zero.
		/// </summary>
		public static void DrawSprite(SpriteBatch batch, Texture2D tex, Vector2 pos, Color color, float scale, float rotation)
		{
			int sw = tex.Width;
			int sh = tex.Height;
			float w = sw*Video.ResScale*scale;
			float h = sh*Video.ResScale*scale;
			pos*=Video.ResScale;
			
			batch.Draw(tex, new Rectangle((int)pos.X, (int)pos.Y, (int)w, (int)h), new Rectangle(0, 0, sw, sh), color, rotation, new Vector2(0f,0f), SpriteEffects.None, 0f);
		}
		
		public static Vector2 GetTextSizePixels(string text)
		{
			return mainFont.MeasureString(text);
		}
		
		public static Vector2 GetTextSize(string text)
		{
			return GetTextSize(text, 1f);
		}
		
		/// <summary>
		/// Returns the size in final screen pixels, including ResScale; GetTextSizePixels gives the
		/// raw font measure instead.
		/// </summary>
		public static Vector2 GetTextSize(string text, float scale)
		{
			return mainFont.MeasureString(text)*Video.ResScale*scale;
		}
		
		public static void DrawText(SpriteBatch batch, string text, Vector2 pos, Color color)
		{
			DrawText(batch, text, pos, color, 1f);
		}
		
		/// <summary>
		/// The black copy is drawn first so the coloured text lands on top of its own shadow.
		/// </summary>
		public static void DrawText(SpriteBatch batch, string text, Vector2 pos, Color color, float scale)
		{
			scale*=Video.ResScale;
			pos*=Video.ResScale;
			batch.DrawString(mainFont, text, pos+textShadowOffset, Color.Black,0, Vector2.Zero, scale, SpriteEffects.None, 0f);
			batch.DrawString(mainFont, text, pos, color,0, Vector2.Zero, scale, SpriteEffects.None, 0f);
		}
		
		public static void DrawTextCentered(SpriteBatch batch, string text, float posY, Color color)
		{
			DrawTextCentered(batch, text, posY, color, 1f);
		}

		public static void DrawTextCentered(SpriteBatch batch, string text, float posY, Color color, float scale)
		{
			Vector2 sz = GetTextSize(text,scale);
		
			// GetTextSize returns scaled pixels, so the width is divided back by ResScale before
			// centring within ScreenWidth in the unscaled units DrawText expects. With ScreenWidth
			// 800 and a 200-unit-wide string, X is 300.
			DrawText(batch, text, new Vector2((Video.ScreenWidth-sz.X/Video.ResScale)*0.5f, posY), color, scale); 
		}
		
		/// <summary>
		/// Digits come from a strip of 24-pixel cells, where digit d starts at x = 24*d. The number
		/// is drawn right to left: the ones digit sits at pos and each further digit is one cell
		/// further left, so 307 puts 7 at pos, 0 one cell left and 3 two cells left. The do-while
		/// draws at least one digit, so 0 shows as a single 0.
		/// </summary>
		public static void DrawNumbers(SpriteBatch batch, int number, Vector2 pos, Color color)
		{
			int num=number;
			int w = 24;
			int sh=numbersTexutre.Height;
			float dw=w*Video.ResScale;
			float dh=numbersTexutre.Height*Video.ResScale;
			pos*=Video.ResScale;
			do
			{
				int digit = num % 10;
				batch.Draw(numbersTexutre, new Rectangle((int)pos.X, (int)pos.Y, (int)dw, (int)dh), new Rectangle(w*digit, 0, w, sh), color);
				num/=10;
				pos.X -= dw;
				
			}while(num>0);
		}
		
		static Vector3 MakePoint(Vector2 p)
		{
			return MakePoint(p.X, p.Y);
		}
		
		/// <summary>
		/// Maps pixel coordinates, where Y grows downward, to clip space, where Y grows upward. On
		/// an 800x600 screen, (0,0) becomes (-1,1), (400,300) becomes (0,0) and (800,600) becomes
		/// (1,-1).
		/// </summary>
		static Vector3 MakePoint(float X, float Y)
		{
			int resX = (int)Video.ScreenWidth;
			int resY = (int)Video.ScreenHeight;
			
			float demX = resX*0.5f;
			float demY = resY*0.5f;
			
			float qw = 2f/resX;
			float qh = 2f/resY;
			
			return new Vector3((X-demX)*qw, (demY-Y)*qh, 0);
		}
		
		/// <summary>
		/// Draws a quarter-circle fan of the given radius around o; the signs pick which quadrant the arc
		/// sweeps.
		/// </summary>
		static void DrawCorner(GraphicsDevice dev, Vector2 o, float sgnX, float sgnY, int radius, Color color)
		{
			// Vertex 0 is the fan centre. The loop adds nine rim points from angle 0 to a quarter
			// turn in steps of π/16; sgnX and sgnY mirror the arc, and a negative sgnY reaches
			// upward on screen.
			roundPoints[0] = new VertexPositionColor(MakePoint(o), color);
			
			int div=8;
			double ang = 0;
			for(int i=0;i<=div; i++)
			{
				roundPoints[i+1] = new VertexPositionColor(MakePoint(o.X+(float)(sgnX*Math.Cos(ang)*radius), o.Y+(float)(sgnY*Math.Sin(ang)*radius)), color);
				ang+=(Math.PI*0.5)/div;
			}
			
			// Each triangle joins the centre to two neighbouring rim points, giving div triangles
			// over div+2 vertices.
			for(int i=0;i<div; i++)
			{
				roundIndices[i*3] = 0;
				roundIndices[i*3+1] = (short)(i+1);
				roundIndices[i*3+2] = (short)(i+2);
			}
			
			dev.DepthStencilState = DepthStencilState.None;
			dev.BlendState = BlendState.AlphaBlend;
			// Mirroring along one axis reverses the triangles' winding, so culling is turned off
			// to keep every corner visible.
			dev.RasterizerState = RasterizerState.CullNone;
			
			fx.CurrentTechnique = fx.Techniques["Face"];
			foreach(EffectPass pass in fx.CurrentTechnique.Passes)
			{
				pass.Apply();
				dev.DrawUserIndexedPrimitives<VertexPositionColor>(
					PrimitiveType.TriangleList,
					roundPoints, 0, div+2,
					roundIndices, 0, div);
			}
		}
		
		/// <summary>
		/// Built from a full-width middle band, top and bottom strips inset by radius, and four corner
		/// fans; radius should not exceed half the width or height.
		/// </summary>
		public static void DrawRoundedQuad(GraphicsDevice dev, Rectangle rect, int radius, Color color)
		{
			// For rect (10,10,100,50) with radius 8, the middle band covers y 18 to 52 at full
			// width. The top and bottom strips cover x 18 to 102 in rows 10 to 18 and 52 to 60.
			DrawQuad(dev, new Rectangle(rect.X, rect.Y+radius, rect.Width, rect.Height-radius*2), color);
			DrawQuad(dev, new Rectangle(rect.X+radius, rect.Y, rect.Width-radius*2, radius), color);
			DrawQuad(dev, new Rectangle(rect.X+radius, rect.Y+rect.Height-radius, rect.Width-radius*2, radius), color);
			
			// Each fan is centred radius in from its corner, and its signs point the arc toward
			// that corner, filling the gaps the three strips leave.
			DrawCorner(dev, new Vector2(rect.X+radius, rect.Y+radius),-1, -1, radius, color);
			DrawCorner(dev, new Vector2(rect.X+rect.Width-radius, rect.Y+radius),1, -1, radius, color);
			DrawCorner(dev, new Vector2(rect.X+radius, rect.Y+rect.Height-radius),-1, 1, radius, color);
			DrawCorner(dev, new Vector2(rect.X+rect.Width-radius, rect.Y+rect.Height-radius),1, 1, radius, color);
			
		}
			
	}
}
