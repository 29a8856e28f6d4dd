using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Data associated with a single stage of a tutorial.
/// Any parameters not contained within a particular tutorial stage will be defaulted and are not used.
/// </summary>
public class TutorialStageData
{
	/// <summary>
	/// Identifier for the type of stage this is
	/// </summary>
	private TutorialStageType stageType;
	/// <summary>
	/// The enum's zero value UNKNOWN is used when the key is absent, not INVALID_TYPE.
	/// </summary>
	public TutorialStageType StageType
	{
		get { return stageType; }
		set { stageType = value; }
	}

	/// <summary>
	/// Identifies the type of event that will cause the tutorial to go to the next stage
	/// </summary>
	private TutorialStageEndTrigger stageEndTrigger;
	/// <summary>
	/// The enum's zero value UNKNOWN is used when the key is absent, not INVALID_TRIGGER.
	/// </summary>
	public TutorialStageEndTrigger StageEndTrigger
	{
		get { return stageEndTrigger; }
		set { stageEndTrigger = value; }
	}

	/// <summary>
	/// Identifies the popup image to be used in the stage
	/// </summary>
	private Character speaker = Character.INVALID_CHARACTER;
	public Character Speaker
	{
		get { return speaker; }
		set { speaker = value; }
	}

	/// <summary>
	/// Identifies whether the character will be facing leftward or rightward
	/// </summary>
	CharacterDirection speakerDirection;
	/// <summary>
	/// Defaults to RIGHT, the zero value, when the key is absent.
	/// </summary>
	public CharacterDirection SpeakerDirection
	{
		get { return speakerDirection; }
		set { speakerDirection = value; }
	}

	/// <summary>
	/// The position of the tutorial speaker's portrait on screen
	/// </summary>
	private ScreenPosition position = ScreenPosition.INVALID_POSITION;
	public ScreenPosition Position
	{
		get { return position; }
		set { position = value; }
	}
	
	/// <summary>
	/// Locaization key for the text to be used
	/// </summary>
	public string TextKey
	{
		get;
		set;
	}

	/// <summary>
	/// The (x, y) coordinates of the tile that should be highlighted
	/// </summary>
	private List<int> anchorTile = new List<int>() { -1, -1 };
	/// <summary>
	/// Expected as an x,y pair. { -1, -1 } means no tile.
	/// </summary>
	public List<int> AnchorTile
	{
		get { return anchorTile; }
		set { anchorTile = value; }
	}
	
	/// <summary>
	/// The UI element type to anchor the hand pointer to
	/// </summary>
	private UIElementType anchorElement = UIElementType.INVALID_ELEMENT;
	public UIElementType AnchorElement
	{
		get { return anchorElement; }
		set { anchorElement = value; }
	}

	/// <summary>
	/// The distance from the anchor object that the hand pointer appears
	/// </summary>
	public float AnchorSpacing
	{
		get;
		set;
	}

	/// <summary>
	/// The distance from the anchor object that the hand pointer appears on Mobile
	/// </summary>
	public float AnchorPortraitSpacing
	{
		get;
		set;
	}

	/// <summary>
	/// Specifies which camera to convert the anchor coordinates to screen coordinates.
	/// </summary>
	private ConversionCamera anchorCamera = ConversionCamera.INVALID_CAMERA;
	public ConversionCamera AnchorCamera
	{
		get { return anchorCamera; }
		set { anchorCamera = value; }
	}

	/// <summary>
	/// Direction to point the hand relative to the anchor if the anchor is a game object.
	/// </summary>
	private FloatingOverride anchorPortraitOverride = FloatingOverride.INVALID_OVERRIDE;
	public FloatingOverride AnchorPortraitOverride
	{
		get { return anchorPortraitOverride; }
		set { anchorPortraitOverride = value; }
	}

