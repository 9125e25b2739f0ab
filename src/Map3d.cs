/*
 * Holds one level's geometry, camera and placed objects, and turns them into collision queries and
 * rendering. Load reads a token stream into elements, segments and monster records, then builds a
 * quad tree over the segments and spawns the monsters. Each frame, Update moves the camera and
 * rebuilds the combined matrix, Draw_Back renders the backdrop and the back faces, and Draw_Front
 * renders the front faces. The matrices built here are shared by the sprite, line and coordinate
 * helpers. Collision queries use the quad tree once it exists and otherwise scan the segment list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
    public class Map3D
    {
        /// <summary>
        /// Seconds of quiet after the latest big-bomb noise before the accumulated level is scored
        /// and cleared in UpdateNoiseBonus.
        /// </summary>
        const float NoiseLevelCutTime = 0.2f;

        /// <summary>
        /// Counts big-bomb noises since the last scoring; each AddBigBombNoise adds one and
        /// UpdateNoiseBonus sets it back to zero.
        /// </summary>
        public float NoiseLevel;
        public Vector2 noiseCentre = new Vector2();
        /// <summary>
        /// Time since the most recent noise; every new noise resets it, so a fast chain of blasts
        /// keeps the scoring window open.
        /// </summary>
        float noiseLevelTime = 0;

        // Constants
        #region effect source
        const string effectSource = @"
uniform extern float4x4 WorldViewProj : WORLDVIEWPROJECTION;

texture tex0;
float4 color;
float4 floorColor = { 1, 1, 1, 1 };

const float Thickness = 0.06; // 0.5;

sampler2D Sampler = sampler_state
{
Texture = <tex0>;
AddressU = Wrap;
AddressV = Wrap;
MIPFILTER = LINEAR;
MINFILTER = LINEAR;
MAGFILTER = LINEAR;
};


struct VS_OUTPUT
{
    float4 position : POSITION;
    float2 tex : TEXCOORD0;
};

VS_OUTPUT Transform(
    float4 Pos  : POSITION, 
    float4 Norm : NORMAL,
    float2 Tex : TEXCOORD0 )
{
    VS_OUTPUT Out; // = (VS_OUTPUT)0;

    Out.position = mul(Pos, WorldViewProj);
    Out.tex = Tex;

    return Out;
}

float4 FloorPixelShader(VS_OUTPUT input) : COLOR0
{
    //float4 color = tex2D(Sampler, input.tex);
    //return color;

    //float4 color = tex2D(Sampler, input.tex);
    //float c = (color.r + color.g + color.b)/3.0;
    //return float4(c, c, c, 1.0) * floorColor + float4(0.3, 0.3, 0.3, 0);    
    
    return floorColor;
}

float4 PixelShader(VS_OUTPUT input) : COLOR0
{
    float4 color = tex2D(Sampler, input.tex);

    //color.rgb *= input.Lighting;
    
    return color;
}

float4 PixelShaderLit(VS_OUTPUT input) : COLOR0
{
    float4 color = tex2D(Sampler, input.tex);
}


float4 Sil_Transform(
    float4 Pos  : POSITION, 
    float4 Norm : NORMAL,
    float2 Tex : TEXCOORD0 ) : POSITION
{
    float4 v = Pos + Norm * Thickness; //0.05;
    v.w = 1;
    return mul(v, WorldViewProj);
    //return mul(Pos + Norm * 0.5, WorldViewProj);
}

float4 Sil_Transform_Face_Back(
    float4 Pos  : POSITION, 
    float4 Norm : NORMAL,
    float2 Tex : TEXCOORD0 ) : POSITION
{
    float4 v = Pos + float4(0.0, 0.0, -0.5, 0.0) + Norm * Thickness; //0.05;
    //float4 v = Pos + Norm * 0.1;
    v.w = 1;
    return mul(v, WorldViewProj);
}


float4 Sil_Transform_Face(
    float4 Pos  : POSITION, 
    float4 Norm : NORMAL,
    float2 Tex : TEXCOORD0 ) : POSITION
{
    float4 v = Pos + Norm * 0.04;
    v.w = 1;
    return mul(v, WorldViewProj);
}

float4 Sil_Shade(VS_OUTPUT input) : COLOR0
{
    return float4(0.0, 0.0, 0.0, 1.0);
}
float4 BasePixelShader1(VS_OUTPUT input) : COLOR0
{
return float4(1, 0, 0, 1);
}



technique Floor
{
    pass Silouhette
    {
        ZWriteEnable = false;
        CullMode = CW;
        vertexShader = compile vs_2_0 Sil_Transform();
        pixelShader = compile ps_2_0 Sil_Shade();
    }
/*
    pass Silouhette1
    {
        ZWriteEnable = false;
        CullMode = CCW;
        vertexShader = compile vs_2_0 Sil_Transform();
        pixelShader = compile ps_2_0 Sil_Shade();
    }
*/
    pass P0
    {
        ZWriteEnable = true;
        CullMode = CCW;
        vertexShader = compile vs_2_0 Transform();
        pixelShader = compile ps_2_0 FloorPixelShader();
    }
}

technique Face_Back
{
    pass Silouhette
    {
        ZWriteEnable = false;
        CullMode = CCW;
        vertexShader = compile vs_2_0 Sil_Transform_Face_Back();
        pixelShader = compile ps_2_0 Sil_Shade();
    }
}

technique Face
{
    pass Silouhette
    {
        ZWriteEnable = false;
        CullMode = CCW;
        vertexShader = compile vs_2_0 Sil_Transform_Face();
        pixelShader = compile ps_2_0 Sil_Shade();
    }

    pass P0
    {
        ZWriteEnable = true;
        CullMode = CCW;
        vertexShader = compile vs_2_0 Transform();
        pixelShader = compile ps_2_0 BasePixelShader();
    }
}

";
        #endregion

        #region editing effect source
        /// <summary>
        /// Editing shader text: it flattens every vertex to z = 0 before projecting and samples the
        /// pattern texture, in a single Face technique that writes depth.
        /// </summary>
        const string editingEffectSource = @"
uniform extern float4x4 WorldViewProj : WORLDVIEWPROJECTION;

texture tex0;
float4 color;
float4 floorColor; // For consistency, not used.

sampler2D Sampler = sampler_state
{
Texture = <tex0>;
AddressU = Wrap;
AddressV = Wrap;
MIPFILTER = LINEAR;
MINFILTER = LINEAR;
MAGFILTER = LINEAR;
};

struct VS_OUTPUT
{
    float4 position : POSITION;
    float2 tex : TEXCOORD0;
};

