/*
 * Draws fog of war as a texture cast onto the map by an orthographic Projector. Start builds the
 * texture, keeps an all-hidden copy for resets, aims the projector over the map and raycasts down
 * once per cell to mark obstacles. Every updateRate seconds the texture is reset to hidden.
 * ShadowMap then paints the cells each revealer can see, and towers and mine networks are shown or
 * hidden by the alpha under them. Static methods let other components register revealers and
 * affectors. Each change replaces the whole array instead of modifying it.
 */
using UnityEngine;
using System;
using System.Linq;

[RequireComponent(typeof(Projector))]
public class FogOfWar : MonoBehaviour
{
	private static FogOfWar instance;
	/// <summary>
	/// Used by IsNewSize so that tiny float noise in the map size does not trigger a full rebuild.
	/// </summary>
	private float TOLERANCE = 0.001f;

	private float oldMapWidth;
	private float oldMapHeight;
	private float oldDensity;

	/// <summary>
	/// Size in world units on x and z. density is texture pixels per unit, so 50×60 at density 2
	/// gives a 100×120 texture and obstacle grid.
	/// </summary>
	public float mapWidth = 50;
	public float mapHeight = 60;
	public float density = 1;

	public float updateRate = 0.2f;

	private Projector projector;
	private Texture2D texture;
	private Color32[] blank;
	private float revealTime;
	private bool[,] obstacleMap;
	private ShadowMap shadowMap;

	private Revealer[] revealers = new Revealer[0];
	private UnitTower[] affectors = new UnitTower[0];
	private AntiTankMineNetwork[] affectors2 = new AntiTankMineNetwork[0];

	/// <summary>
	/// Hidden pixels have alpha 0.5 and visible ones alpha 0. CheckVisibility relies on visible
	/// being exactly 0.
	/// </summary>
	private static Color HiddenColor = new Color(0, 0, 0, 0.5f);
	private static Color VisibleColor = new Color(0, 0, 0, 0);
	private static Color ambientColor = new Color(0.5f, 0.5f, 0.5f, 0);

	void Awake()
	{
		// The static instance is set here; registration calls made before this runs return without
		// doing anything.
		instance = this;
		SaveWidthAndHeight();
		RenderSettings.ambientLight = ambientColor;
	}

	void Start()
	{
		Init();
	}

	void Init()
	{
		if (texture != null)
			Destroy(texture);
		texture = new Texture2D((int)(mapWidth * density), (int)(mapHeight * density), TextureFormat.ARGB32, true);
		texture.wrapMode = TextureWrapMode.Clamp;
		texture.filterMode = FilterMode.Trilinear;

		// The outer loop walks rows and the inner loop columns, while SetPixel takes column then
		// row.
		for (int x = 0; x < texture.height; x++)
			for (int y = 0; y < texture.width; y++)
				texture.SetPixel(y, x, HiddenColor);

		texture.Apply();
		// Captured after Apply as the reset image that RevealAll copies back each pass.
		blank = texture.GetPixels32();

		projector = GetComponent<Projector>();
		projector.material.SetTexture("_ShadowTex", texture);
		projector.isOrthoGraphic = true;
		// Half the height as orthographic size, with aspect width/height, centred at (mapWidth/2,
		// mapHeight/2). The texture therefore spans world x 0..mapWidth and z 0..mapHeight.
		projector.orthographicSize = mapHeight / 2;
		projector.aspectRatio = mapWidth / mapHeight;
		projector.transform.localPosition = new Vector3(mapWidth / 2, 5, mapHeight / 2);
		projector.enabled = true;

		// Must follow texture creation because the new ShadowMap keeps a reference to this
		// texture.
		CreateObstacleMap();

		SaveWidthAndHeight();
	}

	void Update()
	{
		// Changing mapWidth or mapHeight rebuilds the texture, projector and obstacle grid.
		if (IsNewSize())
			Init();

		revealTime += Time.deltaTime;
		if (revealTime > updateRate)
		{
			// The timer resets to zero instead of subtracting, so any time past updateRate is
			// dropped.
			revealTime = 0;
			RevealAll();
			// Runs after RevealAll so visibility is read from the freshly computed fog.
			CheckVisibility();
		}
	}

	private bool IsNewSize()
	{
		return Math.Abs(oldMapHeight - mapHeight) > TOLERANCE || Math.Abs(oldMapWidth - mapWidth) > TOLERANCE || Math.Abs(oldDensity - density) > TOLERANCE;
	}

	private void SaveWidthAndHeight()
	{
		oldMapHeight = mapHeight;
		oldMapWidth = mapWidth;
		oldDensity = density;
	}

