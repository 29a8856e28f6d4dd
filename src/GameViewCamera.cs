using CommonTypes;
using Match3;
using UnityEngine;

/// <summary>
/// The orthographic camera that draws the board. Its size is set so that the board's visible
/// cells (8 tiles plus the edge padding) take the given share of the screen height or width, and
/// is worked out again when the screen size changes; the board view re-centres itself when told
/// that the size was refreshed. It also turns screen positions into board cells.
/// </summary>
[RequireComponent(typeof(Camera))]
public class GameViewCamera : SingletonBehaviour<GameViewCamera>
{
	public enum SizeType
	{
		PERCENTAGE_OF_SCREEN_HEIGHT,
		PERCENTAGE_OF_SCREEN_WIDTH
	}

	private const int VISIBLE_TILES = 8;

	private SizeType _sizeType = SizeType.PERCENTAGE_OF_SCREEN_HEIGHT;
	private float _percentage = 0.8f;
	private bool _sizeHasBeenRefreshed;
	private int _screenWidth;
	private int _screenHeight;

	protected override void Awake()
	{
		base.Awake();
		camera.orthographic = true;
		RefreshSize();
	}

	public void SetupSize(SizeType sizeType, float percentage)
	{
		_sizeType = sizeType;
		_percentage = percentage > 0f ? percentage : 1f;
		RefreshSize();
	}

	/// <summary>
	/// True once after each size change.
	/// </summary>
	public bool GetAndResetSizeHasBeenRefreshed()
	{
		bool refreshed = _sizeHasBeenRefreshed;
		_sizeHasBeenRefreshed = false;
		return refreshed;
	}

	/// <summary>
	/// The board cell under a screen position, through the current game's board view; (-1, -1)
	/// when no board is shown.
	/// </summary>
	public Vector2Int GetModelPositionFromScreenPosition(Vector2 screenPosition)
	{
		Match3Controller controller = SingletonBehaviour<Match3Controller>.Instance;
		if (controller == null || controller.GameView == null || controller.GameView.BoardView == null)
		{
			return new Vector2Int(-1, -1);
		}
		return controller.GameView.BoardView.GetModelPositionFromScreenPosition(new Vector3(screenPosition.x, screenPosition.y, 0f));
	}

	private void Update()
	{
		if (Screen.width != _screenWidth || Screen.height != _screenHeight)
		{
			RefreshSize();
		}
	}

	private void RefreshSize()
	{
		_screenWidth = Screen.width;
		_screenHeight = Screen.height;

		float boardUnits = VISIBLE_TILES * Defines.TileWidth + 2f * Defines.BoardEdgePadding;
		if (_sizeType == SizeType.PERCENTAGE_OF_SCREEN_HEIGHT)
		{
			camera.orthographicSize = boardUnits / _percentage * 0.5f;
		}
		else
		{
			// The board is made a little narrower than the screen in portrait (see Defines).
			float aspect = camera.aspect > 0f ? camera.aspect : 1f;
			camera.orthographicSize = boardUnits * Defines.PORTRAIT_BOARD_WIDTH_MODIFIER / _percentage / aspect * 0.5f;
		}
		_sizeHasBeenRefreshed = true;
	}
}
