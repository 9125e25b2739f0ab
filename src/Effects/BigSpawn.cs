/*
 * Plays a three-phase spawn burst around a centre point. First, rays grow inward from a ring of
 * evenly spaced points. Next, they shrink back outward from the centre while turning white. Last,
 * a filled circle expands and then fades. Update advances one phase timer and only hands time to
 * the nested Bubble once the third phase starts; at its peak the bubble fires a single callback
 * that spawns sparkle stars and runs any handlers added through OnBubbleFull. The effect removes
 * itself when the bubble phase ends, and Load must run first so the sparkle texture exists.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static Explosive.Effects.Stars;

namespace Explosive.Effects
{
	class BigSpawn : Explosive.Effects.Effect
	{
		Vector2[] rayPositions;
		int raysCount;
		float thickness, currentThickness;
		float radius;
		int phase = 0;
		/// <summary>
		/// Phase lengths in seconds before the constructor scales them by timeMul; for example,
		/// timeMul 2 gives 1, 0.6 and 0.8 seconds.
		/// </summary>
		float PhaseOutTime = 0.5f;
		float PhaseInTime = 0.3f;
		float PhaseBubbleTime = 0.4f;
		float timer;
		Bubble bubble;
		public bool Sparks = true;
		public float SparksScale = 1;

		public delegate void OnBubbleFullDelegate();

		public BigSpawn(Game1 g, Vector2 centre, int raysMin, int raysMax, float rayThickness, float radius, float timeMul) : base(g)
		{
			PhaseInTime *= timeMul;
			PhaseOutTime *= timeMul;
			PhaseBubbleTime *= timeMul;
			Centre = centre;
			this.radius = radius;
			raysCount = Utils.Rnd(raysMin, raysMax + 1);
			thickness = rayThickness;
			rayPositions = new Vector2[raysCount];
			float a = Utils.FRnd((float)(Math.PI / 4));
			// Rays are spread evenly over a full turn from a random start angle; for example, 8
			// rays are a quarter pi (45 degrees) apart.
			float da = (float)((2 * Math.PI) / raysCount);
			for (int i = 0; i < raysCount; i++) {
				ref Vector2 d = ref rayPositions[i];
				d = new Vector2(Centre.X + (float)Math.Cos(a) * (radius), Centre.Y + (float)Math.Sin(a) * (radius));
				a += da;
			}
			// The bubble gets the already scaled time, so its peak and fade follow timeMul too;
			// FireSparks is subscribed here, ahead of any OnBubbleFull handler, so sparkles spawn
			// first.
			bubble = new Bubble(g, centre, radius, PhaseBubbleTime);
			bubble.OnPeak += FireSparks;
			Layer = DrawLayer.AfterScene;
		}
		public BigSpawn(Game1 g, Vector2 centre, int raysMin, int raysMax, float rayThickness, float radius) : this(g, centre, raysMin, raysMax, rayThickness, radius, 1)
		{

		}
		/// <summary>
		/// Write-only: each assignment adds another handler to the bubble's peak event instead of
		/// replacing earlier ones, so it must be set before the bubble phase reaches its peak.
		/// </summary>
		public OnBubbleFullDelegate OnBubbleFull {
			set {
				bubble.OnPeak += value;
			}
		}
		public override void Update(float dt)
		{
			base.Update(dt);
			// Phases run 0, 1, 2 with the timer reset at each switch; any time past the threshold
			// is dropped rather than carried into the next phase.
			if (phase == 0) {
				timer += dt;
				if (timer >= PhaseOutTime) {
					phase = 1;
					timer = 0;
				}
			}
			else if (phase == 1) {
				timer += dt;
				if (timer >= PhaseInTime) {
					phase = 2;
					timer = 0;
				}
			}
			else {
				timer += dt;
				// The bubble only receives time in phase 2, so its own clock starts at zero when
				// the rays finish.
				bubble.Update(dt);
				if(timer >= PhaseBubbleTime) {
					game.RemoveEffect(this);
				}
			}
		}
		void FireSparks()
		{
			if (Sparks) {
				// The sparkle count grows by 12 per whole unit of radius above 2; for example,
				// radius 3 gives 24 + 12 = 36 stars, while radius 2.9 truncates to 24.
				SpawnSparkles(Centre, 24 + 12 * (int)(radius - 2), 1);
			}
		}
		public override void Draw(GraphicsDeviceManager gfx, SpriteBatch batch)
		{
			base.Draw(gfx, batch);
			if (phase == 0) {
				// Each ray starts on the ring and reaches toward the centre as percent goes from 0
				// to 1, and its width grows with it; at percent 0.5 a radius-4 ray is 2 units
				// long.
				float percent = timer / PhaseOutTime;
				currentThickness = thickness * percent;
				// Solid background
				for (int i = 0; i < raysCount; i++) {
					Vector2 pos = rayPositions[i];
					Vector2 dir = Utils.SafeNormalize(Centre - pos);
					game.Map.DrawLine(pos, pos + dir * percent * radius, currentThickness * 1.2f, Color.Black);
				}
				// Actual ray
				for (int i = 0; i < raysCount; i++) {
					Vector2 pos = rayPositions[i];
					Vector2 dir = Utils.SafeNormalize(Centre - pos);
					game.Map.DrawLine(pos, pos + dir * percent * radius, currentThickness, Color.Orange);
				}
				// Bright center
				for (int i = 0; i < raysCount; i++) {
					Vector2 pos = rayPositions[i];
					Vector2 dir = Utils.SafeNormalize(Centre - pos);
					game.Map.DrawLine(pos, pos + dir * percent * radius, currentThickness * 0.3f, Color.Yellow);
				}
			}
			else if(phase == 1) {
				float percent = timer / PhaseInTime;
				// Rays now run from the centre outward with length 1 - percent squared, so they
				// shrink slowly at first and fast at the end; at percent 0.5 they are 75% of the
				// radius.
				float alpha = 1 - (percent * percent);
				// Solid background
				for (int i = 0; i < raysCount; i++) {
					Vector2 pos = Centre;
					Vector2 dir = Utils.SafeNormalize(rayPositions[i] - Centre);
					game.Map.DrawLine(pos, pos + dir * alpha * radius, thickness * 1.2f, Color.Black);
				}
				// Actual ray
				for (int i = 0; i < raysCount; i++) {
					Vector2 pos = Centre;
					Vector2 dir = Utils.SafeNormalize(rayPositions[i] - Centre);
					game.Map.DrawLine(pos, pos + dir * alpha * radius, thickness, InterpolateColor(Color.Orange, Color.White, timer / PhaseInTime));
				}
				// Bright center
				for (int i = 0; i < raysCount; i++) {
					Vector2 pos = Centre;
					Vector2 dir = Utils.SafeNormalize(rayPositions[i] - Centre);
					game.Map.DrawLine(pos, pos + dir * alpha * radius, thickness * 0.3f, InterpolateColor(Color.Yellow, Color.White, timer / PhaseInTime));
				}
			}
			else {
				// Depth testing is turned off and alpha blending on before the bubble draws, and
				// the bubble then sets its own depth state for the fan.
				game.GraphicsDevice.DepthStencilState = DepthStencilState.None;
				game.graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;
				bubble.Draw(gfx, batch);
			}
		}
		/// <summary>
		/// Blends each RGB channel linearly by f and divides by 255 for the 0 to 1 float form of
		/// Color, leaving alpha opaque; for example, Orange to White at f 0.5 gives G = (165 + 90 *
		/// 0.5) / 255, about 0.82.
		/// </summary>
		Color InterpolateColor(Color src, Color dst, float f)
		{
			return new Color(
				((src.R + (dst.R - src.R) * f) / 255),
				((src.G + (dst.G - src.G) * f) / 255),
				((src.B + (dst.B - src.B) * f) / 255)
			);
		}
		static Texture2D _texture;
		public static void Load(Microsoft.Xna.Framework.Content.ContentManager content)
		{
			_texture = content.Load<Texture2D>("Images/Effects/SpawnStar");
		}
		/// <summary>
		/// Builds one length-8 direction vector per star, spread over a full turn with sine on X
		/// and cosine on Y. Each star gets random spin, size and gravity, fades, and is added as a
		/// game object that outlives this effect.
		/// </summary>
		void SpawnSparkles(Vector2 centre, int count, float scale)
		{
			float angle = 0;
			float dAngle = (float)((2 * Math.PI) / count);
			for (int i = 0; i < count; i++) {
				Vector2 o = new Vector2((float)Math.Sin(angle), (float)Math.Cos(angle)) * 8;
				angle += dAngle;
				StarObject s = new StarObject(game, _texture, centre, o, 1.5f, Theme.Static);
				s.Velocity += new Vector2(0, 7 + Utils.FRnd(-5, 2));
				s.GetMainAnimation().RotationSpeed = Utils.FRnd(15, 25);
				s.Scale = SparksScale * scale * Utils.FRnd(0.5f, 1);
				s.GravityMultiplier = Utils.FRnd(0.8f, 1.2f);
				s.Fade = true;
				game.AddObject(s);
			}
		}

		/// <summary>
		/// An expanding disc with a thin rim, drawn as a triangle fan. Its radius grows until
		/// PeakTime, then its alpha falls to zero by MaxTime.
		/// </summary>
		class Bubble
		{
			public float Radius;
			public OnBubbleFullDelegate OnPeak;
			public Vector2 Centre;
			public float Timer = 0;
			public float MaxTime;
			public float PeakTime;
			public float currentRadius;
			public int VerticesCount;
			bool fading = false;
			float currentAlpha = 1;
			Vector2[] pt = new Vector2[5];
			VertexPositionNormalTexture[] vertices;
			VertexDeclaration vertexDeclaration;
			Game1 g;
			const int NPoints = 5;

			public Bubble(Game1 g, Vector2 centre, float radius, float maxTime)
			{
				this.g = g;
				Radius = radius;
				Centre = centre;
				MaxTime = maxTime;
				Timer = 0;
				PeakTime = MaxTime * 0.66f;
				// The peak comes at two thirds of the lifetime. Triangle count scales with radius,
				// 128 per 5 units: radius 5 gives 128 triangles (384 vertices), and radius 2 gives
				// 51.
				VerticesCount = (int)(Radius / 5 * 128) * 3;
				vertices = new VertexPositionNormalTexture[VerticesCount];
				// Texture coordinates never change, so they are set once here; DrawSplashArea only
				// rewrites positions.
				for (int i = 0; i < VerticesCount / 3; i++) {
					vertices[i * 3].TextureCoordinate = new Vector2(1, 0);
					vertices[i * 3 + 1].TextureCoordinate = new Vector2(0, 0);
					vertices[i * 3 + 2].TextureCoordinate = new Vector2(0.5f, 1);
				}
			}
			public void Update(float dt)
			{
				Timer += dt;
				// fading latches true, so OnPeak fires at most once even though Timer keeps
				// rising.
				if(Timer >= PeakTime && !fading) {
					fading = true;
					if (OnPeak != null) {
						OnPeak();
					}
				}
			}
			public void Draw(GraphicsDeviceManager gfx, SpriteBatch batch)
			{
				DrawSplashArea(gfx);
			}
			void DrawSplashArea(GraphicsDeviceManager gfx)
			{
				float angle = 0;
				Vector2 p1 = Vector2.Zero;
				Vector2 p2 = Vector2.Zero;
				int n = (VerticesCount / 3);
				Vector2 centre = Centre;
				float t = Timer / PeakTime;
				// Radius grows with the square of t and is capped at Radius. Alpha stays 1 until
				// the peak, then falls linearly; for example, MaxTime 0.4, PeakTime 0.264 and
				// Timer 0.332 give alpha 0.5.
				currentRadius = t * t * Radius;
				if (currentRadius > Radius) currentRadius = Radius;
				if (Timer >= PeakTime) {
					currentAlpha = 1 - (Timer - PeakTime) / (MaxTime - PeakTime);
				}
				Color cBorder = new Color(1, 1, 1, currentAlpha);
				Color cFill = new Color(0, 0, 0, currentAlpha);
				// Walks n + 1 points round the circle with a step of 2 pi / (n - 1). From i = 2
				// onward, each point draws a rim segment from the previous point and stores a
				// triangle of new point, previous point and centre in slot i - 1.
				for (int i = 0; i <= n; i++) {
					p2 = new Vector2((float)(Centre.X + Math.Cos(angle) * currentRadius), (float)(Centre.Y + Math.Sin(angle) * currentRadius));
					angle += (float)((2 * Math.PI) / (n - 1));
					if (i > 1) {
						g.Map.DrawLine(p1, p2, 0.12f * currentAlpha, cFill);
						vertices[(i - 1) * 3].Position = new Vector3(p2.X, p2.Y, 0);
						vertices[(i - 1) * 3 + 1].Position = new Vector3(p1.X, p1.Y, 0);
						vertices[(i - 1) * 3 + 2].Position = new Vector3(centre.X, centre.Y, 0);
					}
					p1 = p2;
				}
				BasicEffect e = g.basicEffect;
				GraphicsDevice gd = gfx.GraphicsDevice;
				gd.DepthStencilState = DepthStencilState.Default;
				gd.BlendState = BlendState.AlphaBlend;
				e.TextureEnabled = false;
				e.Alpha = currentAlpha;
				e.DiffuseColor = new Vector3(cBorder.R / 255.0f, cBorder.G / 255.0f,cBorder.B / 255.0f);
				// The fan is drawn untextured, using the rim colour as diffuse and currentAlpha as
				// opacity.
				foreach (EffectPass p in e.CurrentTechnique.Passes) {
					p.Apply();
					gfx.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList,
						vertices, 0, VerticesCount / 3);	
				}
			}
		}
	}
}