	/// <summary>
	/// Direction to point the hand relative to the anchor on landscape devices if the anchor is a game object.
	/// </summary>
	private FloatingOverride snchorLandscapeOverride = FloatingOverride.INVALID_OVERRIDE;
	/// <summary>
	/// The backing field is snchorLandscapeOverride, and it is read by the constructor through this
	/// property.
	/// </summary>
	public FloatingOverride AnchorLandscapeOverride
	{
		get { return snchorLandscapeOverride; }
		set { snchorLandscapeOverride = value; }
	}

	/// <summary>
	/// An X offset to apply to the highlight position
	/// </summary>
	public float AnchorPortraitOffsetX
	{
		get;
		set;
	}

	/// <summary>
	/// The Y counterpart of AnchorPortraitOffsetX.
	/// </summary>
	public float AnchorPortraitOffsetY
	{
		get;
		set;
	}

	/// <summary>
	/// The X offset used instead of the portrait offset on landscape devices.
	/// </summary>
	public float AnchorLandscapeOffsetX
	{
		get;
		set;
	}

	public float AnchorLandscapeOffsetY
	{
		get;
		set;
	}

	/// <summary>
	/// Defaults to false, so the hand prompt is shown unless the data sets it.
	/// </summary>
	public bool HideHandPrompt
	{
		get;
		set;
	}
	
	/// <summary>
	/// Set to true to automatically fade out this tutorial stage when stageEndTrigger is triggered,
	/// determines whether to use the next stage's settings or the current settings' when triggered
	/// </summary>
	private bool fadeOutToNextStage = true;
	public bool FadeOutToNextStage
	{
		get { return fadeOutToNextStage; }
		set { fadeOutToNextStage = value; }
	}

	/// <summary>
	/// List of tiles that should be highlighted (x,y) (x,y)...
	/// </summary>
	private List<int> highlitTiles = new List<int>();
	public List<int> HighlitTiles
	{
		get { return highlitTiles; }
		set { highlitTiles = value; }
	}

	/// <summary>
	/// List of UI elements that should be highlighted, relative to the gameobject specified to follow.
	/// Note: for use in in-game buttons
	/// </summary>
	private List<UIElementType> highlitUIElements = new List<UIElementType>();
	public List<UIElementType> HighlitUIElements
	{
		get { return highlitUIElements; }
		set { highlitUIElements = value; }
	}

	/// <summary>
	/// List of swaps to be animated (x1,y1,x2,y2) (x1,y1,x2,y2)...
	/// </summary>
	private List<int> swapTiles = new List<int>();
	public List<int> SwapTiles
	{
		get { return swapTiles; }
		set { swapTiles = value; }
	}

	/// <summary>
	/// Type of boost to unlock for use by the user
	/// </summary>
	private Match3.BoostType boostToUnlock;
	/// <summary>
	/// Defaults to the enum's zero value, which ToString treats as no boost.
	/// </summary>
	public Match3.BoostType BoostToUnlock
	{
		get { return boostToUnlock; }
		set { boostToUnlock = value; }
	}

	/// <summary>
	/// Rotation of the pointer
	/// </summary>
	public float PointerRotation
	{
		get;
		set;
	}

	/// <summary>
	/// Number of boosts to be awarded to player upon starting this stage
	/// </summary>
	public int NumBoostsAwarded
	{	
		// Used together with BoostToUnlock. ToString shows it only when a boost is set.
		get;
		set;
	}
	
	/// <summary>
	/// Number of soft currency to be awarded to player upon starting this stage
	/// </summary>
	public int SoftCurrencyAwarded
	{	
		get;
		set;
	}
	
	/// <summary>
	/// Number of hard currency to be awarded to player upon starting this stage
	/// </summary>
	public int HardCurrencyAwarded
	{	
		get;
		set;
	}

	/// <summary>
	/// A delay to add before the move starts
	/// </summary>
	public float DelayBeforeShowing
	{
		get;
		set;
	}

