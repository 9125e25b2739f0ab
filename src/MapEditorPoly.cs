/*
 * An editor that lets the user draw polygon elements and place objects on a Map3D. Update runs
 * each frame: it turns the mouse into a snapped point on the z = 0 plane, then drags elements,
 * pulls a vertex out of an element, deletes, places objects, or adds vertices to the open polygon
 * kept in pointList and currentPoints. Closing that polygon builds an Element with GenerateElement
 * and adds it to the map. Draw shows the grid, objects, the open outline and the cursor, and sets
 * hilitedElement and hilitedObject, which the next Update acts on. The static Load must run before
 * Draw, and EndEdit rebuilds the map's space partitioning after editing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;


namespace Explosive
{
	public class MapEditorPoly
	{
		private Grid grid;
		private Game1 game;
		private GraphicsDeviceManager graphics;
		private Map3D map;

		private bool SnapToGrid = true;
		private BasicEffect basicEffect;
		private VertexDeclaration vertexDeclaration;
		/// <summary>
		/// Vertices of the polygon being drawn; while it is open, slot currentPoints - 1 is a
		/// rubber-band vertex that follows the cursor and is not a real vertex.
		/// </summary>
		private VertexPositionNormalTexture[] pointList;

		/// <summary>
		/// Capacity of pointList and lineStripIndices; AddPoint and SetLastPoint throw
		/// InvalidOperationException once currentPoints reaches it.
		/// </summary>
		private int MaxPoints = 1024;
		/// <summary>
		/// True while no polygon is open; EditElement clears it on the first click and sets it
		/// again when the outline closes on its first vertex.
		/// </summary>
		private bool closed = true;
		private VertexBuffer vertexBuffer;
		/// <summary>
		/// Number of used pointList slots, counting the rubber-band slot, so one clicked vertex
		/// gives 2.
		/// </summary>
		private int currentPoints;
		private short[] lineListIndices, lineStripIndices, triangleListIndices, triangleStripIndices;

		static Texture2D cursorTex, gridTex, nullTex, marchingAnts;
		/// <summary>
		/// Kept in [0, 1] and added to the texture U coordinate so the dashed outline scrolls over
		/// time.
		/// </summary>
		float marchingAntsOffset;
		private List<PolyVertex> currentPoly = new List<PolyVertex>();
		private struct PolyVertex
		{
			Vector2 pos;
			Vector2 norm;
			int id;
		};

		bool leftPressed = false, deletePressed;
		/// <summary>
		/// Index into pointList of the vertex being dragged with V, or -1 when none is.
		/// </summary>
		int pointToDrag = -1;
		Vector3 cursorPos, cursorPosSnapped = new Vector3();
		/// <summary>
		/// Snapped cursor from the previous frame; its difference to the current one gives the
		/// per-frame move of an element dragged with M.
		/// </summary>
		Vector2 lastPosSnapped = new Vector2();
		float gridStep = 0.5f;
		/// <summary>
		/// Cycled by G; a step of 0 turns off both grid drawing and grid snapping. gridStep starts
		/// at 0.5 with index 0, so the first press gives 0.25.
		/// </summary>
		float[] gridSteps = {0.5f, 0.25f, 0, 1f};

		/// <summary>
		/// savedElement holds the element that FindPointAt removed, so it can be put back if
		/// rebuilding it fails.
		/// </summary>
		Element draggedElement = null,
				 savedElement = null;

		Vector3 viewPoint = new Vector3(10f, 5f, 0f);
		int currentGridStep = 0;

		bool snappedToPoint = false;
		Vector2 snapPoint;
		Element hilitedElement = null;
		MonsterInfo hilitedObject = null;
		bool flipped = false;
		float lastMouseX, lastMouseY;
		int colorCnt;

		/// <summary>
		/// Half-open index range [bottom, top) into selectableObejcts.
		/// </summary>
		class SelectionRange
		{
			public int bottom, top;
			public SelectionRange(int a, int b) { bottom = a; top = b; }
		}


		List<GameObject> selectableObejcts = new List<GameObject>();
		int objectSelection = 0;
		GameObject selectedObject = null, playerObject = null, levelExitObject = null;
		int selectableBonusesOffset = 0;

		SelectionRange monstersSelectionRange = null, bonusesSelectionRange = null, currentSelectionRange = null;

		public MapEditorPoly(Game1 g, Map3D m)
		{
			map = m;
			game = g;
			graphics = game.graphics;
			InitializeEffect();
			InitializeObjects(MaxPoints);
			grid = new Grid(graphics, map.worldMatrix, map.viewMatrix, map.projectionMatrix);
			InitObjects();
		}

		/// <summary>
		/// Advances and wraps the index: from index 3 (step 1) it returns to index 0 (step 0.5).
		/// </summary>
		private float GetNextGridStep()
		{
			currentGridStep++;
			if(currentGridStep == gridSteps.Length)
			{
				currentGridStep = 0;
			}
			return gridSteps[currentGridStep];
		}

		/// <summary>
		/// Fills the static textures shared by all editors; must run before Draw uses cursorTex and
		/// marchingAnts.
		/// </summary>
		public static void Load(ContentManager content)
		{
			cursorTex = content.Load<Texture2D>("Images/Edit/cursor");
			gridTex = content.Load<Texture2D>("Images/Edit/grid");
			nullTex = content.Load<Texture2D>("Images/Edit/null");
			marchingAnts = content.Load<Texture2D>("Images/Edit/marchingants");
		}

		/// <summary>
		/// Returns the first element that has a vertex within 0.0001 of pos, so the cursor must
		/// land on the vertex, which grid or Shift snapping makes possible.
		/// </summary>
		private Element FindElementAt(Vector3 pos)
		{
			Vector2 p = new Vector2(pos.X, pos.Y);

			foreach(Element e in map.elements)
			{
				foreach(Vector2 pt in e.Points)
				{
					if(Vector2.Distance(pt, p) < 0.0001f)
					{
						return e;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// World units moved per pixel of mouse travel while LeftAlt pans the view.
		/// </summary>
		const float ViewDrag = 0.06f;

		public void Update(float dt)
		{
			MouseState mouseState = Mouse.GetState();

			marchingAntsOffset += dt;
			if(marchingAntsOffset > 1f)
			{
				marchingAntsOffset -= 1f;
			}

			// DRAG VIEW
			if(Keyboard.GetState().IsKeyDown(Keys.LeftAlt))
			{
				// Screen Y grows downward, so the Y delta is negated before being applied to the
				// world-space view point.
				float dx = (mouseState.X - lastMouseX) * ViewDrag;
				float dy = -(mouseState.Y - lastMouseY) * ViewDrag;

				viewPoint.X += dx;
				viewPoint.Y += dy;
			}

			if(Keyboard.GetState().IsKeyDown(Keys.C))
			{
				viewPoint = Vector3.Zero;
				cursorPos = Vector3.Zero;
			}

			if(game.KeyPressedOnce(Keys.G))
			{
				gridStep = GetNextGridStep();
			}

			if(game.KeyPressedOnce(Keys.S)) SnapToGrid = !SnapToGrid;

			// Rotates the highlighted element by 45 degrees about the snapped cursor;
			// hilitedElement was set by the previous Draw.
			if(game.KeyPressedOnce(Keys.R))
			{
				Element e = hilitedElement;
				if(e != null)
				{
					map.RotateElement(e, new Vector2(cursorPosSnapped.X, cursorPosSnapped.Y), (float)Math.PI / 4f);
				}
			}

			// D8 and D9 rotate every element about the origin by the same small fixed angle in
			// opposite directions.
			if(game.KeyPressedOnce(Keys.D8))
			{
				_TmpRotateMap(0.0174532925199433d);
			}

			if(game.KeyPressedOnce(Keys.D9))
			{
				_TmpRotateMap(-0.0174532925199433d);
			}

			CheckObjectSelection();
			
			Viewport vp = graphics.GraphicsDevice.Viewport;

			// Unprojects the mouse at depth 0.96, then flattens Z so the cursor lies on the map
			// plane.
			cursorPos = vp.Unproject(new Vector3(mouseState.X, mouseState.Y, 0.96f), map.projectionMatrix, map.viewMatrix, map.worldMatrix);
			cursorPos.Z = 0;

			game.Player.Centre = new Vector2(cursorPos.X, cursorPos.Y);

			cursorPosSnapped = GetSnappedPoint(cursorPos);

			// ADD SEGMENTS

			if(mouseState.LeftButton == ButtonState.Pressed)
			{
				// While the button is held, a dragged element moves by the snapped delta since
				// last frame and a pulled-out vertex follows the cursor.
				if(draggedElement != null)
				{
					map.TranslateElement(draggedElement, new Vector2(cursorPosSnapped.X, cursorPosSnapped.Y) - lastPosSnapped);
				}

				if(pointToDrag != -1)
				{
					pointList[pointToDrag].Position = new Vector3(cursorPosSnapped.X, cursorPosSnapped.Y, 0f);
				}

				// Click actions run only on the frame the button goes down, so holding the button
				// does not repeat them.
				if(!leftPressed)
				{
					if(Keyboard.GetState().IsKeyDown(Keys.M))
					{
						draggedElement = hilitedElement;
					}
					else
					{
						// FindPointAt removes the element under the cursor and copies its outline
						// into pointList, so the frames that follow move that vertex.
						if(Keyboard.GetState().IsKeyDown(Keys.V))
						{
							// Pull out an element for editing
							pointToDrag = FindPointAt(cursorPosSnapped);
						}
						else if (Keyboard.GetState().IsKeyDown(Keys.D))
						{
							if(hilitedElement != null)
							{
								map.DeleteElement(hilitedElement);
								hilitedElement = null;
							}
							else if (hilitedObject != null)
							{
								map.monsters.Remove(hilitedObject);
								hilitedObject = null;
							}
						}
						else if (Keyboard.GetState().IsKeyDown(Keys.R) && currentPoints > 1)
						{
							EditElement(cursorPosSnapped.X, pointList[0].Position.Y);
							EditElement(cursorPosSnapped.X, cursorPosSnapped.Y);
							EditElement(pointList[0].Position.X, cursorPosSnapped.Y);
							EditElement(pointList[0].Position.X, pointList[0].Position.Y);
						}
						else if(selectedObject != null)
						{
							PlaceObject();
						}
						else
						{
							EditElement(cursorPosSnapped.X, cursorPosSnapped.Y);
						}
					}
				}

				leftPressed = true;

				
			}
			else
			{
				leftPressed = false;
				draggedElement = null;

				// On release after a vertex drag, the outline is rebuilt as an element; if that
				// fails the removed element is added back unchanged.
				if(pointToDrag != -1)
				{
					try
					{
						GenerateElement();
					}
					catch(InvalidOperationException)
					{
						map.AddElement(savedElement);
					}
					currentPoints = 0;
				}

				pointToDrag = -1;
			}

			// The right button closes the polygon by feeding the first vertex back into
			// EditElement, which needs more than two slots to close.
			if(mouseState.RightButton == ButtonState.Pressed && currentPoints > 2)
			{
				EditElement(pointList[0].Position.X, pointList[0].Position.Y);
			}

			// Keeps the rubber-band vertex on the snapped cursor while a polygon is open.
			if(!closed)
			{
				SetLastPoint(new Vector2(cursorPosSnapped.X, cursorPosSnapped.Y));
			}

			if(Keyboard.GetState().IsKeyDown(Keys.Escape))
			{
				currentPoints = 0;
			}

			// Backspace drops the last used slot.
			if(game.KeyPressedOnce(Keys.Back) && currentPoints > 0)
			{
				currentPoints--;
			}

			if(game.KeyPressedOnce(Keys.Up))
			{
				map.SetPattern(game.Patterns.GetNextPattern());
			}
			if(game.KeyPressedOnce(Keys.Down))
			{
				map.SetPattern(game.Patterns.GetPrevPattern());
			}
			// Left and Right change the highlighted element's pattern; Delete sets it back to the
			// map's default pattern.
			if(hilitedElement != null)
			{
				if(game.KeyPressedOnce(Keys.Right))
				{
					hilitedElement.SetPattern(game.Patterns.GetNextPattern());
				}
				if(game.KeyPressedOnce(Keys.Left))
				{
					hilitedElement.SetPattern(game.Patterns.GetPrevPattern());
				}
				if(game.KeyPressedOnce(Keys.Delete))
				{
					hilitedElement.SetPattern(new PatternDef("", map.defaultPattern));
				}
			}

			lastMouseX = mouseState.X;
			lastMouseY = mouseState.Y;
			
			// Stored after all edits so the next frame's drag delta is measured from here.
			lastPosSnapped = new Vector2(cursorPosSnapped.X, cursorPosSnapped.Y);
			UpdateObjects(dt);

			map.SetViewPoint(viewPoint);
		}

		/// <summary>
		/// Advances the object's main animation when it has one.
		/// </summary>
		private void UpdateAnimation(GameObject o, float dt)
		{
			Animation a;
			
			a = o.GetMainAnimation();

			if(a != null)
			{
				a.Update(dt);
			}

		}

		private void UpdateObjects(float dt)
		{
		}

		/// <summary>
		/// Returns the first element in map order that contains the point, so among overlapping
		/// elements the earliest one wins.
		/// </summary>
		private Element FindHilitedElement(Vector2 p2d)
		{
			foreach(Element e in map.elements)
			{
				if(PointInElement(e, p2d)) return e;
			}
			return null;
		}

		/// <summary>
		/// Besides drawing, this sets hilitedElement and hilitedObject, which Update reads for R,
		/// D, M and pattern keys; an element under the cursor takes precedence over any monster.
		/// </summary>
		private void DrawHilitedElement(Vector2 cursorPosSnapped)
		{
			hilitedElement = FindHilitedElement(cursorPosSnapped);
			hilitedObject = null;
			if(hilitedElement != null)
			{
				// A wide black pass under a narrower red pass gives the red outline a dark border.
				foreach(Segment s in hilitedElement.Segments)
				{
					map.DrawLine(s.a, s.b, 0.08f, Color.Black);
				}

				foreach(Segment s in hilitedElement.Segments)
				{
					map.DrawLine(s.a, s.b, 0.05f, Color.Red);
				}
				return;
			}

			// The last monster in the list within its radius wins; the radius falls back to 0.5
			// when the class has no prototype.
			foreach(MonsterInfo m in map.monsters)
			{
				GameObject o = GetObjectInstance(m.className);
				float r = (o != null) ? o.Radius : 0.5f;
				if(Vector2.Distance(m.startPosition, cursorPosSnapped) < r)
				{
					hilitedObject = m;
				}
			}

			if (hilitedObject != null)
			{
				GameObject o = GetObjectInstance(hilitedObject.className);
				float r = (o != null) ? o.Radius : 0.5f;

				Vector2 pos = hilitedObject.startPosition;
				// Draws a 16-segment circle; the first pass of the loop gives a zero-length
				// segment, and the last segment ends at 2π, closing the ring.
				double phi = 0d, dphi = 2 * Math.PI / 16;
				int N =16, i;
				Vector2 p1, p2;
				
				p1 = pos + new Vector2((float)Math.Cos(phi) * r, (float)Math.Sin(phi) * r);
				
				for(i = 0; i <= N; i++)
				{
					p2 = pos + new Vector2((float)Math.Cos(phi) * r, (float)Math.Sin(phi) * r);
					map.DrawLine(p1, p2, 0.05f, Color.Yellow);
					p1 = p2;
					phi += dphi;
				}
			}
		}


		
		/// <summary>
		/// P selects the player, O and B select the first entry of the monster or bonus range,
		/// PageUp and PageDown cycle within the current range with wrap-around, NumPad9 selects the
		/// level exit, holding N clears the selection and F toggles flipping. With monsters at [0,
		/// 19), PageUp from 18 gives 0 and PageDown from 0 gives 18.
		/// </summary>
		private void CheckObjectSelection()
		{
			if(game.KeyPressedOnce(Keys.P))
			{
				selectedObject = playerObject;
			}

			if(game.KeyPressedOnce(Keys.O))
			{
				currentSelectionRange = monstersSelectionRange;
				
				objectSelection = currentSelectionRange.bottom;
				selectedObject = selectableObejcts[objectSelection];
			}

			if(game.KeyPressedOnce(Keys.B))
			{
				currentSelectionRange = bonusesSelectionRange;
				
				objectSelection = currentSelectionRange.bottom;
				selectedObject = selectableObejcts[objectSelection];
			}
			else if(game.KeyPressedOnce(Keys.PageUp))
			{
				if(currentSelectionRange != null)
				{
					objectSelection++;
					if(objectSelection == currentSelectionRange.top)
					{
						objectSelection = currentSelectionRange.bottom;
					}
					selectedObject = selectableObejcts[objectSelection];
				}
			}
			else if (game.KeyPressedOnce(Keys.PageDown))
			{
				if(currentSelectionRange != null)
				{
					objectSelection--;
					if(objectSelection < currentSelectionRange.bottom)
					{
						objectSelection = currentSelectionRange.top - 1;
					}
					selectedObject = selectableObejcts[objectSelection];
				}
			}
			else if (game.KeyPressedOnce(Keys.NumPad9))
			{
				selectedObject = levelExitObject;
			}

			if(Keyboard.GetState().IsKeyDown(Keys.N))
			{
				selectedObject = null;
			}

			if(game.KeyPressedOnce(Keys.F))
			{
				flipped = !flipped;
			}
		}

		/// <summary>
		/// The player and the exit each keep one position that is moved; any other selection adds a
		/// MonsterInfo, with direction -1 when flipped.
		/// </summary>
		private void PlaceObject()
		{
			if(selectedObject is Player)
			{
				map.playerDefaultPosition = Utils.GetSubVector2(cursorPosSnapped);
			}
			else if(selectedObject is LevelExit)
			{
				map.exitPosition.X = cursorPosSnapped.X;
				map.exitPosition.Y = cursorPosSnapped.Y;
			}
			else
			{
				map.monsters.Add(new MonsterInfo(selectedObject.ClassName, new Vector2(cursorPosSnapped.X, cursorPosSnapped.Y), (flipped ? -1 : 1)));
			}
		}

		/// <summary>
		/// Returns the index of the element vertex at pos and loads that element's outline into
		/// pointList, or returns -1 without changes when no element has a vertex there.
		/// </summary>
		private int FindPointAt(Vector3 pos3d)
		{
			int j = -1;

			Element e = FindElementAt(pos3d);
			
			if(e != null)
			{
				savedElement = e;
				
				Vector2 p = new Vector2(pos3d.X, pos3d.Y);

				for(int i = 0; i < e.Points.Length; i++)
				{
					if(Vector2.Distance(e.Points[i], p) < 0.0001f)
					{
						j = i;
						break;
					}
				}

				// On success the element is removed from the map and kept in savedElement until
				// the drag ends.
				if(j == -1) return -1;
				
				currentPoints = e.NPoints;
				for(int i = 0; i < currentPoints; i++)
				{
					pointList[i] = new VertexPositionNormalTexture(new Vector3(e.Points[i].X, e.Points[i].Y, 0f), Vector3.Forward, Vector2.One);
					lineStripIndices[i] = (short) i;
				}
				// last point duplicates first
				lineStripIndices[currentPoints] = 0;
				pointList[currentPoints] = new VertexPositionNormalTexture(new Vector3(e.Points[0].X, e.Points[0].Y, 0f), Vector3.Forward, Vector2.One);
				currentPoints++;

				map.DeleteElement(e);

				return j;
			}
			return -1;
		}

		/// <summary>
		/// Adds a clicked vertex, or closes the outline when the point equals the first vertex
		/// exactly and more than two slots are used; a failed build is ignored and the points are
		/// discarded either way.
		/// </summary>
		private void EditElement(float x, float y)
		{
			if(closed)
			{
				closed = false;
			}

			Vector2 v = new Vector2(x, y);

			if(currentPoints > 2 && v.X == pointList[0].Position.X && v.Y == pointList[0].Position.Y)
			{
				closed = true;
				try
				{
					GenerateElement();
				}
				catch(InvalidOperationException)
				{}
				currentPoints = 0;
			}

			// The closing click does not add a vertex, since the first one already stands for it.
			if(!closed)
			{
				AddPoint(v);
			}
		}

		/// <summary>
		/// Even-odd crossing test: toggles for each edge whose half-open Y range [low, high)
		/// contains the point and whose crossing lies at or right of it, so a vertex level with the
		/// point counts once and horizontal edges never count.
		/// </summary>
		private bool PointInElement(Element e, Vector2 pt)
		{
			/* Jordan Curve theorem
			 * test if point is inside of a polygon
			 */
			int i, j;
			bool oddNodes = false;
			Vector2[] pts = e.Points;

			// j trails i and starts at the last vertex, so the edge from the last point back to
			// the first is tested too.
			for(i = 0, j = e.Points.Length-1; i < e.Points.Length; j = i++)
			{
				if((pts[i].Y <= pt.Y && pt.Y < pts[j].Y) || (pts[j].Y <= pt.Y && pt.Y < pts[i].Y))
				{
					// Linear interpolation gives the edge's X at the point's height; the half-open
					// Y test is never true for a horizontal edge, so the divisor is never zero.
					if(pt.X <= (pts[j].X - pts[i].X) * (pt.Y - pts[i].Y) / (pts[j].Y - pts[i].Y) + pts[i].X)
					{
						oddNodes = !oddNodes;
					}
				}
			}

			return oddNodes;
		}

		/// <summary>
		/// Builds one prototype per selectable class through map.NewInstance: 19 monsters and
		/// automators in range [0, 19) and 4 bonuses in [19, 23). The player and exit are kept
		/// apart from the list, so paging never reaches them.
		/// </summary>
		void InitObjects()
		{
			Vector2 v = new Vector2();

			int a = 0, b = 0;
			
			// Monsters...
			selectableObejcts.Add(NewInstance("Tuff"));
			selectableObejcts.Add(NewInstance("Flamer"));
			selectableObejcts.Add(NewInstance("Drake"));
			selectableObejcts.Add(NewInstance("RedDrake"));
			selectableObejcts.Add(NewInstance("Volcano"));
			selectableObejcts.Add(NewInstance("Cloud"));
			selectableObejcts.Add(NewInstance("Spider"));
			selectableObejcts.Add(NewInstance("Worm"));
			selectableObejcts.Add(NewInstance("Snoman"));
			selectableObejcts.Add(NewInstance("Frog"));
			selectableObejcts.Add(NewInstance("Windwaker"));
			selectableObejcts.Add(NewInstance("Bomber"));
			selectableObejcts.Add(NewInstance("Mosquito"));
			selectableObejcts.Add(NewInstance("BotTuff"));
			selectableObejcts.Add(NewInstance("BomberTuff"));
			// automators
			selectableObejcts.Add(NewInstance("YoyoMec"));
			selectableObejcts.Add(NewInstance("PropMec"));
			selectableObejcts.Add(NewInstance("RoofPatrolMec"));
			selectableObejcts.Add(NewInstance("MissileTurretMec"));

			a = selectableObejcts.Count;
			monstersSelectionRange = new SelectionRange(0, a);

			b = a;
			// Bonuses
			selectableObejcts.Add(NewInstance("BigBomb"));
			selectableObejcts.Add(NewInstance("HiddenBonus"));
			selectableObejcts.Add(NewInstance("Crate"));
			selectableObejcts.Add(NewInstance("CheckPoint"));

			a = selectableObejcts.Count;
			bonusesSelectionRange = new SelectionRange(b, a);
			
			// Anothers

			playerObject = new Player(game, PlayerIndex.One);
			
			levelExitObject = new LevelExit(game, v);
		}

		/// <summary>
		/// Linear search by ClassName; the result is a shared prototype, not a new object.
		/// </summary>
		private GameObject GetObjectInstance(string s)
		{
			foreach(GameObject o in selectableObejcts)
			{
				if(o.ClassName == s) return o;
			}

			return null;
		}

		public GameObject NewInstance(string id)
		{
			return map.NewInstance(id, Vector2.Zero, 1f);
		}

		void DrawPlayer(SpriteBatch batch)
		{
			playerObject.Centre = map.playerDefaultPosition;
			playerObject.Draw(batch);
		}

		/// <summary>
		/// One prototype per class is moved and flipped before each draw, so every placed monster
		/// of that class reuses the same object.
		/// </summary>
		void DrawMonsters(SpriteBatch batch)
		{
			GameObject o;
			foreach(MonsterInfo i in map.monsters)
			{
				
				o = GetObjectInstance(i.className);
				o.Centre = i.startPosition;
				o.FlipSprite(i.direction < 0);
				o.Draw(batch);
			}
		}

		/// <summary>
		/// Doubling maps multiples of 5 to multiples of 10: px = 5 gives 10 and white, px = 2.5
		/// gives 5 and dark blue.
		/// </summary>
		Color SelectGridColor(float px)
		{
			px *= 2;
			if(px % 10 == 0) return Color.White;
			else
				return Color.DarkBlue;
		}

		/// <summary>
		/// Draws a 40 by 20 window of lines around the snapped view point at the current step;
		/// nothing is drawn when the step is 0.
		/// </summary>
		void DrawGrid(Vector3 vp)
		{
			if(gridStep == 0) return;

			float totalW = 40, totalH = 20;
			float hw = totalW / 2f, hh = totalH / 2f;

			Vector3 translated = Vector3.Transform(GetSnappedPoint(vp), map.worldMatrix);
			
			// vertical lines
			for(float px = translated.X - hw; px < translated.X + hw; px += gridStep)
			{
				game.Map.DrawLine(new Vector2(px, vp.Y - hh), new Vector2(px, vp.Y + hh), SelectGridColor(px));
			}

			// horizontal lines
			for(float py = translated.Y - hh; py < translated.Y + hh; py += gridStep)
			{
				game.Map.DrawLine(new Vector2(vp.X - hw, py), new Vector2(vp.X + hw, py), SelectGridColor(py));
			}
		}

		/// <summary>
		/// Marks the exit with an X of half-size 0.4, dark red over a wider black pass.
		/// </summary>
		private void DrawExitPos(Vector2 pos)
		{
			float r = 4f / 10f;

			map.DrawLine(new Vector2(pos.X - r, pos.Y + r), new Vector2(pos.X + r, pos.Y - r), 0.2f, Color.Black);
			map.DrawLine(new Vector2(pos.X - r, pos.Y - r), new Vector2(pos.X + r, pos.Y + r), 0.2f, Color.Black);
			map.DrawLine(new Vector2(pos.X - r, pos.Y + r), new Vector2(pos.X + r, pos.Y - r), 0.1f, Color.DarkRed);
			map.DrawLine(new Vector2(pos.X - r, pos.Y - r), new Vector2(pos.X + r, pos.Y + r), 0.1f, Color.DarkRed);
		}

		/// <summary>
		/// DrawHilitedElement runs here, so highlight state is refreshed only when Draw runs and is
		/// read by the next Update.
		/// </summary>
		public void Draw(SpriteBatch batch)
		{
			DrawGrid(GetSnappedPoint(viewPoint));
			
			if(selectedObject != null)
			{
				selectedObject.Centre = Utils.GetSubVector2(cursorPosSnapped);

				selectedObject.FlipSprite(flipped);
				selectedObject.Draw(batch);
			}

			MouseState mouse = Mouse.GetState();
			
			batch.Draw(cursorTex, new Vector2(mouse.X, mouse.Y), Color.White);

			DrawPlayer(batch);
			DrawMonsters(batch);
			DrawPoly();
			DrawHilitedElement(Utils.GetSubVector2(cursorPosSnapped));
			DrawCursor();
			
			// Shows the unsnapped cursor position with two decimals.
			string s = string.Format("[{0:0.00}; {1:0.00}]", cursorPos.X, cursorPos.Y);
			Hud.DrawText(batch, s, new Vector2(100, 300), Color.Wheat);

			DrawExitPos(map.exitPosition);
		}


		/// <summary>
		/// Uses currentPoints - 1 points, leaving out the trailing rubber band vertex; any
		/// constructor exception means no element is added, and reaches the caller as an
		/// InvalidOperationException.
		/// </summary>
		private void GenerateElement()
		{
			Element e = null;
			try
			{
				e = new Element(map, 0, pointList, currentPoints - 1, map.defaultPattern);
			}
			catch(Exception exc)
			{
				throw new InvalidOperationException("Cannot build the element", exc);
			}
			
			if(e != null)
			{
				map.AddElement(e);
			}
		}

		/// <summary>
		/// The matrices set here are those at construction; DrawPoly sets them again each draw.
		/// </summary>
		private void InitializeEffect()
		{		
			basicEffect = new BasicEffect(graphics.GraphicsDevice);
			
			basicEffect.DiffuseColor = new Vector3(1f,1f,1f);
			basicEffect.World = map.worldMatrix;
			basicEffect.View = map.viewMatrix;
			basicEffect.Projection = map.projectionMatrix;
		}

		//required points for drawing
		private void InitializeObjects(int points)
		{
			pointList = new VertexPositionNormalTexture[points];
			vertexBuffer = new VertexBuffer(graphics.GraphicsDevice, typeof(VertexPositionNormalTexture), pointList.Length, BufferUsage.None);		
			vertexBuffer.SetData(pointList);
			lineStripIndices = new short[points];
		}

		public void DrawPoly()
		{
			basicEffect.LightingEnabled= false;
			basicEffect.Alpha = 1f;
			basicEffect.World = map.worldMatrix;
			basicEffect.View = map.viewMatrix;
			basicEffect.Projection = map.projectionMatrix;
			// colorCnt 0 to 40 gives white and 41 to 80 black; after 80 it wraps to 0, so the
			// cycle lasts 81 calls.
			if(colorCnt > 40)
			{
				basicEffect.DiffuseColor = Vector3.Zero;

			}
			else
			{
				basicEffect.DiffuseColor = Vector3.One;
			}
			colorCnt++;
			if(colorCnt > 80)
			{
				colorCnt = 0;
			}

			foreach(EffectPass pass in basicEffect.CurrentTechnique.Passes)
			{
				pass.Apply();
				DrawPoints();
			}

			// The second pass textures the outline with marching ants at full brightness.
			basicEffect.TextureEnabled = true;
			basicEffect.Texture = marchingAnts;
			basicEffect.DiffuseColor = Vector3.One;
			foreach(EffectPass pass in basicEffect.CurrentTechnique.Passes)
			{
				pass.Apply();
				DrawLineStrip();
			}
		}

		private void DrawPoints()
		{
		}

		/// <summary>
		/// Four vertices of a small diamond around the snapped cursor; the indices split it into
		/// two triangles.
		/// </summary>
		VertexPositionNormalTexture[] cursorPoints = new VertexPositionNormalTexture[4];
		short[] cursorTriIndices = new short[] {0, 2, 1, 2, 0, 3};

		private void DrawCursor()
		{
			for(int i = 0; i < 4; i++)
			{
				cursorPoints[i].Position = cursorPosSnapped;
			}

			// Each vertex is pushed 0.12 along one axis, giving half-diagonals of 0.12.
			cursorPoints[0].Position.X -= 0.12f;
			cursorPoints[1].Position.Y -= 0.12f;
			cursorPoints[2].Position.X += 0.12f;
			cursorPoints[3].Position.Y += 0.12f;

				basicEffect.TextureEnabled = false;
			// Only the first pass is applied, with texturing off so the diamond is solid.
			basicEffect.CurrentTechnique.Passes[0].Apply();

			graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, cursorPoints, 0, 4, cursorTriIndices, 0, 2);
			
			Vector2 p = Utils.GetSubVector2(cursorPosSnapped);
			Vector2 c1, c2, c3, c4;
			// A 13 by 7 yellow frame centred on the cursor, crossed by a vertical and a horizontal
			// line.
			c1 = p + new Vector2(-6.5f, 3.5f);
			c2 = p + new Vector2(6.5f, 3.5f);
			c3 = p + new Vector2(6.5f, -3.5f);
			c4 = p + new Vector2(-6.5f, -3.5f);

			Color c = Color.Yellow;

			map.DrawLine(c1, c2, c);
			map.DrawLine(c2, c3, c);
			map.DrawLine(c3, c4, c);
			map.DrawLine(c4, c1, c);

			map.DrawLine(p + new Vector2(0, 3.5f), p + new Vector2(0, -3.5f), c);
			map.DrawLine(p + new Vector2(-6.5f, 0), p + new Vector2(6.5f, 0), c);
		}

		private void DrawLineList()
		{
			if(currentPoints < 2)
			{
				return;
			}

			graphics.GraphicsDevice.DrawUserIndexedPrimitives(
				PrimitiveType.LineList, pointList, 0, currentPoints,
				lineListIndices, 0, currentPoints-1);
		}

		/// <summary>
		/// U grows with path length from marchingAntsOffset, so dashes keep even spacing along
		/// segments of any length and scroll as the offset changes.
		/// </summary>
		private void DrawLineStrip()
		{
			if(currentPoints < 2)
			{
				return;
			}

			// reset texture coords
			float off = marchingAntsOffset;
			for(int i = 0; i < pointList.Length; i++)
			{
				if(i > 0)
				{
					off += Vector3.Distance(pointList[i].Position, pointList[i-1].Position);
				}
				pointList[i].TextureCoordinate.X = off;
				pointList[i].TextureCoordinate.Y = 0.1f;
			}

			// currentPoints - 1 strip segments join all used slots, including the rubber-band
			// vertex.
			graphics.GraphicsDevice.DrawUserIndexedPrimitives(
				PrimitiveType.LineStrip, pointList, 0, currentPoints+1,
				lineStripIndices, 0, currentPoints-1);
		}

		/// <summary>
		/// Appends p as a real vertex and reserves a new rubber-band slot after it. If the rubber
		/// band, which SetLastPoint keeps on the cursor, matches the last real vertex, or the last
		/// two directions are collinear, the last real vertex is overwritten instead. With (0,0),
		/// (1,0) and rubber (2,0), clicking (2,0) leaves (0,0), (2,0) plus the rubber slot.
		/// </summary>
		private void AddPoint(Vector2 p)
		{
			if(currentPoints > 2)
			{
				if(pointList[currentPoints-1].Position == pointList[currentPoints-2].Position)
				{
					currentPoints--;
				}
				else
				{
					float a = Math.Abs(Vector3.Dot(Vector3.Normalize(pointList[currentPoints-1].Position - pointList[currentPoints-2].Position), Vector3.Normalize(pointList[currentPoints-2].Position - pointList[currentPoints-3].Position)));
					if(a == 1f)
					{
						currentPoints--;
					}
				}
			}
			if(currentPoints == MaxPoints)
			{
				throw new InvalidOperationException("Points buffer overflow");
			}
			// Steps back onto the rubber-band slot so p overwrites it; the two increments then
			// count p and a fresh rubber-band slot, so the first call leaves currentPoints at 2.
			if(currentPoints > 0) currentPoints--;
			pointList[currentPoints] = new VertexPositionNormalTexture(new Vector3(p.X, p.Y, 0f), Vector3.Forward, Vector2.One);
			lineStripIndices[currentPoints] = (short) currentPoints;
			currentPoints++;
			currentPoints++;
		}

		/// <summary>
		/// Moves the rubber-band slot to p; does nothing before the first vertex, when fewer than
		/// two slots exist.
		/// </summary>
		private void SetLastPoint(Vector2 p)
		{
			if(currentPoints < 2) return;

			if(currentPoints == MaxPoints)
			{
				throw new InvalidOperationException("Points buffer overflow");
			}
			pointList[currentPoints-1] = new VertexPositionNormalTexture(new Vector3(p.X, p.Y, 0f), Vector3.Forward, Vector2.One);
			lineStripIndices[currentPoints-1] = (short)(currentPoints-1);
		}


		/// <summary>
		/// Holding LeftShift snaps to the nearest element vertex within 1 unit; otherwise, when
		/// snapping is on and the step is non-zero, it rounds to the nearest multiple of gridStep.
		/// </summary>
		private Vector2 GetSnappedPoint(Vector2 pt)
		{
			if(Keyboard.GetState().IsKeyDown(Keys.LeftShift))
			{
				
				Vector2 curp = Vector2.Zero;
				float mind = 1000f;

				foreach(Element e in map.elements)
				{
					foreach(Vector2 point in e.Points)
					{
						float d = Vector2.Distance(pt, point);
						if(d < mind)
						{
							mind = d;
							curp = point;
						}
					}
				}

				if(mind <= 1f)
				{
					return curp;
				}
			}

			if(gridStep == 0f || SnapToGrid == false)
				return pt;

			
			// Scaling makes the grid spacing 0.5 in scaled units, so gridStepMult is always 0.5.
			// With step 0.25 and X = 1.3: 2.6, floor 2, fraction 0.6 lies in [0.25, 0.75], giving
			// 2.5 and then 1.25.
			float snapestep = 0.5f/gridStep;
			
			pt *= snapestep;
			
			float gridStepMult = (gridStep * snapestep);

			float x = (float) Math.Floor(pt.X);
			float y = (float) Math.Floor(pt.Y);

			float dx = pt.X - x, dy = pt.Y - y;

			float q = gridStepMult * 0.5f;
			float p = gridStepMult * 1.5f;

			if(dx >= q && dx <= p) x += gridStepMult;
			if(dx > p) x += 2 * gridStepMult;

			if(dy >= q && dy <= p) y += gridStepMult;
			if(dy > p) y += 2 * gridStepMult;

			return new Vector2(x, y) / snapestep;
		}

		private Vector3 GetSnappedPoint(Vector3 pt)
		{
			Vector2 r = GetSnappedPoint(new Vector2(pt.X, pt.Y));
			return new Vector3(r.X, r.Y, 0);
		}

		public void BeginEdit()
		{
			return;
		}

		/// <summary>
		/// Rebuilds the map's space partitioning so it matches the edited elements.
		/// </summary>
		public void EndEdit()
		{
			map.BuildSpacePartitioning();
		}

		/// <summary>
		/// Rotates each element about the origin by the angle a.
		/// </summary>
		private void _TmpRotateMap(double a)
		{
			foreach(Element e in map.elements)
			{
				map.RotateElement(e, Vector2.Zero, (float)a);
			}
		}


		/// <summary>
		/// Precomputes grid lines over a 40 by 20 area into a vertex buffer with its own effect.
		/// </summary>
		private class Grid
		{
			private BasicEffect basicEffect;
			private VertexDeclaration vertexDeclaration;
			private VertexPositionColor[] gridPointsList;
			private VertexBuffer vertexBuffer;
			private int gridPointsCount;
			private float sizeY = 20;
			private float sizeX = 40;
			private short[] gridLineIndices;
			private GraphicsDeviceManager graphics;

			int nxlines = 0, nylines = 0, nthicklines = 0, nhalflines = 0;

			public Grid(GraphicsDeviceManager gfx, Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix)
			{
				graphics = gfx;
				InitializeGrid(worldMatrix, viewMatrix, projectionMatrix);
			}

			private void InitializeGrid(Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix)
			{
				int i = 0;
				
				// The loops fill 40 and 20 whole lines and 40 and 20 half lines, two vertices
				// each, so gridPointsCount ends at 240.
				gridPointsList = new VertexPositionColor[((int)(sizeX + 1) * 4) + (int)((sizeY + 1) * 4)];
				
				gridLineIndices = new short[(int)(sizeX * 4 + sizeY * 4 + 4)];

				// Whole-unit lines are brighter and more opaque than half-unit lines.
				Color c1 = new Color(255, 255, 255, 200);
				Color c2 = new Color(180, 180, 180, 100);

				for(float x = 0; x < sizeX; x++)
				{
					gridLineIndices[i] = (short)i;
					gridPointsList[i++] = new VertexPositionColor(new Vector3(x, 0, 0), c1);
					gridLineIndices[i] = (short)i;
					gridPointsList[i++] = new VertexPositionColor(new Vector3(x, sizeY, 0), c1);
					nxlines++;
				}
				
				for(float y = 0; y < sizeY; y++)
				{
					gridLineIndices[i] = (short)i;
					gridPointsList[i++] = new VertexPositionColor(new Vector3(0, y, 0), c1);
					gridLineIndices[i] = (short)i;
					gridPointsList[i++] = new VertexPositionColor(new Vector3(sizeX, y, 0), c1);
					nylines++;
				}

				// Counts 60 whole-unit lines before the half-unit lines are added; nhalflines also
				// ends at 60.
				nthicklines = nxlines + nylines;

				for(float x = 0.5f; x < sizeX; x++)
				{
					gridLineIndices[i] = (short)i;
					gridPointsList[i++] = new VertexPositionColor(new Vector3(x, 0.5f, 0), c2);
					gridLineIndices[i] = (short)i;
					gridPointsList[i++] = new VertexPositionColor(new Vector3(x, sizeY, 0), c2);
					nxlines++;
				}
				
				for(float y = 0.5f; y < sizeY; y++)
				{
					gridLineIndices[i] = (short)i;
					gridPointsList[i++] = new VertexPositionColor(new Vector3(0.5f, y, 0), c2);
					gridLineIndices[i] = (short)i;
					gridPointsList[i++] = new VertexPositionColor(new Vector3(sizeX, y, 0), c2);
					nylines++;
				}

				nhalflines = nxlines + nylines - nthicklines;

				gridPointsCount = i;
				vertexBuffer = new VertexBuffer(graphics.GraphicsDevice, typeof(VertexPositionColor), gridPointsList.Length, BufferUsage.None);		
				vertexBuffer.SetData(gridPointsList);

				basicEffect = new BasicEffect(graphics.GraphicsDevice);

				basicEffect.DiffuseColor = new Vector3(1f,1f,1f);
				basicEffect.World = worldMatrix;
				basicEffect.View = viewMatrix;
				basicEffect.Projection = projectionMatrix;
			}

			public void Draw(Matrix viewMatrix, Matrix projectionMatrix, Vector3 viewPoint)
			{
			}
		}
	}
}
