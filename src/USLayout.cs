/*
 * Creates the thirteen card containers and places them on the table plane for the current screen.
 * Initialize builds the stack, the waste, four foundations and seven tableau piles, then Layout
 * picks a portrait grid, or a wider landscape arrangement when landscape is forced or the screen
 * is landscape. Once initialised, Update polls the screen each frame and reruns Layout on any size
 * or orientation change, raising ScreenOrientationChanged first so the containers restack their
 * cards. Both layouts raise LayoutChanged only when they reposition.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class USLayout : USCameraAware
{
	private static USLayout _instance;

	public float z;
	public float padding;

	bool initialized = false;

	public List<USDynamicContainer> tableau = new List<USDynamicContainer> ();
	public List<USDynamicContainer> foundations = new List<USDynamicContainer> ();
	public List<USDynamicContainer> allContainers = new List<USDynamicContainer> ();
	public GameObject uiPortrait, uiLandscape;

	public GameObject sceneRoot;

	public USDynamicContainer dynamicContainerPrefab;



	/// <summary>
	/// Portrait grid size; landscape uses cols + 4 columns.
	/// </summary>
	int rows = 8, cols = 7;
	public float cellWidth;
	public float cellHeight;
	public float cardWidth;
	public float cardHeight;
	public float tableauSpacing;


	public static USLayout instance {
		get {
			if (!_instance) {
				_instance = FindObjectOfType (typeof(USLayout)) as USLayout;

				if (!_instance) {
					Debug.LogError ("There needs to be one active USLayout script on a GameObject in your scene.");
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Every container goes into allContainers; its tag, which decides its role, is set here after
	/// Instantiate.
	/// </summary>
	USDynamicContainer CreateContainer (string name, string tag)
	{
		USDynamicContainer dc = Instantiate (dynamicContainerPrefab);
		dc.transform.parent = sceneRoot.transform;
		dc.name = name;
		dc.tag = tag;

		allContainers.Add (dc);
		return dc;
	}

	public USDynamicContainer stack;
	public USDynamicContainer waste;
	public USDynamicContainer hearts;
	public USDynamicContainer spades;
	public USDynamicContainer diamonds;
	public USDynamicContainer clubs;

	public float lastWidth, lastHeight;
	public static float sidePadding;

	public int screenWidth;
	public int screenHeight;
	public ScreenOrientation orientation;



	/// <summary>
	/// Records the screen state that Update compares against, including orientation, which
	/// Initialize does not record.
	/// </summary>
	public void Init ()
	{
		screenWidth = Screen.width;
		screenHeight = Screen.height;
		orientation = Screen.orientation;
		Initialize ();
	}

	void Update ()
	{
		if (!initialized)
			return;

		// Any size change reruns Layout; only an orientation change also raises
		// ScreenOrientationChanged, before the layout runs.
		if (orientation != Screen.orientation || screenWidth != Screen.width || screenHeight != Screen.height) {
			Debug.Log ("Res changed, performing layout " + Screen.orientation);
			screenWidth = Screen.width;
			screenHeight = Screen.height;

			if (orientation != Screen.orientation) {
				orientation = Screen.orientation;
				USEventManager.TriggerEvent ("ScreenOrientationChanged");
			}

						
			Layout ();
		}
	}

	public void Initialize ()
	{
		// Containers are created in this order, and tableau[col] is pile col, which both layouts
		// rely on.
		stack = CreateContainer ("Stack", "Stack");
		waste = CreateContainer ("Waste", "Waste");

		hearts = CreateContainer ("Hearts", "Foundation");
		foundations.Add (hearts);
		spades = CreateContainer ("Spades", "Foundation");
		foundations.Add (spades);
		diamonds = CreateContainer ("Diamonds", "Foundation");
		foundations.Add (diamonds);
		clubs = CreateContainer ("Clubs", "Foundation");
		foundations.Add (clubs);

		for (int col = 0; col < cols; col++) {
			USDynamicContainer dc = CreateContainer ("Pile " + col, "Tableau");
			tableau.Add (dc);
		}

		screenWidth = Screen.width;
		screenHeight = Screen.height;
		initialized = true;

		Layout ();
	}

	public void Layout ()
	{
			
		
		if (USData.instance.ForceLandscape || 
			Screen.orientation == ScreenOrientation.Landscape ||
			Screen.orientation == ScreenOrientation.LandscapeRight)
			{
				LandscapeLayout ();
				return;
			}

		uiPortrait.SetActive(true);
		uiLandscape.SetActive(false);		

		// The plane is sampled at distance 10 - padding from the camera; x spans the width and z
		// the depth, so height is measured along z.
		float wz = 10f - padding;

		bottomLeft = cam.ScreenToWorldPoint (new Vector3 (0, 0, wz));
		topRight = cam.ScreenToWorldPoint (new Vector3 (cam.pixelWidth, cam.pixelHeight, wz));
		
		// adjusting topright z value to account for the 30degree orientation
		topRight = new Vector3 (topRight.x, topRight.y, topRight.z - 0.3f);



		float width = topRight.x - bottomLeft.x;
		float height = topRight.z - bottomLeft.z;



		// lastWidth and lastHeight are shared with LandscapeLayout; an unchanged size returns
		// early, moving nothing and raising no LayoutChanged.
		if (lastWidth == width && lastHeight == height) {
			return;
		} else {
			lastWidth = width;
			lastHeight = height;
		}

		cellWidth = width / cols;
		cellHeight = height / rows;

		// The card fills the tighter side of a 7 x 8 grid cell: width 7 and height 16 give 1 x 2
		// cells, so cardWidth is 1 and cardHeight is CARD_ASPECT_RATIO.
		if (cellWidth > cellHeight) {
			cardHeight = cellHeight;
			cardWidth = cardHeight / USConstants.CARD_ASPECT_RATIO;			
		} else {
			cardWidth = cellWidth;
			cardHeight = cardWidth * USConstants.CARD_ASPECT_RATIO;			
		}

		// Leftover width; half of it on each side centres the seven columns.
		sidePadding = (width - (cardWidth * cols));

		for (int col = 0; col < cols; col++) {

				// Top row: stack, waste, a gap at column 2, then the four foundations in columns 3
				// to 6.
				if (col == 2) {
					continue;
				}
				float xpos = cardWidth / 2f + bottomLeft.x + (col * cardWidth) + sidePadding / 2f;
				float zpos = topRight.z - cardHeight / 2f;

				USDynamicContainer thisDC = null;

				switch(col){
					case 0:
					thisDC = stack;
					break;
					case 1:
					thisDC = waste;
					break;

					case 3:
						thisDC = hearts;
						break;
					case 4:
						thisDC = spades;
						break;
					case 5:
						thisDC = diamonds;
						break;
					case 6:
						thisDC = clubs;
						break;

				}
				thisDC.transform.position = new Vector3 (xpos, USConstants.CARD_THICKNESS, zpos);
		}



		// Spreads the height left under the top row over 13 steps.
		float tabheight = height - cardHeight;
		tableauSpacing = tabheight / 13f;

		for (int col = 0; col < cols; col++) {
			float xpos = cardWidth / 2f + bottomLeft.x + (col * cardWidth) + sidePadding / 2f;

			// The tableau row sits one card height below the top row.
			float zpos2 = topRight.z - (cardHeight * 3f / 2f);

			USDynamicContainer dc = tableau [col];

			dc.transform.position = new Vector3 (xpos, USConstants.CARD_THICKNESS, zpos2);
		}

		USEventManager.TriggerEvent("LayoutChanged");

	}

	void LandscapeLayout ()
	{

		uiPortrait.SetActive(false);
		uiLandscape.SetActive(true);

		Debug.Log ("Performing landscape layout");

		float wz = 10f - padding;

		bottomLeft = cam.ScreenToWorldPoint (new Vector3 (0, 0, wz));
		topRight = cam.ScreenToWorldPoint (new Vector3 (cam.pixelWidth, cam.pixelHeight, wz));
		topRight = new Vector3 (topRight.x, topRight.y, topRight.z - 1f);

		Debug.Log ("BottomLeft " + bottomLeft + " ,TopRight=" + topRight);

		float width = topRight.x - bottomLeft.x;
		float height = topRight.z - bottomLeft.z;

		if (lastWidth == width && lastHeight == height) {
			return;
		} else {
			lastWidth = width;
			lastHeight = height;
		}

		// The width is split into 11 card widths: a width of 11 gives cardWidth 1 and sidePadding
		// 0.
		cellWidth = width / (cols + 4);
		cellHeight = height / rows;

		cardWidth = cellWidth;
		cardHeight = cardWidth * USConstants.CARD_ASPECT_RATIO;
		// The landscape's own leftover width; the portrait one would shift stack, waste and
		// foundations away from the piles.
		sidePadding = (width - (cardWidth * (cols + 4)));

		// Pile col goes on the top edge at x = left + (col + 2) card widths: with cardWidth 1,
		// pile 0 is at 2 and pile 6 at 8.
		for (int col = 0; col < cols; col++) {
			float xpos = bottomLeft.x + (col + 2) * cardWidth;

			float zpos2 = topRight.z;

			USDynamicContainer dc = tableau [col];


			dc.transform.position = new Vector3 (xpos, USConstants.CARD_THICKNESS, zpos2);


		}

		// Left column, top down: the stack on the top edge, the waste one card height lower;
		// column 2 is skipped as in portrait.
		for (int col = 0; col < cols; col++) {

			if (col == 2) {
				continue;
			}
			float xpos = cardWidth / 2.0f + bottomLeft.x + sidePadding / 2f;
			float zpos = topRight.z - (col * cardHeight);

			USDynamicContainer thisDC = null;

			switch (col) {
			case 0:
				thisDC = stack;
				break;
			case 1:
				thisDC = waste;
				break;
			case 3:
				thisDC = hearts;
					
				// Foundations move 9 card widths right and 3 card heights up, so hearts lands on
				// the top edge and spades, diamonds and clubs each follow one card height lower.
				xpos = xpos + cardWidth * 2 + cols * cardWidth;
				zpos = zpos + cardHeight*3;
					

				break;
			case 4:
				thisDC = spades;
				xpos = xpos + cardWidth * 2 + cols * cardWidth;
				zpos = zpos + cardHeight*3;
				break;
			case 5:
				thisDC = diamonds;
				xpos = xpos + cardWidth * 2 + cols * cardWidth;
				zpos = zpos + cardHeight*3;
				break;
			case 6:
				thisDC = clubs;
				xpos = xpos + cardWidth * 2 + cols * cardWidth;
				zpos = zpos + cardHeight*3;
				break;
			}
			thisDC.transform.position = new Vector3 (xpos, USConstants.CARD_THICKNESS, zpos);


		}



		USEventManager.TriggerEvent("LayoutChanged");
	}
}