	/// <summary>
	/// The amount of padding to add to the arrow around the game object
	/// </summary>
	public float HighlightPaddingX
	{
		get;
		set;
	}

	/// <summary>
	/// The Y counterpart of HighlightPaddingX.
	/// </summary>
	public float HighlightPaddingY
	{
		get;
		set;
	}

	/// <summary>
	/// The amount of x offset to add to the highlight
	/// </summary>
	public float HighlightOffsetX
	{
		get;
		set;
	}

	/// <summary>
	/// The Y counterpart of HighlightOffsetX.
	/// </summary>
	public float HighlightOffsetY
	{
		get;
		set;
	}

	/// <summary>
	/// Leaves every field at its initializer default.
	/// </summary>
	public TutorialStageData()
	{
	}

	/// <summary>
	/// Constructor to create a stage based on data passed along
	/// </summary>
	public TutorialStageData(Dictionary<string, object> data)
	{
		// Note: InspectorConversion.Convert has as its second parameter the type that the data being returned will be inspected as.  When
		// types such as Enum types have their type passed in, it defaults on the integer value rather than the Enum type.
		
		if (data.ContainsKey("StageType"))
		{
			// Each key is read only when present, so a missing key keeps the field initializer's
			// value. That value is an INVALID_* member for several enums, { -1, -1 } for
			// AnchorTile, empty lists for the other lists, true for FadeOutToNextStage, and zero
			// or null for the rest. Enum values come back from Convert as boxed ints, so they are
			// unboxed to int before casting to the enum. A direct enum unbox of a boxed int would
			// throw InvalidCastException. A null data argument throws at the first ContainsKey.
			StageType = (TutorialStageType) (int) InspectorConversion.Convert(data["StageType"], typeof(TutorialStageType));
		}
		if (data.ContainsKey("StageEndTrigger"))
		{
			StageEndTrigger = (TutorialStageEndTrigger) (int) InspectorConversion.Convert(data["StageEndTrigger"], typeof(TutorialStageEndTrigger));
		}
		if (data.ContainsKey("Speaker"))
		{
			Speaker = (Character) (int) InspectorConversion.Convert(data["Speaker"], typeof(Character));
		}
		if (data.ContainsKey("SpeakerDirection"))
		{
			SpeakerDirection = (CharacterDirection) (int) InspectorConversion.Convert(data["SpeakerDirection"], typeof(CharacterDirection));
		}
		if(data.ContainsKey("AnchorTile"))
		{
			// The converted list replaces the default { -1, -1 } outright. It is not checked for
			// null or for holding exactly two entries.
			AnchorTile = (List<int>) InspectorConversion.Convert(data["AnchorTile"], typeof(List<int>));
		}
		if (data.ContainsKey("AnchorElement"))
		{
			AnchorElement = (UIElementType) (int) InspectorConversion.Convert(data["AnchorElement"], typeof(UIElementType));
		}
		if(data.ContainsKey("AnchorSpacing"))
		{
			AnchorSpacing = (float) InspectorConversion.Convert(data["AnchorSpacing"], typeof(float));
		}
		if (data.ContainsKey("AnchorPortraitSpacing"))
		{
			AnchorPortraitSpacing = (float) InspectorConversion.Convert(data["AnchorPortraitSpacing"], typeof(float));
		}
		if(data.ContainsKey("AnchorCamera"))
		{
			AnchorCamera = (ConversionCamera) (int) InspectorConversion.Convert(data["AnchorCamera"], typeof(ConversionCamera));
		}
		if(data.ContainsKey("AnchorPortraitOverride"))
		{
			AnchorPortraitOverride = (FloatingOverride) (int) InspectorConversion.Convert(data["AnchorPortraitOverride"], typeof(FloatingOverride));
		}
		if(data.ContainsKey("AnchorLandscapeOverride"))
		{
			AnchorLandscapeOverride = (FloatingOverride) (int) InspectorConversion.Convert(data["AnchorLandscapeOverride"], typeof(FloatingOverride));
		}
		if (data.ContainsKey("Position"))
		{
			Position = (ScreenPosition) (int) InspectorConversion.Convert(data["Position"], typeof(ScreenPosition));
		}
		if (data.ContainsKey("AnchorPortraitOffsetX"))
		{
			AnchorPortraitOffsetX = (float) InspectorConversion.Convert(data["AnchorPortraitOffsetX"], typeof(float));
		}
		if (data.ContainsKey("AnchorPortraitOffsetY"))
		{
			AnchorPortraitOffsetY = (float) InspectorConversion.Convert(data["AnchorPortraitOffsetY"], typeof(float));
		}
		if (data.ContainsKey("AnchorLandscapeOffsetX"))
		{
			AnchorLandscapeOffsetX = (float) InspectorConversion.Convert(data["AnchorLandscapeOffsetX"], typeof(float));
		}
		if (data.ContainsKey("AnchorLandscapeOffsetY"))
		{
			AnchorLandscapeOffsetY = (float) InspectorConversion.Convert(data["AnchorLandscapeOffsetY"], typeof(float));
		}
		if (data.ContainsKey("HideHandPrompt"))
		{
			HideHandPrompt = (bool) InspectorConversion.Convert(data["HideHandPrompt"], typeof(bool));
		}
		if (data.ContainsKey("FadeOutToNextStage"))
		{
			// This only overrides the default of true when the key is present.
			FadeOutToNextStage = (bool) InspectorConversion.Convert(data["FadeOutToNextStage"], typeof(bool));
		}
		if (data.ContainsKey("TextKey"))
		{
			TextKey = (string) InspectorConversion.Convert(data["TextKey"],typeof(string));
		}
		if (data.ContainsKey("HighlitTiles"))
		{
			// The list is stored without checking its length. ToString only lists it when it holds
			// whole x,y pairs.
			HighlitTiles = (List<int>) InspectorConversion.Convert(data["HighlitTiles"], typeof(List<int>));
		}
		if (data.ContainsKey("HighlitUIElements"))
		{
			HighlitUIElements = (List<UIElementType>) InspectorConversion.Convert(data["HighlitUIElements"], typeof(List<UIElementType>));
		}
		if (data.ContainsKey("SwapTiles"))
		{
			// The list is stored without checking its length. ToString only lists it when it holds
			// whole groups of four.
			SwapTiles = (List<int>) InspectorConversion.Convert(data["SwapTiles"], typeof(List<int>));
		}
		if (data.ContainsKey("BoostToUnlock"))
		{
			BoostToUnlock = (Match3.BoostType) (int) InspectorConversion.Convert(data["BoostToUnlock"], typeof(Match3.BoostType));
		}
		if (data.ContainsKey("PointerRotation"))
		{
			PointerRotation = (float) InspectorConversion.Convert(data["PointerRotation"], typeof(float));
		}
		if (data.ContainsKey("NumBoostsAwarded"))
		{
			NumBoostsAwarded = (int) InspectorConversion.Convert(data["NumBoostsAwarded"], typeof(int));
		}
		if (data.ContainsKey("SoftCurrencyAwarded"))
		{
			SoftCurrencyAwarded = (int) InspectorConversion.Convert(data["SoftCurrencyAwarded"], typeof(int));
		}
		if (data.ContainsKey("HardCurrencyAwarded"))
		{
			HardCurrencyAwarded = (int) InspectorConversion.Convert(data["HardCurrencyAwarded"], typeof(int));
		}
		if (data.ContainsKey("DelayBeforeShowing"))
		{
			DelayBeforeShowing = (float) InspectorConversion.Convert(data["DelayBeforeShowing"], typeof(float));
		}
		if (data.ContainsKey("HighlightPaddingX"))
		{
			HighlightPaddingX = (float) InspectorConversion.Convert(data["HighlightPaddingX"], typeof(float));
		}
		if (data.ContainsKey("HighlightPaddingY"))
		{
			HighlightPaddingY = (float) InspectorConversion.Convert(data["HighlightPaddingY"], typeof(float));
		}
		if (data.ContainsKey("HighlightOffsetX"))
		{
			HighlightOffsetX = (float) InspectorConversion.Convert(data["HighlightOffsetX"], typeof(float));
		}
		if (data.ContainsKey("HighlightOffsetY"))
		{
			HighlightOffsetY = (float) InspectorConversion.Convert(data["HighlightOffsetY"], typeof(float));
		}
	}

