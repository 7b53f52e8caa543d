/*
 * Builds and animates an 8x8 puzzle board from a level dictionary whose "solution" holds one path
 * of grid indices per color, where index = y * 8 + x and each path's first entry is its start
 * block. DrawBoard clears the board, takes one pooled block per solution index, then zooms and
 * centers the board on the area the paths use. HandleHoverBlock gets the player's whole
 * clicked-index list each time and either lights the newly added block or trims the path back.
 * PlayManager.userTrackLog is shared state: lighting appends a BlockProperty, unlighting removes
 * it, and bridge colors and start-marker animations read its tail. Hint paths are drawn by a
 * coroutine under a separate transform and tracked per color until RemoveSolution clears them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DG.Tweening;

public class BoardDrawer : MonoBehaviour {

	/// <summary>
	/// Set in Awake only while still null, so the first BoardDrawer to wake keeps the slot.
	/// </summary>
	public static BoardDrawer Instance;
	private Effect eff;

	[SerializeField]
	public Transform blocksTrn;
	[SerializeField]
	public Transform boardTrn;
	[SerializeField]
	public Transform boardTrnScale;

	/// <summary>
	/// Blocks in draw order: color by color, each in path order. Entries are looked up by
	/// BlockProperty.index or by identity, and position 0 is the first color's start block.
	/// </summary>
	public List<GameObject> blocks = new List<GameObject>();

	/// <summary>
	/// Tiles are 1.25 units apart and index 0 sits at (-4.375, -4.375), so eight tiles span -4.375
	/// to 4.375 around the origin.
	/// </summary>
	public const float fixLength = 1.25f;
	public const float fixXStart = -4.375f;
	public const float fixYStart = -4.375f;
	public const int maxLength = 8;
	float zoomScale = 1f;

	public Material defaultMat;

	/// <summary>
	/// Copy of the last clicked list. Only its length is used, to tell a forward drag from a drag
	/// back.
	/// </summary>
	List<int> prevClickedIdxes = new List<int>();
	Color32 floorColor = new Color32( 211, 211, 211, 255 );
	/// <summary>
	/// Color of the path being drawn. It starts at -1 and is restored from the log when the path is
	/// trimmed.
	/// </summary>
	int currentColorIdx = -1;

	public enum DIR {
		FROM_LEFT,
		FROM_UP,
		FROM_RIGHT,
		FROM_DOWN,
		INVALID
	};

	/// <summary>
	/// Indices are row-major and y grows with index / 8, so +1 means the path came from the left
	/// and +8 from the row below. For example, 10 to 18 gives FROM_DOWN. A step across a row edge,
	/// such as 7 to 8, also reads as FROM_LEFT.
	/// </summary>
	private DIR GetDirection( int prevIdx, int currentIdx ) {
		switch( currentIdx - prevIdx ) {
			case 1:
				return DIR.FROM_LEFT;
			case -1:
				return DIR.FROM_RIGHT;
			case 8:
				return DIR.FROM_DOWN;
			case -8:
				return DIR.FROM_UP;
			default:
				return DIR.INVALID;
		}
	}

	void Awake() {
		if( Instance == null ) Instance = GetComponent<BoardDrawer>();	
		// Sixty-four items match one block per cell of the 8x8 grid.
		BMPool.WarmUpItem( "block", 64 );
	}

	void Start() {
		eff = Effect.Instance;
	}

	public void DrawBoard( Dictionary<string, object> level ) {
		// Pooled blocks must be returned and reset before DrawBlocks takes them again.
		ResetBoard();
		DrawBlocks( level );
		AdjustBoard( (byte[][])level[ "solution" ] );
	}

	public void ResetBoard() {
		RemoveAllBlocks();
		boardTrn.localPosition = Vector3.zero;
		boardTrn.localScale = Vector3.one;
		prevClickedIdxes.Clear();
		blocks.Clear();
		RemoveSolution();
	}

	void RemoveAllBlocks() {
		foreach( GameObject block in blocks ) {
			ResetBlock( block );
			RemoveBlock( block );
		}
		// ResetBlock already removes each block's property through DeactivateHoverBlock. Clearing
		// here also drops entries with no matching block.
		PlayManager.userTrackLog.Clear();
	}

	void ResetBlock( GameObject block ) {
		ResetStarAnim( block );
		DeactivateHoverBlock( block );
		DeactivateBridge( block );
		DeactivateSpecialBlock( block );
		DeactivateStartBlock( block );

		// Pooled blocks keep their old transforms, so the bump rotation is zeroed before reuse.
		var bump = FindInAllChildren( block, "bump" ).transform;
		bump.localRotation = Quaternion.Euler( 0, 0, 0 );
	}

	void RemoveBlock( GameObject block ) {
		BMPool.Abandon( block );
		// The recycler state is set to PREPARED after BMPool.Abandon, so the object can be handed
		// out again.
		block.GetComponent<BMRecycler>().State = RECYCLE_STATE.PREPARED;
	}

	/// <summary>
	/// Every solution index yields one block, and index 0 of each color path becomes that color's
	/// start. Special info is looked up by grid index and applied after the start setup.
	/// </summary>
	void DrawBlocks( Dictionary<string, object> level ) {
		byte[][] solution = (byte[][])level[ "solution" ];
		for( int colorIdx = 0; colorIdx < solution.Length; colorIdx++ ) {
			for( int blockIdx = 0; blockIdx < solution[ colorIdx ].Length; blockIdx++ ) {
				var specialInfo = GetSpecialBlockInfo( solution[ colorIdx ][ blockIdx ], level );
				var block = GetBlock( solution[ colorIdx][ blockIdx ], colorIdx, blockIdx == 0);
				if( blockIdx == 0 ) ActivateStartBlock( block, colorIdx ); // start block
				if( specialInfo != null ) ActivateSpecialBlock( block, specialInfo );
				blocks.Add( block );
			}
		}
	}

	/// <summary>
	/// Returns null on ordinary levels. Otherwise it returns the first special entry with this grid
	/// index, or null if none matches.
	/// </summary>
	Dictionary<string, object> GetSpecialBlockInfo( int blockIdx, Dictionary<string, object> level ) {
		if( (bool)level[ "isSpecialLevel" ] == false ) return null;

		var specialBlockArray = (List<Dictionary<string, object>>)level[ "specialBlocks" ];
		var specialInfo = specialBlockArray.FirstOrDefault( (x) => (int)x[ "blockIdx" ] == blockIdx );
		return specialInfo;
	}

	/// <summary>
	/// Every block starts as an uncolored floor (colorIdx -1) at z = -1, because CalcPosition is
	/// given a designedZ of 0.
	/// </summary>
	GameObject GetBlock( int blockIdx, int colorIdx, bool isStartBlock ) {
		GameObject block = BMPool.GetItem( "block", blocksTrn );
		block.transform.localPosition = CalcPosition( blockIdx, 0f );
		block.transform.localScale = new Vector3( 1.05f, 1.05f, 1f );
		BlockProperty blockProperty = block.GetComponent<BlockProperty>();
		blockProperty.index = blockIdx;
		blockProperty.type = "floor";
		blockProperty.colorIdx = -1;

		return block;
	}

	void ActivateStartBlock( GameObject block, int colorIdx ) {
		BlockProperty blockProperty = block.GetComponent<BlockProperty>();
		blockProperty.type = "start";
		blockProperty.colorIdx = colorIdx;
		FindInAllChildren( block, "x" ).SetActive( true );

		// The start tile's floor takes its path color; DeactivateStartBlock restores the grey
		// floorColor.
		FindInAllChildren( block, "floor" ).GetComponent<tk2dSprite>().color = PlayManager.colorSet[colorIdx] ;
	}

	void DeactivateStartBlock( GameObject block ) {
		BlockProperty blockProperty = block.GetComponent<BlockProperty>();
		blockProperty.type = "floor";
		FindInAllChildren( block, "x" ).SetActive( false );
		FindInAllChildren( block, "floor" ).GetComponent<tk2dSprite>().color = floorColor;
		FindInAllChildren( block, "x" ).GetComponent<Animator>().ResetTrigger( "x" );
		FindInAllChildren( block, "x" ).GetComponent<Animator>().ResetTrigger( "+" );
		// Undoes the marker state a pooled block may carry: hidden, triggers cleared, and rotation
		// back to -45 degrees.
		FindInAllChildren( block, "x" ).transform.localRotation = Quaternion.Euler( new Vector3( 0, 0, -45f ) );
	}

	void ActivateSpecialBlock( GameObject block, Dictionary<string, object> specialInfo) {
		BlockProperty blockProperty = block.GetComponent<BlockProperty>();
		blockProperty.type = "star";
		FindInAllChildren( block, "specialstar" ).SetActive( true );
		FindInAllChildren( block, "star" ).GetComponent<tk2dSprite>().color = PlayManager.colorSet[(int)specialInfo[ "colorIdx" ]];
		// starColorIdx is kept so that DeactivateHoverBlock can restore the star tint after
		// hovering turns it white.
		blockProperty.starColorIdx = (int)specialInfo["colorIdx"];
		FindInAllChildren( block, "starframe" ).GetComponent<tk2dSprite>().color = PlayManager.colorSet[(int)specialInfo[ "colorIdx"]];
	}

	void DeactivateSpecialBlock( GameObject block ) {
		BlockProperty blockProperty = block.GetComponent<BlockProperty>();
		blockProperty.type = "floor";
		FindInAllChildren( block, "specialstar" ).SetActive( false );
		FindInAllChildren( block, "star" ).GetComponent<tk2dSprite>().color = Color.white;
	}

	/// <summary>
	/// Example: index 10 gives tile (2, 1), which maps to x = -4.375 + 2.5 = -1.875 and y = -4.375
	/// + 1.25 = -3.125. A designedZ of 0 means the default z of -1.
	/// </summary>
	public static Vector3 CalcPosition( int index, float designedZ = 0f ) {
		int tilesX = (int)IndexToVector( index ).x;
		int tilesY = (int)IndexToVector( index ).y;
		float xStart = fixXStart;
		float yStart = fixYStart;

		float x = xStart + ( fixLength * tilesX );
		float y = yStart + ( fixLength * tilesY );
		if (designedZ != 0f) return new Vector3( x, y, designedZ );

		float z = -1f;
		return new Vector3( x, y, z );
	}

	/// <summary>
	/// Example: 19 gives (3, 2, 0), because 19 % 8 = 3 and 19 / 8 = 2.
	/// </summary>
	public static Vector3 IndexToVector( int index ) {
		int xIdx = index % maxLength;
		int yIdx = index / maxLength;
		return new Vector3( xIdx, yIdx, 0 );
	}

	/// <summary>
	/// Finds the bounding box of every solution index. Min starts at 7 and max at 0 so the first
	/// index sets both. The scan stops at the first null or empty color path.
	/// </summary>
	private void AdjustBoard( byte[][] solution ) {
		int minX = 7, maxX = 0;
		int minY = 7, maxY = 0;

		for( int i = 0; i < solution.Length; i++ ) {
			if( solution[ i ] == null || solution[ i ].Length == 0 ) break;
			for( int j = 0; j < solution[ i ].Length; j ++ ) {
				int idx = solution[ i ][ j ];
				var xIdx = idx % maxLength;
				var yIdx = idx / maxLength;
				if( xIdx > maxX ) maxX = xIdx;
				if( xIdx < minX ) minX = xIdx;
				if( yIdx > maxY ) maxY = yIdx;
				if( yIdx < minY ) minY = yIdx;
			}
		}

		AdjustBoardScale( maxX, minX, maxY, minY );
		AdjustBoardPosition( maxX, minX, maxY, minY );
	}

	/// <summary>
	/// Moves the box center, (min + max) / 2, onto the grid center at 3.5, in tile units times
	/// 1.25. For example, min 0 and max 3 give (7 - 3) * 1.25 / 2 = 2.5.
	/// </summary>
	void AdjustBoardPosition( float maxX, float minX, float maxY, float minY ) {
		float adjustX = ( 7f - ( minX + maxX ) ) * fixLength / 2;
		float adjustY = ( 7f - ( minY + maxY ) ) * fixLength / 2;
		boardTrn.localPosition = new Vector3( adjustX, adjustY, 0f );
	}

	void AdjustBoardScale( int maxX, int minX, int maxY, int minY ) {
		float blockXCount = maxX - minX + 1;
		float blockYCount = maxY - minY + 1;
		// A wider-or-square box counts by its width; a taller box counts its height divided by
		// 1.2, so tall shapes zoom in more.
		float blockCount = blockXCount >= blockYCount ? blockXCount : blockYCount / 1.2f;
		// Six tiles fill the view at scale 1. For example, a width of 4 gives 1.5, clamped to
		// 1.35, while a width of 8 gives 0.75, raised to 1.
		zoomScale = 6f / blockCount;
		if( zoomScale > 1.35f ) zoomScale = 1.35f;
		if( zoomScale < 1f ) zoomScale = 1f;

		// A box exactly six wide and at most six tall gets a fixed 1.14 instead of the clamped
		// ratio.
		if( blockXCount == 6 && blockYCount <= 6 ) zoomScale = 1.14f; // 1.25 * 6 * 1.14 = 8.55. 4.375 * 2 + 8.55 = 17.55. 12.3 / 0.7 = 17.57

		// The final scale is 1.1 times the zoom, so a 1.35 zoom renders at 1.485.
		boardTrnScale.localScale = new Vector3( zoomScale * 1.1f, zoomScale * 1.1f, 1f );
	}

	public void HandleHoverBlock( List<int> clickedIdxes ) {

		// A shorter list means the player dragged back onto an earlier block. An equal or longer
		// list is treated as one new block at the tail.
		if( clickedIdxes.Count < prevClickedIdxes.Count ) {		// Remove current HOVER
			DeactivateHoverBlocks( clickedIdxes );
			BMSoundHelper.Play( "5_block_back_drag", false, 0.1f );
		}
		else {												// hover one block at a time
			GameObject blockToHover = GetBlockToHover( clickedIdxes );

			ActivateHoverBlock( blockToHover );
			if( clickedIdxes.Count > 1 )
				ActivateBridge( blockToHover, clickedIdxes );

			if( blockToHover.GetComponent<BlockProperty>().type.Equals( "star" ) )
				PlayStarAnim( blockToHover );
		}

		// A copy is stored so that later changes to the caller's list cannot change the length
		// comparison.
		prevClickedIdxes = new List<int>( clickedIdxes );
	}

	GameObject GetBlockToHover( List<int> clickedIdxes ) {
		// Returns null when no drawn block has the added index.
		int addedIdx = clickedIdxes[ clickedIdxes.Count - 1 ];	// get added number

		var blockToHover = blocks.FirstOrDefault( (x) => x.GetComponent<BlockProperty>().index == addedIdx );
		return blockToHover;
	}

	void ActivateHoverBlock( GameObject block ) {
		BlockProperty blockProperty = block.GetComponent<BlockProperty>();
		blockProperty.isClicked = true;
		FindInAllChildren( block, "hover" ).SetActive( true );
		FindInAllChildren( block, "StarCoinS" ).GetComponent<Animator>().speed = 2f;

		// Start blocks keep their own color; any other block inherits the color of the path being
		// drawn.
		int hoverColorIdx = GetHoverColorIdx( block );

		blockProperty.colorIdx = hoverColorIdx;
		eff.GainColor( "hover" + blockProperty.index, FindInAllChildren( block, "hover" ), PlayManager.colorSet[blockProperty.colorIdx], 0.2f );

		
		// The pang burst only appears when a start block is reached with a path already in the
		// log. The connect sound is skipped when PlayLogic reports that the path ends on a start
		// block.
		if( blockProperty.type.Equals( "start" ) ) {
			if( PlayManager.userTrackLog.Count > 0 ) {
				if( PlayLogic.Instance.EndWithStartBlock() ){
				}
				else BMSoundHelper.Play( "7_connect_effect", false, 0.6f );
				
				AdjustAnimTrn( block );
				FindInAllChildren( block, "pang" ).SetActive( true );
			}
		}
		else BMSoundHelper.Play( "4_block_tap_drag", false, 2f );

		// Runs before this block is appended, so the tail is the previous block. If that block is
		// a start, its marker switches to the "x" animation.
		if( PlayManager.userTrackLog.Count > 0 ) {
			BlockProperty prevBlockProperty = PlayManager.userTrackLog[ PlayManager.userTrackLog.Count - 1 ];
			if( prevBlockProperty.type.Equals( "start" ) ) {
				Animator anim = Scene.FindInChildren( blocks.FirstOrDefault( (x) => x.GetComponent<BlockProperty>() == prevBlockProperty ), "x" ).GetComponent<Animator>();
				anim.ResetTrigger( "+" );
				anim.SetTrigger( "x" );
			}
		}

		if( blockProperty.type.Equals( "star" ) )
		{
			BMSoundHelper.Play("14_pass_star", false, 0.6f);
			FindInAllChildren( block, "star" ).GetComponent<tk2dSprite>().color = Color.white;
		}
		
		
		currentColorIdx = hoverColorIdx;
		// Appended last, so the lookups above still see the previous tail.
		PlayManager.userTrackLog.Add( blockProperty );
	}

	void AdjustAnimTrn( GameObject block ) {
		var pangTrn = FindInAllChildren( block, "pang" ).transform;
		// Called before the current block joins the log, so this is the previous block. The pang
		// is turned and moved toward the side the path entered from.
		BlockProperty bp = PlayManager.userTrackLog.LastOrDefault(x => true );
		switch( GetDirection( bp.index, block.GetComponent<BlockProperty>().index ) ) {
			case DIR.FROM_LEFT:
				pangTrn.localEulerAngles = new Vector3( 0f, 0f, 90f );
				pangTrn.localPosition = new Vector3( -0.5f, 0, -3f );
				break;
			case DIR.FROM_RIGHT:
				pangTrn.localEulerAngles = new Vector3( 0f, 0f, 90f );
				pangTrn.localPosition = new Vector3( 0.5f, 0, -3f );
				break;
			case DIR.FROM_UP:
				pangTrn.localEulerAngles = new Vector3( 0f, 0f, 0f );
				pangTrn.localPosition = new Vector3( 0f, 0.5f, -3f );
				break;
			case DIR.FROM_DOWN:
				pangTrn.localEulerAngles = new Vector3( 0f, 0f, 0f );
				pangTrn.localPosition = new Vector3( 0f, -0.5f, -3f );
				break;
		}
	}

	/// <summary>
	/// Any non-start block returns currentColorIdx, whatever its value.
	/// </summary>
	int GetHoverColorIdx( GameObject block ) {
		if( IsStartBlock( block ) ) return GetBlockColorIdx( block ); // Start block has its own color, directly used
		if( currentColorIdx != 0 ) return currentColorIdx;
		return 0;
	}

	/// <summary>
	/// Walks the log from its tail back to the entry for the last clicked index, undoing every
	/// later entry. The matched entry stays, and its color becomes current. Example: log 0, 1, 2, 3
	/// with clicks 0, 1 undoes 3 and then 2, and stops at 1. Going backward keeps i valid, because
	/// DeactivateHoverBlock removes entries from this same list.
	/// </summary>
	void DeactivateHoverBlocks( List<int> clickedIdxes ) {			// Calcel HOVER on the clicked-again-block.
		int clickedIdx = clickedIdxes[ clickedIdxes.Count - 1 ];
		List<BlockProperty> track = PlayManager.userTrackLog;
		for( int i = track.Count - 1; i >= 0; i-- ) {
			if( track[ i ].index == clickedIdx ) {
				currentColorIdx = track[ i ].colorIdx;
				break;
			}
			GameObject block = blocks.FirstOrDefault( (x) => x.GetComponent<BlockProperty>() == track[ i ] );
			DeactivateHoverBlock( block );
			DeactivateBridge( block );
			if( block.GetComponent<BlockProperty>().type.Equals( "star" ) )
				ResetStarAnim( block );
		}
	}

	void DeactivateHoverBlock( GameObject block ) {
		BlockProperty blockProperty = block.GetComponent<BlockProperty>();
		blockProperty.isClicked = false;
		FindInAllChildren( block, "hover" ).SetActive( false );

		// Assumes the block being removed is the tail. If the entry before it is a start, that
		// start's marker goes back to the "+" animation.
		if( PlayManager.userTrackLog.Count > 1 ) {
			BlockProperty prevBlockProperty = PlayManager.userTrackLog[ PlayManager.userTrackLog.Count - 2 ];
			if( prevBlockProperty.type.Equals( "start" ) ) {
				Animator anim = Scene.FindInChildren( blocks.FirstOrDefault( (x) => x.GetComponent<BlockProperty>() == prevBlockProperty ), "x" ).GetComponent<Animator>();
				anim.ResetTrigger( "x" );
				anim.SetTrigger( "+" );
			}
		}

		// Non-start blocks lose their color; start blocks keep the index set by
		// ActivateStartBlock.
		if( blockProperty.type.Equals( "start" ) == false ) blockProperty.colorIdx = -1; // Start block has no color after hover canceled

		if( blockProperty.type.Equals( "star" ) )
			FindInAllChildren( block, "star" ).GetComponent<tk2dSprite>().color = PlayManager.colorSet[blockProperty.starColorIdx];
		
		FindInAllChildren( block, "pang" ).SetActive( false );

		PlayManager.userTrackLog.Remove( blockProperty );
	}

	Color GetFloorColor( Color hoverColor ) {
		float floorColorRate = 0.7f;
		// Darkens each channel to 70%. Alpha stays at the Color default of 1.
		return new Color( hoverColor.r * floorColorRate, hoverColor.g * floorColorRate, hoverColor.b * floorColorRate );
	}

	/// <summary>
	/// Same mapping as GetDirection, applied to the last two clicked indices.
	/// </summary>
	DIR GetBridgeDirection( List<int> clickedIdxes ) {
		if( clickedIdxes.Count < 2 ) return DIR.INVALID;
		switch( clickedIdxes[ clickedIdxes.Count - 1 ] - clickedIdxes[ clickedIdxes.Count - 2 ] ) {
			case 1:
				return DIR.FROM_LEFT;
			case -1:
				return DIR.FROM_RIGHT;
			case -8:
				return DIR.FROM_UP;
			case 8:
				return DIR.FROM_DOWN;
			default:
				return DIR.INVALID;
		}
	}

	void PlayStarAnim( GameObject block ) {
		var starAnim = FindInAllChildren( block, "StarCoinS" );
		starAnim.GetComponent<Animator>().SetTrigger( "appear" );
	}

	void ResetStarAnim( GameObject block ) {
		var starAnim = FindInAllChildren( block, "StarCoinS" );
		// Rebind returns the star animator to its default state, so a later "appear" trigger
		// replays from the start.
		starAnim.GetComponent<Animator>().Rebind();
	}

	/// <summary>
	/// Must run after ActivateHoverBlock, because GetPrevBlockColor finds this block's entry in the
	/// log, and both colors rely on the colorIdx set there. The half named "first" takes this
	/// block's color and "second" the previous block's color.
	/// </summary>
	void ActivateBridge( GameObject block, List<int> clickedIdxes ) {
		DIR bridgeDirection = GetBridgeDirection( clickedIdxes );
		if( blocks.IndexOf( block ) == 0 ) return; // when start block, no bridge

		Color colorCurrent = GetBlockColor( block );
		Color colorPrev = GetPrevBlockColor( block );
		string tubeType = string.Empty;

		switch( bridgeDirection ) {
			case DIR.FROM_DOWN:
				tubeType = "bridgedown";
				break;
			case DIR.FROM_LEFT:
				tubeType = "bridgeleft";
				break;
			case DIR.FROM_RIGHT:
				tubeType = "bridgeright";
				break;
			case DIR.FROM_UP:
				tubeType = "bridgeup";
				break;
			case DIR.INVALID:
				return;
		}

		GameObject tube = FindInAllChildren( block, tubeType );
		tube.SetActive( true );

		Scene.FindInChildren( block, "first" ).GetComponent<Renderer>().material = defaultMat;
		Scene.FindInChildren( block, "second" ).GetComponent<Renderer>().material = defaultMat;

		eff.GainColor( "bridgeFirst" + block.GetComponent<BlockProperty>().index, Scene.FindInChildren( block, "first" ), colorCurrent, 0.15f );
		eff.GainColor( "bridgeSecond" + block.GetComponent<BlockProperty>().index, Scene.FindInChildren( block, "second" ), colorPrev, 0.15f );
	}

	void DeactivateBridge( GameObject block ) {
		// deactivate all
		var tubes = FindInAllChildren( block, "bridges" ).transform;
		// Hides every child under "bridges", whichever direction was shown.
		for( int i = 0; i < tubes.childCount; i++ )
			tubes.GetChild( i ).gameObject.SetActive( false );
	}

	Color GetBlockColor( GameObject block ) {
		return PlayManager.colorSet[block.GetComponent<BlockProperty>().colorIdx];
	}

	Color GetPrevBlockColor( GameObject block ) {
		// The entry just before this block's own entry in the log.
		BlockProperty bp = PlayManager.userTrackLog[ PlayManager.userTrackLog.IndexOf( block.GetComponent<BlockProperty>() ) - 1 ];
		return PlayManager.colorSet[ bp.colorIdx ];
	}

	public void DrawSolution( byte[][] solution, int hintColorIdx ) {
		StartCoroutine( CoDrawSolution( solution,  hintColorIdx) );
	}

	/// <summary>
	/// One flag per color, up to six. A color already drawn is skipped, so raising hintColorIdx
	/// adds only the new paths. RemoveSolution clears the flags.
	/// </summary>
	bool[] solveDrawed = new bool[ 6 ];
	/// <summary>
	/// Input buttons stay disabled while the hint animates. Each step waits 0.1s, places a bridge,
	/// waits 0.05s and places a block, with 0.25s between colors. A four-block path takes 3 steps,
	/// which is 0.45s plus 0.25s.
	/// </summary>
	IEnumerator CoDrawSolution( byte[][] solution, int hintColorIdx ) {
		PlaySceneInputHandler.Instance.DisableButton();
		for( int colorIdx = 0; colorIdx <= hintColorIdx; colorIdx++ ) {
			// Stops when hintColorIdx goes past the last color path.
			if( colorIdx == solution.Length ) break;
			if( solveDrawed[ colorIdx ] ) continue;
			solveDrawed[ colorIdx ] = true;
			int solveIdx = 1; // 0 (start block) skip
			while( solveIdx < solution[ colorIdx ].Length ) {
				yield return new WaitForSeconds( 0.1f );
				GetSolveBridge( solution[ colorIdx ], colorIdx, solveIdx );
				yield return new WaitForSeconds( 0.05f );
				GetSolveBlock( solution[ colorIdx ][ solveIdx ], colorIdx );
				solveIdx++;
			}
			yield return new WaitForSeconds( 0.25f );
		}
		PlaySceneInputHandler.Instance.EnableButton();
	}

	void GetSolveBridge(byte[] solution, int colorIdx, int solveIdx) {
		Transform bridge = BMPool.GetItem( "hintBridge", solutionTrn ).transform;
		int prevBlockIdx = solution[ solveIdx - 1 ];
		int currentBlockIdx = solution[ solveIdx ];
		bridge.localPosition = CalcPosition( currentBlockIdx, -3f );
		AdjustBridgeTransform( bridge, GetDirection( prevBlockIdx, currentBlockIdx ), colorIdx );
		SetHintObjColor( bridge, colorIdx );
	}

	void AdjustBridgeTransform( Transform bridge, DIR direction, int colorIdx ) {
		Vector3 bridgePos = bridge.localPosition;
		// Bridges sit at z = -5, in front of hint blocks at z = -3.
		bridgePos.z = -5;
		switch( direction ) {
			case DIR.FROM_LEFT:
				// An offset of 0.615, about half the 1.25 pitch, puts the bridge on the border
				// with the previous cell. INVALID leaves the position unchanged.
				bridgePos.x -= 0.615f;
				bridge.transform.localPosition = bridgePos;
				bridge.transform.localRotation = Quaternion.Euler( 0, 0, 0f );
				break;
			case DIR.FROM_RIGHT:
				bridgePos.x += 0.615f;
				bridge.transform.localPosition = bridgePos;
				bridge.transform.localRotation = Quaternion.Euler( 0, 0, 180f );
				break;
			case DIR.FROM_UP:
				bridgePos.y += 0.615f;
				bridge.transform.localPosition = bridgePos;
				bridge.transform.localRotation = Quaternion.Euler( 0, 0, -90f );
				break;
			case DIR.FROM_DOWN:
				bridgePos.y -= 0.615f;
				bridge.transform.localPosition = bridgePos;
				bridge.transform.localRotation = Quaternion.Euler( 0, 0, 90f );
				break;
		}

		bridge.transform.localScale = Vector3.one;
	}

	public void SetHintObjColor(Transform block, int colorIdx) {
		Color32 color = new Color32();
		color.r = PlayManager.colorSet[ colorIdx ].r;
		color.g = PlayManager.colorSet[ colorIdx ].g;
		color.b = PlayManager.colorSet[ colorIdx ].b;
		// An alpha of 75 out of 255 makes hint pieces translucent over the board.
		color.a = 75;
		block.GetComponent<tk2dSprite>().color = color;
	}

	void GetSolveBlock( int blockIdx, int colorIdx ) {
		Transform block = BMPool.GetItem( "hintBlock", solutionTrn).transform;
		block.localScale = Vector3.one;
		block.localPosition = CalcPosition( blockIdx, -3f );
		SetHintObjColor( block, colorIdx );
	}

	[SerializeField]
	Transform solutionTrn;
	/// <summary>
	/// Returns each hint child to the pool, marks it PREPARED, and resets the per-color drawn
	/// flags.
	/// </summary>
	public void RemoveSolution() {
		for( int i = 0; i < solutionTrn.childCount; i++ ) {
			BMPool.Abandon( solutionTrn.GetChild( i ).gameObject );
			solutionTrn.GetChild( i ).GetComponent<BMRecycler>().State = RECYCLE_STATE.PREPARED;
		}

		for( int i = 0; i < 6; i ++ ) {
			solveDrawed[ i ] = false;
		}
	}

	GameObject FindInAllChildren(GameObject go, string name) {
		// Includes inactive objects and the root itself, and returns the first name match in
		// GetComponentsInChildren order, or null.
		foreach( Transform trn in go.GetComponentsInChildren<Transform>(true) ) {
			if( trn.gameObject.name == name ) return trn.gameObject;
		}
		return null;
	}

	void ShowList( List<int> list ) {
		string output = string.Empty;
		// Debug helper that logs the list space-separated.
		for( int i = 0; i < list.Count; i++ ) {
			output += " " + list[ i ];
		}
		Debug.Log( output );
	}

	bool IsStartBlock( GameObject block ) {
		var blockProperty = block.GetComponent<BlockProperty>();
		return blockProperty.type.Equals( "start" );
	}

	int GetBlockColorIdx( GameObject block ) {
		var blockProperty = block.GetComponent<BlockProperty>();
		return blockProperty.colorIdx;
	}
}