	void CreateObstacleMap()
	{
		int width = (int)(mapWidth * density);
		int height = (int)(mapHeight * density);
		obstacleMap = new bool[width, height];
		shadowMap = new ShadowMap(texture, obstacleMap, VisibleColor);

		for (int y = 0; y < height; y++)
		{
			// w -> z
			float wPos = ((float)y + 0.5f) / density;
			for (int x = 0; x < width; x++)
			{
				// h -> x
				float hPos = ((float)x + 0.5f) / density;
				RaycastHit hit;
				if (Physics.Raycast(new Vector3(hPos, 5, wPos), Vector3.down, out hit, 10.0f))
				{
					// Only the first collider hit within 10 units counts, and only the "NoDestroy"
					// tag marks a blocking cell.
					if (hit.collider.gameObject.tag == "NoDestroy")
					{
						obstacleMap[x, y] = true;
					}
				}
			}
		}
	}

	void RevealAll()
	{
		texture.SetPixels32(blank);
		shadowMap.Calculate(revealers, density);
		// Apply uploads the changed pixels for the projector to draw. GetPixel reads the same CPU
		// copy.
		texture.Apply();
	}

	void CheckVisibility()
	{
		foreach (UnitTower affector in affectors)
		{
			if (affector == null)
				continue;

			Color pixel = GetPixel(affector.transform.position);
			// An exact alpha test works because revealed pixels are written with VisibleColor,
			// whose alpha is exactly 0.
			affector.SetVisible(pixel.a == 0);
		}

		foreach (AntiTankMineNetwork affector in affectors2)
		{
			if (affector == null)
				continue;

			if (affector.transform == null)
				continue;

			Color pixel = GetPixel(affector.transform.position);
			affector.SetVisible(pixel.a == 0);
		}
	}

	Color GetPixel(Vector3 pos)
	{
		var w = (int)(pos.x * density);
		var h = (int)(pos.z * density);

		// Positions off the texture are treated as hidden.
		if (w < 0 || h < 0 || w >= texture.width || h >= texture.height)
			return HiddenColor;

		return texture.GetPixel(w, h);
	}

	public static void AddRevealer(Transform transform, float radius)
	{
		if (instance == null)
			return;

		// A transform already registered only gets its radius updated, so each transform appears
		// once.
		foreach (Revealer existing in instance.revealers)
		{
			if (existing.transform == transform)
			{
				existing.radius = radius;
				return;
			}
		}

		var list = instance.revealers.ToList();

		Revealer revealer = new Revealer();
		revealer.transform = transform;
		revealer.radius = radius;
		list.Add(revealer);

		instance.revealers = list.ToArray();
	}

	public static void RemoveRevealer(Transform transform)
	{
		if (instance == null)
			return;

		// Removing during the foreach is harmless only because the method returns right after,
		// before the enumerator advances.
		var list = instance.revealers.ToList();
		foreach (Revealer existing in list)
		{
			if (existing.transform == transform)
			{
				list.Remove(existing);
				instance.revealers = list.ToArray();
				return;
			}
		}
	}

	/// <summary>
	/// Does nothing for a transform that was never added.
	/// </summary>
	public static void UpdateRevealer(Transform transform, float radius)
	{
		if (instance == null)
			return;

		foreach (Revealer existing in instance.revealers)
		{
			if (existing.transform == transform)
			{
				existing.radius = radius;
				return;
			}
		}
	}

	public static void AddAffector(UnitTower target)
	{
		if (instance == null)
			return;

		var list = instance.affectors.ToList();

		if (list.Contains(target))
			return;

		list.Add(target);

		instance.affectors = list.ToArray();
	}

	public static void RemoveAffector(UnitTower target)
	{
		if (instance == null)
			return;

		var list = instance.affectors.ToList();

		if (!list.Contains(target))
			return;

		// The unit is shown before it leaves fog control so it is not left stuck hidden.
		target.SetVisible(true);
		list.Remove(target);

		instance.affectors = list.ToArray();
	}

	public static void AddAffector(AntiTankMineNetwork target)
	{
		if (instance == null)
			return;

		var list = instance.affectors2.ToList();

		if (list.Contains(target))
			return;

		list.Add(target);

		instance.affectors2 = list.ToArray();
	}

	public static void RemoveAffector(AntiTankMineNetwork target)
	{
		if (instance == null)
			return;

		var list = instance.affectors2.ToList();

		if (!list.Contains(target))
			return;

		// Same reason as for towers: shown before it is no longer managed.
		target.SetVisible(true);
		list.Remove(target);

		instance.affectors2 = list.ToArray();
	}

	public static Revealer[] GetRevealers()
	{
		// Throws NullReferenceException if no FogOfWar has run Awake.
		return instance.revealers;
	}
}

public class Revealer
{
	public Transform transform;
	public float radius;
}