	/// <summary>
	/// Returns a string identifying all of the data that this stage contains
	/// </summary>
	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		// Always the first part of the text. A null TextKey prints as blank, and enum fields print
		// their member names.
		stringBuilder.AppendLine(string.Format("[TutorialStage]\n StageType = {0}\n StageEndTrigger = {1}\n Speaker = {2}\n Position = {3}\n TextKey = {4}", StageType, StageEndTrigger, Speaker, Position, TextKey));
		// The highlit tiles are only listed when the count is a non-zero multiple of two, since
		// each tile is stored as an x,y pair. An odd-length list is skipped entirely rather than
		// printed partially. For example, { 3, 4, 5, 6 } prints Tile 0 = 3,4 and Tile 1 = 5,6.
		if (highlitTiles != null && highlitTiles.Count > 0 && (highlitTiles.Count % 2 == 0))
		{
			stringBuilder.AppendLine(" HighlitTiles:");
			for (int tile = 0; tile < highlitTiles.Count / 2; ++tile)
			{
				stringBuilder.AppendLine(string.Format(" Tile {0} = {1},{2}", tile, highlitTiles[tile * 2], highlitTiles[tile * 2 + 1]));
			}
		}
		if (highlitUIElements != null && highlitUIElements.Count > 0)
		{
			stringBuilder.AppendLine(" HighlitUIElements:");
			for (int element = 0; element < highlitUIElements.Count; ++element)
			{
				stringBuilder.AppendLine(string.Format(" HighlitUIElements {0} = {1}", element, highlitUIElements[element]));
			}
		}
		// The swaps are only listed when the count is a non-zero multiple of four, since each swap
		// is stored as x1,y1,x2,y2. For example, { 0, 1, 0, 2 } prints "Swap 0, 1 with 0, 2",
		// while a list of six ints prints nothing.
		if (swapTiles != null && swapTiles.Count > 0 && (swapTiles.Count % 4 == 0))
		{
			stringBuilder.AppendLine(" SwapTiles:");
			for (int swap = 0; swap < swapTiles.Count / 4; ++swap)
			{
				stringBuilder.AppendLine(string.Format(" Swap {0}, {1} with {2}, {3}", swapTiles[swap * 4], swapTiles[swap * 4 + 1], swapTiles[swap * 4 + 2], swapTiles[swap * 4 + 3]));
			}
		}
		// The boost line is skipped when BoostToUnlock equals the enum's zero value. A stage whose
		// unlocked boost is that first member therefore never shows its boost or NumBoostsAwarded
		// here.
		if (BoostToUnlock != default(Match3.BoostType))
		{
			stringBuilder.AppendLine(string.Format(" BoostToUnlock = {0} x{1}", BoostToUnlock, NumBoostsAwarded));
		}
		// Zero rotation is treated as unset and left out of the output.
		if (PointerRotation != 0)
		{
			stringBuilder.AppendLine(string.Format(" PointerRotation = {0}", PointerRotation));
		}