VS_OUTPUT Transform(
    float4 Pos  : POSITION, 
    float4 Norm : NORMAL,
    float2 Tex : TEXCOORD0 )
{
    VS_OUTPUT Out; // = (VS_OUTPUT)0;

    Out.position = mul(float4(Pos.x, Pos.y, 0.0, 1.0), WorldViewProj);    
    Out.tex = Tex;

    return Out;
}

float4 BasePixelShader(VS_OUTPUT input) : COLOR0
{
    float4 color = tex2D(Sampler, input.tex);    
    return color;
}

technique Face
{
    pass P0
    {
        ZWriteEnable = true;
        CullMode = CCW;
        vertexShader = compile vs_2_0 Transform();
        pixelShader = compile ps_2_0 BasePixelShader();
    }
}

";
        #endregion

        #region shadow effect source
        /// <summary>
        /// Shadow shader text: it also flattens vertices to z = 0, ignores the texture and returns
        /// a fixed translucent dark colour with depth writes off.
        /// </summary>
        const string shadowEffectSource = @"
uniform extern float4x4 WorldViewProj : WORLDVIEWPROJECTION;

texture tex0;
float4 color;

sampler2D Sampler = sampler_state
{
Texture = <tex0>;
AddressU = Wrap;
AddressV = Wrap;
MIPFILTER = LINEAR;
MINFILTER = LINEAR;
MAGFILTER = LINEAR;
};

struct VS_OUTPUT
{
    float4 position : POSITION;
    float2 tex : TEXCOORD0;
};

VS_OUTPUT Transform(
    float4 Pos  : POSITION, 
    float4 Norm : NORMAL,
    float2 Tex : TEXCOORD0 )
{
    VS_OUTPUT Out; // = (VS_OUTPUT)0;

    Out.position = mul(float4(Pos.x, Pos.y, 0.0, 1.0), WorldViewProj);    
    Out.tex = Tex;

    return Out;
}

float4 BasePixelShader(VS_OUTPUT input) : COLOR0
{
    //float4 color = tex2D(Sampler, input.tex);    
    //color.a = 0.5;
    //return color;
    return float4(0.0, 0.0, 0.1, 0.3);
}

technique Face
{
    pass P0
    {
        ZWriteEnable = false;
        CullMode = CCW;
        vertexShader = compile vs_2_0 Transform();
        pixelShader = compile ps_2_0 BasePixelShader();
    }
}

";

        #endregion

        #region shadow quad source
        /// <summary>
        /// Quad shader text: positions pass through with no matrix, so they are read as clip-space
        /// coordinates, and every pixel is black at 0.3 alpha.
        /// </summary>
        const string shadowQuadEffectSource = @"
struct VS_OUTPUT
{
    float4 position : POSITION;
    float3 color : COLOR;
};

VS_OUTPUT Transform(
    float4 Pos  : POSITION, 
    float3 Color : COLOR )
{
    VS_OUTPUT Out;

    Out.position = Pos;
    Out.color = Color;

    return Out;
}

float4 BasePixelShader(VS_OUTPUT input) : COLOR0
{
    return float4(0.0, 0.0, 0.0, 0.3);
}

