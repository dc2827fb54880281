/*
 * Lays out 20 concentric squares and 20 concentric circles on a 12 × 12 grid without overlap, and
 * keeps their outer rings jittering. GridMaker holds a boolean occupancy grid and hands out random
 * free square tiles, marking each one as taken. Randomize clears that grid and requests one tile
 * per element, largest first. Rects and circles draw from the same grid, so a cell taken by one is
 * unavailable to the other.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;

namespace LyricSpeaker.Motions.Sad
{
	internal class GridMaker
	{
		/// <summary>
		/// modes[x, y] is true when that cell belongs to a tile that has already been handed out.
		/// </summary>
		public bool[,] modes;

		int width;
		int heihgt;

		public GridMaker(int width, int height)
		{
			this.modes = new bool[width, height];
			this.width = width;
			this.heihgt = height;
		}

		public void Reset()
		{
			this.modes = new bool[width, heihgt];
		}

		public struct Tile
		{
			public int x;
			public int y;
			public int size;

			public Tile(int x, int y, int s)
			{
				this.x = x;
				this.y = y;
				this.size = s;
			}

			/// <summary>
			/// The center is in cell units: tile (2, 3) of size 2 gives (3, 4).
			/// </summary>
			public Vector2 Center {
				get {
					return new Vector2 (x + size * 0.5f, y + size * 0.5f);
				}
			}

			public override string ToString()
			{
				return string.Format("Tile [{0},{1}]:{2}", x, y, size);
			}
		}

		public bool GetBlankPosition(int size, out Tile tile)
		{
			// Every free position is collected, then one is picked uniformly and marked, so calls
			// on the same grid never return overlapping tiles.
			var list = new List<Tile>();

			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < heihgt; y++)
				{
					if (IsBlank(x, y, size))
					{
						list.Add(new Tile(x,y,size));
					}
				}
			}

			if (list.Count == 0)
			{
				// On failure the tile is (-1, -1) with size 0, and no cell is marked.
				tile = new Tile(-1, -1, 0);
				return false;
			}

			tile = list[(int)(Random.value * list.Count)];
			SetMark(tile.x, tile.y, tile.size, true);
			return true;
		}

		public string Stringify()
		{
			var sb = new StringBuilder();
			for (int y = 0; y < heihgt; y++)
			{
				for (int x = 0; x < width; x++)
				{
					// One text row per y; '0' marks an occupied cell and '-' a free one.
					sb.Append(this.modes[x, y] ? '0' : '-');
				}
				sb.AppendLine();
			}
			return sb.ToString ();
		}

		void SetMark(int x, int y, int size, bool mark)
		{
			for (int i = x; i < x + size; i++)
			{
				for (int j = y; j < y + size; j++)
				{
					modes [i, j] = mark;
				}
			}
		}

		bool IsBlank(int x, int y, int size)
		{
			// Because of >=, a tile never reaches the last column or row: with width 12 and size
			// 3, x can be at most 8.
			if (x + size >= width)
			{
				return false;
			}

			if (y + size >= heihgt)
			{
				return false;
			}

			for (int i = x; i < x + size; i++)
			{
				for (int j = y; j < y + size; j++)
				{
					if (this.modes [i, j])
					{
						return false;
					}
				}
			}

			return true;
		}
	}

	internal class FractalGrids : Shape
	{
		public int width = 12;
		public int height = 12;
		public float size = 120;

		GridMaker maker;
		List<ConcentricRectangles> rects;
		List<ConcentricCircles> circles;

		// Use this for initialization
		System.Collections.IEnumerator Start()
		{
			maker = new GridMaker(width, height);

			rects = new List<ConcentricRectangles>();
			circles = new List<ConcentricCircles>();

			for (int i = 0; i < 20; i++) {
				// The inner square is filled at scale 0.3, the dashed middle one sits at 0.95 and
				// the outer one at 1.0 of size.
				var rect = Shape.Create<ConcentricRectangles>(transform, material);
				rect.color = color;
				rect.props [0].fill = true;
				rect.props [0].scale = 0.3f;
				rect.props [1].scale = 0.95f;
				rect.props [2].scale = 1.0f;

				rects.Add (rect);
			}

			for (int i = 0; i < 20; i++) {
				var circle = Shape.Create<ConcentricCircles>(transform, material);
				circle.color = color;
				circle.props [0].fill = true;
				circle.props [0].angle = 360;
				circle.props [1].angle = 360;
				circle.props [2].angle = 360;
				circle.props [0].scale = 0.3f;
				circle.props [1].scale = 0.95f;
				circle.props [2].scale = 1.0f;

				circles.Add (circle);
			}

			// Randomize runs only after this wait; until then, the rect and circle sizes keep
			// their default of 100.
			yield return new WaitForEndOfFrame ();

			Randomize ();
		}

		void OnDestroy()
		{
			rects.Clear ();
			rects = null;
			circles.Clear ();
			circles = null;
		}

		void Update()
		{
			for (int i = 0; i < rects.Count; i++) {
				var s = rects [i];
				// Every frame, the middle and outer rings jump to a random offset within 5 units,
				// and a square's outer ring also gets a random tilt from −20 to 19°.
				s.shapes [1].transform.localPosition = Random.insideUnitCircle * 5;
				s.shapes [2].transform.localPosition = Random.insideUnitCircle * 5;
				s.shapes [2].transform.localEulerAngles = new Vector3 (0, 0, Random.Range (-20, 20));
			}

			for (int i = 0; i < circles.Count; i++) {
				var s = circles [i];
				s.shapes [1].transform.localPosition = Random.insideUnitCircle * 5;
				s.shapes [2].transform.localPosition = Random.insideUnitCircle * 5;
			}
		}

		public void Randomize()
		{
			// Does nothing before Start has built the lists or after OnDestroy has cleared them.
			if (rects == null || circles == null)
			{
				return;
			}

			maker.Reset ();

			// Offsets the grid so it is centered on this shape: 12 cells of 120 give (−720, −720).
			var originalPos = new Vector2 (width, height) * (-size * 0.5f);

			{
				// s is decremented before use, so the first element gets a 3-cell tile, the second
				// a 2-cell tile and all the rest 1 cell.
				var s = 4;
				for (int i = 0; i < rects.Count; i++) {
					s--;
					s = Mathf.Max (1, s);
					var r = rects [i];
					GridMaker.Tile tile;
					maker.GetBlankPosition(s, out tile);
					// Tile (0, 0) of size 3 lands at (1.5, 1.5) × 120 − 720 = −540 on each axis,
					// with size 3 × 60 = 180, half the tile's side.
					r.transform.localPosition = tile.Center * size + originalPos;
					r.size = tile.size * (size / 2);
				}
			}

			{
				var s = 4;
				for (int i = 0; i < circles.Count; i++) {
					s--;
					s = Mathf.Max (1, s);
					var r = circles [i];
					GridMaker.Tile tile;
					maker.GetBlankPosition (s, out tile);
					r.transform.localPosition = tile.Center * size + originalPos;
					r.size = tile.size * (size / 2);
				}
			}

			needsRedraw = true;
		}
	}
}
