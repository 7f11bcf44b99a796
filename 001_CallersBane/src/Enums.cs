/*
 * Declares the client's global enums. Each takes implicit values from zero in declared order,
 * except ServerRole, whose explicit powers of two make it a flag set.
 */
using System;

public enum AdminRole
{
	/// <summary>
	/// None is 0, so an unset AdminRole reads as None.
	/// </summary>
	None,
	System,
	Moderator,
	Valralor,
	Admin,
}

public enum AiDifficulty
{
	TUTORIAL,
	EASY,
	MEDIUM,
	HARD,
}

internal enum AssetType
{
	CardImage,
	AnimationBundle,
	AnimationPreview,
}

public enum AttackType
{
	MELEE,
	MELEE_COUNTER,
	RANGED,
	BALLISTIC,
	UNDEFINED,
}

public enum AvatarPartName
{
	ARM_BACK,
	LEG,
	BODY,
	HEAD,
	ARM_FRONT,
	INVALID,
}

public enum AvatarPartRarity
{
	COMMON,
	UNLOCKABLE,
	STORE,
}

public enum CardConfirmType
{
	Cast,
	Sift,
}

public enum DamageType
{
	COMBAT,
	MAGICAL,
	POISON,
	TERMINAL,
	SUPERIOR,
	PHYSICAL,
}

public enum ECardListButton
{
	BUTTON_LEFT,
	BUTTON_RIGHT,
}

public enum EnchantmentType
{
	ENCHANTMENT,
	STARTBUFF,
	BUFF,
}

public enum FeatureType
{
	DEMO,
	PREMIUM,
}

public enum FriendStatus
{
	PENDING,
	ACCEPTED,
	DECLINED,
	CANCELED,
}

public enum GameMode
{
	Undefined,
	Play,
	Replay,
	Spectate,
}

public enum GameType
{
	/// <summary>
	/// None is 0 and so is the default. PaceProfile.For asks isTutorial and isMultiplayer of these
	/// values to pick a pace.
	/// </summary>
	None,
	SP_TUTORIAL,
	SP_QUICKMATCH,
	SP_TOWERMATCH,
	SP_ADVENTUREMATCH,
	MP_LIMITED,
	MP_RANKED,
	MP_UNRANKED,
	MP_QUICKMATCH,
	SP_LABMATCH,
}

public enum IdolRarity
{
	COMMON,
	UNLOCKABLE,
	STORE,
}

public enum Intention
{
	Lobby,
	Game,
	Spectate,
	None,
}

public enum LogLevel
{
	VERBOSE,
	INFO,
	WARNING,
	ERROR,
	CRITICAL,
}

public enum OSType
{
	Unknown,
	Windows,
	OSX,
	Android,
	iOS,
	Linux,
}

public enum OnlineState
{
	LOBBY,
	GAME,
	SPECTATE,
}

public enum OrderStatus
{
	PROCESSING,
	SUCCEEDED,
	UNKNOWN,
	FAILED,
}

public enum RemovalType
{
	Kill,
	Unsummon,
	Silent,
}

public enum ResourceType
{
	GROWTH,
	ENERGY,
	ORDER,
	DECAY,
	NONE,
	SPECIAL,
	CARDS,
}

public enum RoomType
{
	ChatRoom,
	FakeRoom,
	WhisperRoom,
}

/// <summary>
/// Each role has its own bit, so roles combine with OR: LOBBY | GAME is 3, and a value holding both
/// tests true for each.
/// </summary>
[Flags]
public enum ServerRole
{
	LOBBY    = 1,
	GAME     = 2,
	RESOURCE = 4,
	LOOKUP   = 8,
	GRAPHITE = 16,
}

public enum SpectatePermission
{
	DISALLOW,
	ALLOW,
	ALLOW_CHAT,
}

public enum TargetArea
{
	/// <summary>
	/// None (0) and UNDEFINED are separate values, so a default TargetArea is None, not UNDEFINED.
	/// </summary>
	None,
	UNDEFINED,
	SEQUENTIAL,
	FORWARD,
	TILE,
	BOARD,
	SIDE_ANY,
	SIDE_SELF,
	SIDE_OPPONENT,
	RADIUS_3,
	RADIUS_4,
	RADIUS_7,
	ROW_SIDE,
	ROW_SIDE_IDOLS,
	ROW_FULL_IDOLS,
	ROW_FULL,
}

public enum TargetAreaAnimationType
{
	DEFAULT,
	AREA_EXPLOSION,
	AREA_FREEZE,
}

public enum TileColor
{
	white,
	black,
	unknown,
}