technique Face
{
    pass P0
    {
        ZWriteEnable = false;
        CullMode = CCW;
        vertexShader = compile vs_2_0 Transform();
        pixelShader = compile ps_2_0 BasePixelShader();
    }
}
";
        #endregion

        #region draw state
        /// <summary>
        /// Wrap addressing on both axes, set in the constructor, so patterns tile across faces
        /// whose texture coordinates run past 0..1.
        /// </summary>
        SamplerState backSamplerState = new SamplerState();
        /// <summary>
        /// Depth test set to Always in the constructor, so front faces drawn with it cover whatever
        /// is already in the depth buffer while still writing depth and stencil bit 1.
        /// </summary>
        DepthStencilState frontDepthStencil = new DepthStencilState();
        #endregion

        /// <summary>
        /// Corners of the square from -1 to 1 in x and y, matching clip space when passed through
        /// unchanged.
        /// </summary>
        VertexPositionColor[] quadPointList = new VertexPositionColor[] 
        {
            new VertexPositionColor(new Vector3(-1, 1, 0), Color.White),
            new VertexPositionColor(new Vector3(1, 1, 0), Color.White),
            new VertexPositionColor(new Vector3(1, -1, 0), Color.White),
            new VertexPositionColor(new Vector3(-1, -1, 0), Color.White),
        };

        /// <summary>
        /// Splits the four corners into the two triangles 0-1-2 and 2-3-0.
        /// </summary>
        short[] quadTriIndices = new short[] 
        {
            0, 1, 2, 2, 3, 0
        };

        /// <summary>
        /// Used by SetViewPoint as half extents, so the clamped view spans 28 by 15.5 map units
        /// around the camera centre.
        /// </summary>
        private const float DefaultViewWidth = 14.0f;
        private const float DefaultViewHeight = 7.75f;
        /// <summary>
        /// Distance of the camera from the z = 0 plane, copied into ViewDistance and used as the
        /// eye's z in SetViewPoint.
        /// </summary>
        public const float DefaultViewDistance = 20.39f;
        public const float FloorWidth = 0.5f;

        Game1 game;

        // Configurable data
        public string patternName = "";
        public Texture2D defaultPattern;
        public bool outdoor;
        public IGameMaster gameMaster;
        public Vector2 _playerDefaultPosition = new Vector2(2, 5);
        /// <summary>
        /// Setting the default position also moves the current start position to the same value, so
        /// a freshly loaded map starts the player there.
        /// </summary>
        public Vector2 playerDefaultPosition { get { return _playerDefaultPosition; } set { _playerDefaultPosition = value; playerStartPosition = value; } }
        public Vector2 playerStartPosition;
        public Vector2 exitPosition;
        public float parallaxMultiplier = 0.5f;
        public float ViewDistance = DefaultViewDistance;
        public Color FloorColor = Color.White;

        public List<Segment> segments = new List<Segment>();
        public List<Element> elements = new List<Element>();
        public List<MonsterInfo> monsters = new List<MonsterInfo>();
        public List<BigBombGenerator> bombGenerators = new List<BigBombGenerator>();
        public List<Explosive.Monsters.MonsterGenerator> monsterGenerators = new List<Explosive.Monsters.MonsterGenerator>();
        /// <summary>
        /// Sentinels with left above right and bottom above top, so the first point seen by
        /// CheckExtents replaces all four.
        /// </summary>
        public float topBound = -1000000.0f, leftBound = 1000000.0f, rightBound = -1000000.0f, bottomBound = 1000000.0f;

        /// <summary>
        /// Screen pixels per world unit divided by Physics.TileSize, recomputed in SetViewPoint and
        /// applied to every sprite in DrawSprite.
        /// </summary>
        public float SpriteScale = 1.0f;

        // Global variables
        float lastViewWidth = DefaultViewWidth;
        float lastViewHeight = DefaultViewHeight;
        float lastViewDistance = DefaultViewDistance;
        /// <summary>
        /// worldViewProj is rebuilt in Update from the three matrices and fed to every effect's
        /// WorldViewProj parameter.
        /// </summary>
        public Matrix worldViewProj, worldMatrix, viewMatrix;
        public Matrix projectionMatrix;

        public Matrix WorldViewProj { get { return worldViewProj; } }

        /// <summary>
        /// When set, Draw_Back calls DrawShadow between the backdrop and the back elements.
        /// </summary>
        public bool DrawShadows = false;

        private Effect fx, editingFX, shadowFX, shadowQuadFX;
        // Must be public so that it can be loaded once
        public Explosive.Backdrops.Backdrop backdrop;

        // Camera variables
        float cameraViewWidth, cameraViewHeight;
        Vector2 ViewPoint;
        Vector2 screenOffset;

        // Shaking
        Vector2 shakeVel, shakePos;
        float shakeSpeed;
        float shakeTime;

        // Space paritioning
        QuadTree quadTree;

        // Line drawing
        BasicEffect basicEffect;
        /// <summary>
        /// Shared scratch buffers for the DrawLine overloads; each call overwrites them before
        /// drawing, so nothing persists between lines.
        /// </summary>
        VertexPositionNormalTexture[] linePoints = new VertexPositionNormalTexture[8];
        short[] lineListIndices = new short[8];

        // Remote Control tags
        List<GameObject> relevantObjects = new List<GameObject>();

        /// <summary>
        /// Builds the view matrix before loading effects, because InitializeEffects copies
        /// worldMatrix and viewMatrix into the BasicEffect. It then sets up the default backdrop
        /// and the sampler and depth states used when drawing.
        /// </summary>
        public Map3D(Game1 g)
        {
            game = g;

            // Placeholder game master until Load replaces it with game.NewGameMaster for the
            // loaded file.
            gameMaster = new GameNeutral(g);

            InitializeTransform();

            InitializeEffects(g.graphics.GraphicsDevice);
            backdrop = new Explosive.Backdrops.StaticCastleBackdrop(game);


            // Goes through the property getter, so the start matches the field initializer (2, 5)
            // until a map sets @player-pos.
            playerStartPosition = playerDefaultPosition;

            backSamplerState.AddressU = TextureAddressMode.Wrap;
            backSamplerState.AddressV = TextureAddressMode.Wrap;

            frontDepthStencil.StencilEnable = true;
            frontDepthStencil.DepthBufferFunction = CompareFunction.Always;
            frontDepthStencil.DepthBufferWriteEnable = true;
            frontDepthStencil.DepthBufferEnable = true;
            frontDepthStencil.StencilWriteMask = 1;

        }

        /// <summary>
        /// Each call adds one to the level and restarts the quiet timer. Three blasts within 0.2 s
        /// of each other therefore build up a level of 3 before UpdateNoiseBonus scores it.
        /// </summary>
        public void AddBigBombNoise(Vector2 centre)
        {
            NoiseLevel += 1.0f;
            noiseLevelTime = 0.0f;
            noiseCentre = centre;
        }

        public Texture2D FloorTexture { get { return game.Patterns.FloorTexture; } }

        public Texture2D GetPatternTexture(string s) { return game.Patterns.GetTexture(s); }

        /// <summary>
        /// Only elements whose own PatternName is empty take the new default. Elements that name a
        /// pattern keep it.
        /// </summary>
        public void SetPattern(PatternDef pat)
        {
            defaultPattern = pat.texture;
            patternName = pat.name;
            foreach (Element e in elements)
                if(e.PatternName.Length == 0)
                    e.SetPattern(pat);
        }


        #region initialization

        // Sets up initial position and direction for the view towards the map
        private void InitializeTransform()
        {
            // Identity world, so map coordinates go straight into view space.
            worldMatrix = Matrix.Identity; // world will not be transformed for this projection

            // Starting camera at z = 21.5 looking down -z at the origin. SetViewPoint replaces
            // this once the camera follows a target.
            viewMatrix = Matrix.CreateLookAt(new Vector3(0.0f, 0.0f, 21.5f), new 
                Vector3(0.0f, 0.0f, 0.0f),
                Vector3.Up);
        }
        
        void InitializeEffects(GraphicsDevice dev)
        {
            fx = game.Content.Load<Effect>("Content\\Effects\\MapEffect");
            fx.Parameters["tex0"].SetValue(defaultPattern);
            // Effects take colour as 0..1 floats, so each byte channel is divided by 255; a
            // channel of 255 becomes 1.0.
            fx.Parameters["floorColor"].SetValue(new Vector4(FloorColor.R / 255.0f, FloorColor.G / 255.0f, FloorColor.B / 255.0f, FloorColor.A / 255.0f));

            editingFX = game.Content.Load<Effect>("Content/Effects/MapEditingEffect");
            editingFX.Parameters["tex0"].SetValue(defaultPattern);

            shadowFX = game.Content.Load<Effect>("Content/Effects/MapShadow");
            shadowFX.Parameters["tex0"].SetValue(defaultPattern);

            shadowQuadFX = game.Content.Load<Effect>("Content/Effects/MapShadowQuad");

            // Untextured effect used only by the DrawLine overloads. Its matrices are refreshed
            // every Update.
            basicEffect = new BasicEffect(game.graphics.GraphicsDevice);
            basicEffect.DiffuseColor = new Vector3(1, 1, 1);
            basicEffect.World = worldMatrix;
            basicEffect.View = viewMatrix;
            basicEffect.Projection = projectionMatrix;

        }

        /// <summary>
        /// For each loaded monster record it creates the object and registers it with the game.
        /// Monster subclasses get a MonsterGenerator, which becomes their generator and plays the
        /// spawn animation. BigBomb records get a BigBombGenerator. Both kinds of generator go into
        /// the lists that Update advances.
        /// </summary>
        public void InitializeMonsters()
        {
            foreach (MonsterInfo m in monsters)
            {
                GameObject obj = NewInstance(m.className, m.startPosition, m.direction);
                
                game.AddObject(obj);


                // Every monster record is added to the game above, but only Monster subclasses get
                // a respawn generator; crates, bonuses and checkpoints do not.
                if (obj is Explosive.Monsters.Monster)
                {
                    Explosive.Monsters.Monster mn = (Explosive.Monsters.Monster)obj;

                    mn.StartingDirection = m.direction;

                    Explosive.Monsters.MonsterGenerator gen = new Explosive.Monsters.MonsterGenerator(game, m.className, m.startPosition, m.direction);
                    monsterGenerators.Add(gen);

                    mn.generator = gen;
                    gen.PlaySpawnAnim(mn);
                }

                // NewInstance turns the name "BigBomb" into a BigBomb object, so the as-cast below
                // matches for that name.
                if (m.className == "BigBomb")
                {
                    

                    BigBombGenerator bombGen = new BigBombGenerator(game, m.startPosition);
                    bombGenerators.Add(bombGen);
                    (obj as BigBomb).Generator = bombGen;

                }

            }


            // Called once after the loop rather than once per object, so every new object is added
            // before the game refreshes its lists.
            game.UpdateObjectsLists();
        }

        /// <summary>
        /// Maps a class name from the map file to a new object at pos. Any name not listed throws
        /// InvalidOperationException, which aborts the load.
        /// </summary>
        public GameObject NewInstance(string id, Vector2 pos, float direction) {
            GameObject obj = null;

            switch (id)
            {
                case "Tuff": obj = new Explosive.Monsters.Tuff(game, pos); break;

                case "Flamer": obj = new Explosive.Monsters.Flamer(game, pos); break;

                case "Drake": obj = new Explosive.Monsters.Drake(game, pos); break;

                case "RedDrake": obj = new Explosive.Monsters.RedDrake(game, pos); break;

                case "Volcano": obj = new Explosive.Monsters.Volcano(game, pos); break;

                case "Cloud": obj = new Explosive.Monsters.Cloud(game, pos); break;

                case "Spider": obj = new Explosive.Monsters.Spider(game, pos); break;

                case "Worm": obj = new Explosive.Monsters.Worm(game, pos); break;

                case "Snoman": obj = new Explosive.Monsters.Snoman(game, pos); break;

                case "Frog": obj = new Explosive.Monsters.Frog(game, pos); break;

                case "Windwaker": obj = new Explosive.Monsters.Windwaker(game, pos); break;

                case "Bomber": obj = new Explosive.Monsters.Bomber(game, pos); break;

                case "Mosquito": obj = new Explosive.Monsters.Mosquito(game, pos); break;
                
                case "BomberTuff": obj = new Explosive.Monsters.BomberTuff(game, pos); break;

                case "BotTuff": obj = new Explosive.Monsters.BotTuff(game, pos); break;

                case "YoyoMec": obj = new Explosive.Monsters.YoyoMec(game, pos); break;

                case "PropMec": obj = new Explosive.Monsters.PropMec(game, pos); break;

                case "RoofPatrolMec": obj = new Explosive.Monsters.RoofPatrolMec(game, pos); break;

                case "MissileTurretMec": obj = new Explosive.Monsters.MissileTurretMec(game, pos); break;

                case "BigBomb": obj = new BigBomb(game, pos, new Vector2(0, 4), 1.0f); break;

                case "HiddenBonus": obj = new HiddenBonus(game, pos); break;
    
                case "Crate": obj = new Crate(game, pos); break;

                case "CheckPoint": obj = new CheckPoint(game, pos); break;
                
                default:
                    throw new System.InvalidOperationException("Unknown object object '" + id + "'");
            }

            // A negative direction flips the sprite; zero or positive leaves it unflipped.
            obj.FlipSprite(direction < 0.0f);

            return obj;
        }
        #endregion

        #region conversions

        /// <summary>
        /// Converts pixels to map units; with a tile size of 32, a value of 64 becomes 2.
        /// </summary>
        public float Scale(float v) { return v / Physics.TileSize; }

        #endregion


        #region drawing
        /// <summary>
        /// Uses projectionMatrix as Draw_Back last built it, because the projection is recomputed
        /// there and not here. Update then drives the generators, the backdrop and noise scoring.
        /// </summary>
        public void Update(float dt)
        {
            CheckShake(dt);
            // First, update camera

            if (!game.editorActive && !game.Player.Dying)
            {
                SetViewPoint(game.Player.Centre);
            }

            worldViewProj = worldMatrix * viewMatrix * projectionMatrix;
            basicEffect.World = worldMatrix;
            basicEffect.View = viewMatrix;
            basicEffect.Projection = projectionMatrix;

            // Effects
            foreach (BigBombGenerator gen in bombGenerators)
            {
                gen.Update(dt);
            }

            foreach (Explosive.Monsters.MonsterGenerator gen in monsterGenerators)
            {
                gen.Update(dt);
            }


            if (backdrop != null)
            {
                backdrop.Update(dt);
            }

            UpdateNoiseBonus(dt);
        }

        /// <summary>
        /// Waits until NoiseLevelCutTime has passed since the last noise, then clears the level.
        /// Only levels above 2 earn a notifier, scored at four times the level. For example, 3
        /// blasts give 12, while 2 blasts give nothing.
        /// </summary>
        void UpdateNoiseBonus(float dt)
        {
            if (NoiseLevel > 0.0f)
            {
                noiseLevelTime += dt;
                if (noiseLevelTime > NoiseLevelCutTime)
                {
                    // Add a bonus
                    noiseLevelTime = 0;
                    if (NoiseLevel > 2)
                    {
                        game.AddEffect(new ComboNotifier(game, noiseCentre, ComboNotifier.Type.Loud, (int) (NoiseLevel * 4.0f)));
                    }
                    NoiseLevel = 0;

                }
            }
        }

        /// <summary>
        /// Skipped entirely in the editor, so the projection is rebuilt only while playing. Order
        /// matters: the backdrop goes first, then optional shadows, then the back element passes
        /// over them.
        /// </summary>
        public void Draw_Back(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
            if (game.editorActive)
                return;


            // 45-degree perspective from the current viewport aspect, with depth clipped between 1
            // and 100 units.
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f),			// 45-degree field of view
                (float)game.graphics.GraphicsDevice.Viewport.Width /
                (float)game.graphics.GraphicsDevice.Viewport.Height,	// Viewport aspect ratio
                1.0f,								// Near clipping plane (0 is invalid!)
                100.0f								// Far clipping plane
            );

            DrawBackGround(graphics, batch);

            if (DrawShadows)
            {
                DrawShadow(graphics, batch);
            }

            DrawElements_Back();
        }

        public void Draw_Front(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
            DrawElements_Front();
        }



        void DrawBackGround(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
            if (backdrop != null)
            {
                backdrop.Draw(graphics, batch);
            }
        }


        /// <summary>
        /// First draws every element's solid geometry with technique 0, using normal depth testing.
        /// It then draws each element's faces with the Face_Back technique. Each pass loops over
        /// all elements, so a technique with two passes draws every element twice.
        /// </summary>
        public void DrawElements_Back()
        {
            GraphicsDevice g = game.graphics.GraphicsDevice;

            g.SamplerStates[0] = backSamplerState;
            // Restores standard depth testing, since DrawElements_Front and DrawLine leave other
            // depth states on the device.
            g.DepthStencilState = DepthStencilState.Default;
            fx.Parameters["WorldViewProj"].SetValue(WorldViewProj);
            fx.CurrentTechnique = fx.Techniques[0];
            foreach(EffectPass pass in fx.CurrentTechnique.Passes)
            {
                pass.Apply();
                
                // Draw floor

                foreach (Element elem in elements)
                {
                    elem.DrawSolid(game.graphics, fx);
                }
            }



            fx.CurrentTechnique = fx.Techniques["Face_Back"];

            foreach (EffectPass pass in fx.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Draw silouhettes, then face
                foreach (Element elem in elements)
                {
                    elem.DrawFace(game.graphics, fx, pass);
                }
            }



        }

        /// <summary>
        /// Chooses the editing effect in the editor and the main effect in play. It sets the
        /// matrix, floor colour and Face technique on the chosen effect, so that effect must expose
        /// those parameter and technique names.
        /// </summary>
        public void DrawElements_Front()
        {
            Effect effect = (game.editorActive ? editingFX : fx);
            GraphicsDevice g = game.graphics.GraphicsDevice;

            g.DepthStencilState = frontDepthStencil;
            g.SamplerStates[0] = backSamplerState;
            effect.Parameters["WorldViewProj"].SetValue(WorldViewProj);
            effect.Parameters["floorColor"].SetValue(new Vector4(FloorColor.R / 255.0f, FloorColor.G / 255.0f, FloorColor.B / 255.0f, FloorColor.A / 255.0f));
            effect.CurrentTechnique = effect.Techniques["Face"];
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Draw silouhettes, then face
                foreach (Element elem in elements)
                {
                    elem.DrawFace(game.graphics, effect, pass);
                }
            }
        }

        public void DrawShadow(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
        }

        /// <summary>
        /// Renders both solid and face geometry of every element through the shadow effect, with
        /// depth testing and writing off, so shapes layer purely by draw order.
        /// </summary>
        public void DrawElements_Shadow(GraphicsDevice dev)
        {
            Effect effect = shadowFX;
            dev.SamplerStates[0] = backSamplerState;
            dev.DepthStencilState = DepthStencilState.None;


            effect.Parameters["WorldViewProj"].SetValue(WorldViewProj);
            effect.CurrentTechnique = effect.Techniques["Face"];
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                foreach (Element elem in elements)
                {
                    elem.DrawSolid(game.graphics, effect);
                    elem.DrawFace(game.graphics, effect, pass);
                }
            }
            
        }

        #endregion

        #region space partitioning
        /// <summary>
        /// Convenience overload for callers that only need a yes or no answer and discard the hit
        /// point and normal.
        /// </summary>
        public bool CheckSegment(Vector2 start, Vector2 end)
        {
            Vector2 point = Vector2.Zero, normal = Vector2.Zero;
            return CheckSegment(start, end, ref point, ref normal);
        }

        /// <summary>
        /// Once BuildSpacePartitioning has run, the quad tree answers the query. Before that, or
        /// after quadTree is cleared, every segment is tested. The hit nearest to start is kept:
        /// with hits 3 and 1 units from start, the one at 1 sets point and normal. On a miss, point
        /// and normal keep the caller's values.
        /// </summary>
        public bool CheckSegment(Vector2 start, Vector2 end, ref Vector2 point, ref Vector2 normal)
        {
            if (quadTree != null)
                return quadTree.CheckSegment(start, end, ref point, ref normal);

            Vector2 p = Vector2.Zero;
            float minDistSq = float.MaxValue;
            bool res = false; 
            float distSq;

            foreach (Segment seg in segments)
            {
                if (Utils.SegmentsIntersect(start, end, seg.a, seg.b, ref p))
                {
                    distSq = Vector2.DistanceSquared(start, p);
                    if (distSq < minDistSq)
                    {
                        res = true;
                        point = p;
                        normal = seg.n;
                        minDistSq = distSq;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Returns the closest segment strictly nearer than maxDist, or null if there is none. In
        /// the linear scan, dist starts at maxDist and stays there on a miss, and pointOnSeg is
        /// written only on a hit.
        /// </summary>
        public Segment GetNearestSegment(Vector2 pos, float maxDist, ref Vector2 pointOnSeg, ref float dist)
        {
            if (quadTree != null)
                return quadTree.GetNearestSegment(pos, maxDist, ref pointOnSeg, ref dist);

            dist = maxDist;
            Vector2 p = Vector2.Zero;
            Segment pseg = null;

            foreach (Segment seg in segments)
            {
                float d = Utils.DistancePointSegment(pos, seg, ref p);

                if (d < dist)
                {
                    pointOnSeg = p;
                    dist = d;
                    pseg = seg;
                }
            }

            return pseg;
        }

        /// <summary>
        /// Walks from from towards to in steps no longer than radius, testing a circle of that
        /// radius at each stop. For example, length 5 and radius 2 give ceil(2.5) = 3 steps of
        /// about 1.667, so stops fall at 0, 1.667, 3.333 and 5. The first stop with a segment in
        /// range returns true, with the normal pointing from the contact point to the circle
        /// centre.
        /// </summary>
        public bool CheckSegmentSwept(Vector2 from, Vector2 to, float radius, ref Vector2 pointOnSeg, ref Vector2 normal, ref float dist)
        {
            Vector2 dir = Utils.SafeNormalize(to - from, Vector2.Zero);
            float segLen = Vector2.Distance(to, from);
            float distStep = segLen;

            // When the path is no longer than the radius, the step is the whole length, so only
            // the two ends are tested.
            if (segLen > radius)
                distStep = segLen / (float)System.Math.Ceiling(segLen / radius);

            float totalDist = 0.0f;
            Vector2 pos = from;


            while (true)
            {
                Segment seg = GetNearestSegment(pos, radius, ref pointOnSeg, ref dist);

                if (seg != null)
                {
                    normal = Utils.SafeNormalize(pos - pointOnSeg);
                    return true;
                }

                pos += dir * distStep;

                // Checked before adding, so the stop at the end of the path is tested once and the
                // loop then ends. When from equals to, the length and step are zero and the start
                // is tested once.
                if (totalDist == segLen)
                    break;

                totalDist += distStep;

                // Clamping keeps floating-point sums from stepping past the end, so the final stop
                // lands at the exact length.
                if (totalDist > segLen)
                    totalDist = segLen;
            }

            return false;

        }

        public bool CheckSegmentSwept(Vector2 a, Vector2 b, float rad)
        {
            Vector2 pointOnSeg = Vector2.Zero, normal = Vector2.Zero;
            float dist = 0.0f;

            return CheckSegmentSwept(a, b, rad, ref pointOnSeg, ref normal, ref dist);
        }

        /// <summary>
        /// Moves a point out of any segment nearer than radius, to just beyond radius along the
        /// line from the contact point. For example, contact (0,0), position (0.3,0) and radius 0.5
        /// give (0.5001,0). A position lying exactly on the segment is left unchanged, because the
        /// direction could not be normalised.
        /// </summary>
        public Vector2 GetFreePosition(Vector2 position, float radius)
        {
            Vector2 p = Vector2.Zero;
            float dist = 0.0f;

            Segment seg = GetNearestSegment(position, radius, ref p, ref dist);
            if (seg != null && p != position)
            {
                position = p + Vector2.Normalize(position - p) * (radius + 0.0001f);
            }

            return position;
        }
        #endregion

        #region screen-vector conversion
        /// <summary>
        /// Divides by the tile size and flips Y, because screen Y grows downward while map Y grows
        /// upward.
        /// </summary>
        public Vector2 GetMapCoords(Vector2 screenPixels)
        {
            return new Vector2(screenPixels.X / Physics.TileSize, -screenPixels.Y / Physics.TileSize);
        }
        #endregion

        #region camera
        public float CameraViewWidth { get { return cameraViewWidth; } }

        public float CameraViewHeight { get { return cameraViewHeight; } }

        public Vector2 GetViewPoint()
        {
            return ViewPoint;
        }

        /// <summary>
        /// Outside the editor, clamps the centre so the 14 by 7.75 half view stays inside the map
        /// bounds. With left 0 and right 40, x = 5 becomes 14 and x = 38 becomes 26. A map narrower
        /// than 28 centres on its midpoint. The shake offset is added after clamping, so shaking
        /// can show past the edges. It then rebuilds the view matrix and measures SpriteScale.
        /// </summary>
        public void SetViewPoint(Vector3 viewPoint)
        {
            float x = viewPoint.X;
            float y = viewPoint.Y;
            float dist = ViewDistance;

            if (!game.editorActive)
            {
                float halfWidth = DefaultViewWidth;
                float halfHeight = DefaultViewHeight;
                // Half extents, read by IsInView. They are only set here outside the editor.
                cameraViewHeight = halfHeight;
                cameraViewWidth = halfWidth;

                Map3D map = game.Map;

                if (map.rightBound - map.leftBound < halfWidth * 2.0f)
                {
                    x = map.leftBound + (map.rightBound - map.leftBound) / 2.0f;
                }
                else
                {
                    if (x - halfWidth < map.leftBound)
                    {
                        x = map.leftBound + halfWidth;
                        if (x > map.rightBound - halfWidth)
                            x = (map.rightBound - map.leftBound) / 2.0f;
                    }
                    if (x + halfWidth > map.rightBound)
                    {
                        x = map.rightBound - halfWidth;
                        if (x < map.leftBound + halfWidth)
                            x = (map.rightBound - map.leftBound) / 2.0f;
                    }
                }

                if (map.topBound - map.bottomBound < halfHeight * 2.0f)
                {
                    y = map.bottomBound + (map.topBound - map.bottomBound) / 2.0f;
                }
                else
                {
                    if (y - halfHeight < map.bottomBound)
                    {
                        y = map.bottomBound + halfHeight;
                        if (y > map.topBound - halfHeight)
                            y = (map.topBound - map.bottomBound) / 2.0f;
                    }
                    if (y + halfHeight > map.topBound)
                    {
                        y = map.topBound - halfHeight;
                        if (y < map.bottomBound + halfHeight)
                            y = (map.topBound - map.bottomBound) / 2.0f;
                    }
                }
            }

            x += shakePos.X;
            y += shakePos.Y;

            viewMatrix = Matrix.CreateLookAt(new Vector3(x, y, dist), new Vector3(x, y, 0.0f), Vector3.Up);
            ViewPoint = new Vector2(x, y);

            Viewport viewport = game.graphics.GraphicsDevice.Viewport;
            // Projects the target and a point one unit above it. The pixel gap between them,
            // divided by the tile size, gives SpriteScale; a 64-pixel gap with 32-pixel tiles
            // gives 2.
            Vector3 projected = viewport.Project(viewPoint, projectionMatrix, viewMatrix, worldMatrix);
            Vector3 projectedUp = game.graphics.GraphicsDevice.Viewport.Project(viewPoint + new Vector3(0.0f, 1.0f, 0.0f), projectionMatrix, viewMatrix, worldMatrix);
            SpriteScale = (projected.Y - projectedUp.Y) / Physics.TileSize;
        }

        public void SetViewPoint(Vector2 v)
        {
            SetViewPoint(new Vector3(v.X, v.Y, 0.0f));
        }

        /// <summary>
        /// Projects to screen pixels, then converts them to virtual coordinates through Video.
        /// </summary>
        public Vector2 GetVirtualCoords(Vector2 pos)
        {
            return Video.GetVirtualCoords(GetScreenCoords(pos));
        }

        public Vector2 GetScreenCoords(Vector2 pos)
        {
            Vector3 p = new Vector3(pos.X, pos.Y, 0.0f);
            return GetScreenCoords(p);
        }

        /// <summary>
        /// Projects with the current matrices and then shifts by the viewport origin. X adds the
        /// origin and Y subtracts it.
        /// </summary>
        public Vector2 GetScreenCoords(Vector3 pos)
        {
            Viewport viewport = game.graphics.GraphicsDevice.Viewport;
            Vector3 projected = viewport.Project(pos, projectionMatrix, viewMatrix, worldMatrix);
            return new Vector2(projected.X + game.graphics.GraphicsDevice.Viewport.X, projected.Y - game.graphics.GraphicsDevice.Viewport.Y);
        }

        /// <summary>
        /// Reverses GetVirtualCoords: virtual coordinates go back to screen pixels, are unprojected
        /// at a fixed depth, and then are flattened onto the z = 0 map plane.
        /// </summary>
        public Vector2 GetWorldCoords(Vector2 virtualCoords)
        {
            Viewport viewport = game.graphics.GraphicsDevice.Viewport;
            Vector2 screen = Video.VirtualToScreenCoords(virtualCoords);
            Vector3 world = viewport.Unproject(new Vector3(screen.X, screen.Y, 0.96f), projectionMatrix, viewMatrix, worldMatrix);
            world.Z = 0.0f;
            return Utils.GetSubVector2(world);
        }
        #endregion

        #region shaking
        /// <summary>
        /// A damped spring pulling shakePos back toward zero. The pull is shakeSpeed times dt, and
        /// velocity is added to the position once per call. The shake stops only after shakeTime
        /// has run out and the offset is under 0.3, so it can keep ringing past its time. For
        /// example, after Shake((1,0), 0.5) at dt 0.016, the first step gives velocity -0.32 and
        /// position 0.68.
        /// </summary>
        void CheckShake(float dt)
        {
            if (shakePos.Length() > 0.0f)
            {
                Vector2 dir = shakePos;
                dir.Normalize();
                shakeVel -= dir * shakeSpeed * dt;
                shakePos += shakeVel;
                shakeTime -= dt;

                if (shakeTime <= 0.0f && shakePos.Length() < 0.3f)
                {
                    shakePos = Vector2.Zero;
                    shakeVel = Vector2.Zero;
                }
            }
        }

        /// <summary>
        /// Adds to any shake already running and restarts it from rest. The pull strength is 20
        /// times the new offset length, so a bigger kick also pulls back harder.
        /// </summary>
        public void Shake(Vector2 dir, float time)
        {
            shakePos += dir;
            shakeVel = Vector2.Zero;
            shakeSpeed = 20.0f * shakePos.Length();
            shakeTime = time;
        }
        #endregion

        #region loading
        /// <summary>
        /// Reads the map from disk; LoadFromCache feeds already split tokens through the same
        /// parser.
        /// </summary>
        public void LoadFromFile(string fileName)
        {
            FileReader reader = new FileReader(fileName);
            Load(fileName, reader);
        }

        public void LoadFromCache(string fileName, string[] toks)
        {
            FileReader reader = new FileReader(toks);
            Load(fileName, reader);
        }

        void Load(string fileName, FileReader f)
        {
            f.Require("@map:");

            for (string tok = f.GetToken(); tok != "@end-map"; tok = f.GetToken())
            {
                // The player and exit tags are separate ifs ahead of the else-if chain. A player
                // or exit token falls through the chain without matching anything else.
                if (tok == "@player-pos")
                {
                    // Goes through the property setter, so the start position follows as well.
                    playerDefaultPosition = new Vector2(f.GetFloat(), f.GetFloat());
                }

                if (tok == "@exit-pos")
                {
                    exitPosition = new Vector2(f.GetFloat(), f.GetFloat());
                }

                if (tok == "@backdrop")
                {
                    tok = f.GetToken();
                    if (tok == "void")
                        backdrop = new Explosive.Backdrops.Backdrop(game);
                    else if (tok == "Castle")
                        backdrop = new Explosive.Backdrops.StaticCastleBackdrop(game);
                    else if (tok == "Boss2Background")
                        backdrop = new Explosive.Backdrops.Boss2Background(game);
                    else if (tok == "Boss3Background")
                        backdrop = new Explosive.Backdrops.Boss3Background(game);
                    else if (tok == "FinalBackdrop")
                        backdrop = new Explosive.Backdrops.FinalBackdrop(game);
                    else if (tok == "bitmap")
                    {
                        tok = f.GetToken();
                        backdrop = new Explosive.Backdrops.StaticBitmap(game, tok);
                    }
                    else if (tok == "pattern")
                    {
                        string name = f.GetToken();
                        tok = f.GetToken();
                        // A "?" offset becomes RandomOffset.
                        int offsetX = tok == "?" ? Explosive.Backdrops.PatternBackdrop.RandomOffset : int.Parse(tok);
                        tok = f.GetToken();
                        int offsetY = tok == "?" ? Explosive.Backdrops.PatternBackdrop.RandomOffset : int.Parse(tok);
                        backdrop = new Explosive.Backdrops.PatternBackdrop(game, name, offsetX, offsetY);
                    }
                    else if (tok == "TransparentPattern")
                        backdrop = new Explosive.Backdrops.TransparentPatternBackdrop(game, f);
                    else if (tok == "BonusBackground")
                        backdrop = new Explosive.Backdrops.BonusBackground(game);
                    else
                        throw new System.InvalidOperationException("Unknown backdrop.");
                }
                else if (tok == "@outdoor")
                {
                    outdoor = true;
                }
                else if (tok == "@pattern")
                {
                    patternName = f.GetToken();
                    defaultPattern = game.Patterns.GetTexture(patternName);
                }
                else if (tok == "@floor-color")
                {
                    // The file gives 0..255 channels; dividing by 255 picks Color's float
                    // constructor, so 255 becomes 1.0, and alpha is fixed at 1.
                    FloorColor = new Color(f.GetFloat() / 255.0f, f.GetFloat() / 255.0f, f.GetFloat() / 255.0f, 1.0f);
                }
                else if (tok == "@monster:")
                {
                    // Starts from defaults, so a monster block without @position spawns at the
                    // origin, one without @direction faces unflipped, and one without @type
                    // reaches NewInstance with an empty name.
                    Vector2 position = Vector2.Zero;
                    float direction = 0.0f;
                    tok = f.GetToken();
                    string type = "";

                    for (; tok != "@end-monster"; tok = f.GetToken())
                    {
                        if (tok == "@type")
                        {
                            tok = f.GetToken();
                            type = tok;
                        }
                        else if (tok == "@position")
                        {
                            position.X = f.GetFloat();
                            position.Y = f.GetFloat();
                        }
                        else if (tok == "@direction")
                        {
                            direction = f.GetFloat();
                        }
                        else
                            throw new System.InvalidOperationException("Invalid monster tag");
                    }

                    monsters.Add(new MonsterInfo(type, position, direction));
                }
                else if (tok == "@element:")
                {
                    // AddElement also merges the element's segments and widens the bounds, so
                    // later elements extend the map as they are read.
                    AddElement(Element.FromFile(this, f));
                }
            }

            TestRotation();
            BuildSpacePartitioning();
            InitializeMonsters();

            gameMaster = game.NewGameMaster(fileName);

            if (backdrop == null)
                backdrop = new Explosive.Backdrops.StaticCastleBackdrop(game);
        }
        #endregion

        #region elements
        /// <summary>
        /// Builds the quad tree as a square with side equal to the larger extent, centred on the
        /// bounds' midpoint. Bounds of 0..40 by 0..10 give side 40 and centre (20, 5). Segments
        /// added or moved afterwards reach collision queries only after this is called again or
        /// quadTree is cleared.
        /// </summary>
        public void BuildSpacePartitioning()
        {
            float size = rightBound - leftBound < topBound - bottomBound ? topBound - bottomBound : rightBound - leftBound;
            Vector2 centre = new Vector2(leftBound + (rightBound - leftBound) * 0.5f, bottomBound + (topBound - bottomBound) * 0.5f);
            quadTree = new QuadTree(segments, centre, size);
        }

        /// <summary>
        /// Widens the bounds from their current values without resetting them first, so bounds only
        /// grow here.
        /// </summary>
        void CheckExtents()
        {
            foreach (Element elem in elements)
            {
                foreach (Vector2 p in elem.Points)
                {
                    // Each bound is tested on its own: the initial sentinels have left above right,
                    // so the first point must set both bounds of each axis.
                    if (p.X < leftBound)
                        leftBound = p.X;
                    if (p.X > rightBound)
                        rightBound = p.X;

                    if (p.Y < bottomBound)
                        bottomBound = p.Y;
                    if (p.Y > topBound)
                        topBound = p.Y;
                }
            }
        }

        /// <summary>
        /// Keeps the map's segment list in step with its elements; the tree is not updated here.
        /// </summary>
        public void AddElement(Element e)
        {
            elements.Add(e);
            foreach (Segment seg in e.Segments)
                segments.Add(seg);
            CheckExtents();
        }

        public void DeleteElement(Element e)
        {
            foreach (Segment seg in e.Segments)
                segments.Remove(seg);
            elements.Remove(e);
            CheckExtents();
        }

        /// <summary>
        /// Removes the element's segments before moving it and re-adds them afterwards, so the map
        /// list ends up holding whatever segments the element exposes after the move. RotateElement
        /// follows the same pattern.
        /// </summary>
        public void TranslateElement(Element e, Vector2 v)
        {
            foreach (Segment seg in e.Segments)
                segments.Remove(seg);
            e.Translate(v);
            foreach (Segment seg in e.Segments)
                segments.Add(seg);
            CheckExtents();
        }

        public void RotateElement(Element e, Vector2 o, float ang)
        {
            foreach (Segment seg in e.Segments)
                segments.Remove(seg);
            e.Rotate(o, ang);
            foreach (Segment seg in e.Segments)
                segments.Add(seg);
            CheckExtents();
        }

        void TestRotation()
        {
        }

        /// <summary>
        /// Rotates every element about the origin by an amount scaled by dt. It then drops the quad
        /// tree, whose segments no longer match, so collision queries fall back to scanning the
        /// live segment list.
        /// </summary>
        public void TestRotateMap(float dt)
        {
            foreach (Element elem in elements)
            {
                RotateElement(elem, Vector2.Zero, -0.20943952f * dt);
            }
            quadTree = null;
        }
        #endregion

        #region sprites and lines
        /// <summary>
        /// Places the sprite at the projected map position, centred on its source rectangle. The
        /// requested scaling is multiplied by SpriteScale, so sprites grow and shrink with camera
        /// zoom.
        /// </summary>
        public void DrawSprite(SpriteBatch batch, Texture2D texture, Vector2 position, Rectangle srcRect, Color color, float rotation, float scaling)
        {
            batch.Draw(texture, GetScreenCoords(position), srcRect, color, rotation,
                new Vector2(srcRect.Width / 2, srcRect.Height / 2),
                scaling * SpriteScale, SpriteEffects.None, 0.97f);
        }

        public void DrawLine(Vector2 a, Vector2 b, Color color)
        {
            DrawLine(new Vector3(a.X, a.Y, 0.0f), new Vector3(b.X, b.Y, 0.0f), color);
        }

        /// <summary>
        /// One-pixel line through BasicEffect with alpha blending. Colour bytes become 0..1 floats,
        /// and the alpha byte becomes the effect's Alpha.
        /// </summary>
        public void DrawLine(Vector3 a, Vector3 b, Color color)
        {
            linePoints[0].Position = a;
            linePoints[1].Position = b;
            lineListIndices[0] = 0;
            lineListIndices[1] = 1;

            basicEffect.DiffuseColor = new Vector3(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f);
            basicEffect.Alpha = color.A / 255.0f;
            game.graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;

            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                game.graphics.GraphicsDevice.DrawUserIndexedPrimitives(
                    PrimitiveType.LineList, linePoints, 0, 2, lineListIndices, 0, 1);
            }
        }

        /// <summary>
        /// Draws a thick line as a quad in the z plane. The quad is widened sideways by half the
        /// size and extended the same amount past each end. For example, a = (0,0), b = (2,0) and
        /// size 1 give corners (-0.5,0.5), (-0.5,-0.5), (2.5,0.5) and (2.5,-0.5). Equal end points
        /// return early, because their direction cannot be normalised.
        /// </summary>
        public void DrawLine(Vector3 a, Vector3 b, float size, Color color)
        {
            if (a == b)
                return;

            Vector3 d = Vector3.Normalize(b - a); // along
            // Crossing the line direction with +Z gives the in-plane perpendicular; for direction
            // (1,0,0) it is (0,-1,0).
            Vector3 l = Vector3.Cross(d, Vector3.UnitZ);
            float size_2 = size * 0.5f;

            linePoints[0].Position = a - d * size_2 - l * size_2;
            linePoints[1].Position = a - d * size_2 + l * size_2;
            linePoints[2].Position = b + d * size_2 - l * size_2;
            linePoints[3].Position = b + d * size_2 + l * size_2;

            // Corners 0 and 1 sit at a and corners 2 and 3 at b. Triangles 0-2-1 and 2-3-1 cover
            // the quad.
            lineListIndices[0] = 0;
            lineListIndices[1] = 2;
            lineListIndices[2] = 1;
            lineListIndices[3] = 2;
            lineListIndices[4] = 3;
            lineListIndices[5] = 1;

            basicEffect.DiffuseColor = new Vector3(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f);
            basicEffect.Alpha = color.A / 255.0f;
            // Depth testing is turned off, so thick lines draw over the map regardless of depth;
            // the state is left set for later draws.
            game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.None;
            game.graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;

            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                game.graphics.GraphicsDevice.DrawUserIndexedPrimitives(
                    PrimitiveType.TriangleList, linePoints, 0, 4, lineListIndices, 0, 2);
            }
        }

        public void DrawLine(Vector2 a, Vector2 b, float size, Color color)
        {
            DrawLine(new Vector3(a.X, a.Y, 0.0f), new Vector3(b.X, b.Y, 0.0f), size, color);
        }
        #endregion

        #region visibility
        public void AddRelevantObject(GameObject obj)
        {
            relevantObjects.Add(obj);
        }

        public void RemoveRelevantObject(GameObject obj)
        {
            relevantObjects.Remove(obj);
        }

        /// <summary>
        /// Tests the point against the box of half extents cameraViewWidth and cameraViewHeight
        /// around ViewPoint; edges count as inside.
        /// </summary>
        public bool IsInView(Vector2 pt)
        {
            Vector2 v = ViewPoint;
            return pt.X >= v.X - cameraViewWidth && pt.X <= v.X + cameraViewWidth
                && pt.Y >= v.Y - cameraViewHeight && pt.Y <= v.Y + cameraViewHeight;
        }

        /// <summary>
        /// Scales the half extents by mul. With ViewPoint (20, 5) and mul 1.5, x must lie within 20
        /// ± 21 and y within 5 ± 11.625.
        /// </summary>
        public bool IsInView(Vector2 pt, float mul)
        {
            Vector2 v = ViewPoint;
            return pt.X >= v.X - cameraViewWidth * mul && pt.X <= v.X + cameraViewWidth * mul
                && pt.Y >= v.Y - cameraViewHeight * mul && pt.Y <= v.Y + cameraViewHeight * mul;
        }
        #endregion
    }
}