/// <summary>
/// Recursive shadowcasting over the obstacle grid that writes revealedColor into the texture for
/// every cell each revealer can see.
/// </summary>
class ShadowMap
{
	public struct SlopeDirection
	{
		public int deltaX, deltaY;
		public SlopeDirection(int dx, int dy)
		{
			deltaX = dx;
			deltaY = dy;
		}

		public static SlopeDirection LU = new SlopeDirection(-1, -1);
		public static SlopeDirection RU = new SlopeDirection(1, -1);
		public static SlopeDirection RD = new SlopeDirection(1, 1);
		public static SlopeDirection LD = new SlopeDirection(-1, 1);
	}

	int width, height;
	bool[,] obstacles;
	Texture2D texture;
	Color revealedColor;

	public ShadowMap(Texture2D texture, bool[,] obstacles, Color revealedColor)
	{
		width = obstacles.GetLength(0);
		height = obstacles.GetLength(1);
		this.obstacles = obstacles;
		this.texture = texture;
		this.revealedColor = revealedColor;
	}

	SlopeDirection[] diagonals = new SlopeDirection[]{
		SlopeDirection.LU,
		SlopeDirection.RU,
		SlopeDirection.RD,
		SlopeDirection.LD
	};

	/// <summary>
	/// Each revealer's position is converted to a grid cell, and its radius is scaled to cells by
	/// density.
	/// </summary>
	public void Calculate(Revealer[] revealers, float density)
	{
		foreach (Revealer r in revealers)
		{
			int startX = (int)(r.transform.position.x * density);
			int startY = (int)(r.transform.position.z * density);
			float radius = r.radius * density;

			texture.SetPixel(startX, startY, revealedColor);
			// 四隅から光を当てます。
			foreach (var d in diagonals)
			{
				// The two calls per diagonal swap which axis advances by row. Four diagonals times
				// two calls cover all eight octants.
				castLight(1, 1.0f, 0.0f, 0, d.deltaX, d.deltaY, 0, startX, startY, radius);
				castLight(1, 1.0f, 0.0f, d.deltaX, 0, 0, d.deltaY, startX, startY, radius);
			}
		}
	}

	/// <summary>
	/// Scans rows outward from row, keeping only cells between slope start and end. xx, xy, yx and
	/// yy map the octant's deltaX and deltaY onto grid offsets.
	/// </summary>
	void castLight(int row, float start, float end, int xx, int xy, int yx, int yy, int startX, int startY, float radius)
	{
		float newStart = 0;
		// An empty slope range has nothing to scan.
		if (start < end) { return; }
		float radius_squared = radius * radius;
		bool blocked = false;
		// Stops at the radius, or after a row that ended on a wall. The recursive call has already
		// covered the open part beyond it.
		for (int distance = row; distance <= radius && !blocked; distance++)
		{
			int deltaY = -distance;
			for (int deltaX = -distance; deltaX <= 0; deltaX++)
			{
				int currentX = startX + deltaX * xx + deltaY * xy;
				int currentY = startY + deltaX * yx + deltaY * yy;
				// The cell's edge slopes. For example, at distance 1 with deltaX −1, leftSlope =
				// −1.5/−0.5 = 3 and rightSlope = −0.5/−1.5 ≈ 0.33.
				float leftSlope = (deltaX - 0.5f) / (deltaY + 0.5f);
				float rightSlope = (deltaX + 0.5f) / (deltaY - 0.5f);


				// Cells off the grid or still before the scanned range are skipped. A cell
				// entirely past end finishes the row.
				if (!(currentX >= 0 && currentY >= 0 && currentX < width && currentY < height)
					|| start < rightSlope)
				{
					continue;
				}
				else if (end > leftSlope)
				{
					break;
				}

				//check if it's within the lightable area and light if needed
				if (deltaX * deltaX + deltaY * deltaY <= radius_squared)
				{
					texture.SetPixel(currentX, currentY, revealedColor);
				}

				if (blocked)
				{ //previous cell was a blocking one
					// Inside a run of walls, newStart moves to each wall's right edge. The first
					// open cell narrows start to it.
					if (obstacles[currentX, currentY])
					{//hit a wall
						newStart = rightSlope;
						continue;
					}
					else
					{
						blocked = false;
						start = newStart;
					}
				}
				else
				{
					// Walls on the final row start no recursion. Otherwise the next rows are
					// scanned up to this wall's left edge, and this row continues looking for the
					// end of the wall.
					if (obstacles[currentX, currentY] && distance < radius)
					{//hit a wall within sight line
						blocked = true;
						castLight(distance + 1, start, leftSlope, xx, xy, yx, yy, startX, startY, radius);
						newStart = rightSlope;
					}
				}
			}
		}
	}
}