		// The built text is passed back through string.Format as the format string. Any brace that
		// reaches it from TextKey or another value makes Format throw FormatException.
		return string.Format(stringBuilder.ToString());
	}
	
	/// <summary>
	/// Returns whether or not the given UIElementType parameter refers to a boost button
	/// </summary>
	public static bool IsBoostUIElement(UIElementType elementType)
	{
		switch (elementType)
		{
		case UIElementType.IN_GAME_HAMMER_BOOST:
		case UIElementType.IN_GAME_TELEPORT_BOOST:
		case UIElementType.IN_GAME_FREEZE_BOOST:
		case UIElementType.IN_GAME_SHUFFLE_BOOST:
		case UIElementType.IN_GAME_SHIELD_BOOST:
		case UIElementType.IN_GAME_LOCK_TILE_BOOST:
			return true;
		}
		return false;
	}

	/// <summary>
	/// Data stores these enums as integers, so reordering or inserting members changes what
	/// existing data means. INVALID_* is kept last as the unset value.
	/// </summary>
	public enum Character
	{
		ELLIE,
		TIKI,
		WHITEFANG,
		CHOPCHOP,
		MRSNOODLE,
		HOODOO,
		
		INVALID_CHARACTER
	}

	public enum CharacterDirection
	{
		RIGHT,
		LEFT
	}

	public enum TutorialStageType
	{
		UNKNOWN,
		POINT_AT_TILE,
		POINT_AT_INGAME_UI_ELEMENT,
		MAKE_SWAP,
		TEXT,
		POINT_AT_MAP_UI_ELEMENT,
		INGAME_BOOST_SELECT,
		USE_BOOST,
		POINT_AT_MOSHLING_TREEHOUSE_UI,
		POINT_AT_WORLD_MAP_ISLAND,
		
		INVALID_TYPE
	}

	public enum TutorialStageEndTrigger
	{
		UNKNOWN,
		TOUCH_SCREEN,
		SWAP,
		UI_ELEMENT_PRESSED,
		BOOST_ABOUT_TO_BE_USED,
		BOOST_USED,
		BOARD_PIECE_SELECT,

		INVALID_TRIGGER
	}

	public enum ConversionCamera
	{
		INFRONT_CAMERA,
		BEHIND_CAMERA,
		FOCUSED_CAMERA,
		TILE_CAMERA,

		INVALID_CAMERA
	}

	public enum FloatingOverride
	{
		UP,
		RIGHT,
		DOWN,
		LEFT,

		INVALID_OVERRIDE
	}

	public enum ScreenPosition
	{
		TOP_RIGHT,
		MIDDLE_RIGHT,
		BOTTOM_RIGHT,
		
		INVALID_POSITION
	}

	/// <summary>
	/// The values loaded from data are positional. New members go just before INVALID_ELEMENT so
	/// that existing indices keep their meaning.
	/// </summary>
	public enum UIElementType
	{
		TARGET_BOX, // target box in-game
		EXTRA_TURNS_PRELEVEL_BOOST_BUTTON,
		SUPER_GEMS_PRELEVEL_BOOST_BUTTON,
		IN_GAME_HAMMER_BOOST,
		IN_GAME_TELEPORT_BOOST,
		IN_GAME_FREEZE_BOOST,
		IN_GAME_SHUFFLE_BOOST,
		IN_GAME_SHIELD_BOOST,
		IN_GAME_LOCK_TILE_BOOST,
		PERMA_BOOST_BUTTON,
		SOFT_CURRENCY_METER,
		BUY_ITEM_POPUP_BUY_BUTTON,
		BUY_ITEM_POPUP,
		MOSHLING_DJQUACK,
		MOSHLING_INFO_CLOSE_BUTTON,
		HARD_CURRENCY_ON_TOP_BAR,
		SOFT_CURRENCY_ON_TOP_BAR,
		LIVES_ON_TOP_BAR,
		FIRST_MAP_NODE,
		MOSHLING_COLLECTION_PERMABOOST_BADGE,
		MOSHLING_COLLECTION_NON_DJQUACK_MOSHLINGS,
		WORLD_MAP_ISLAND,
		
		INVALID_ELEMENT
	}
}
