/*
 * Declares the client's global interfaces. They are small contracts through which popups, the
 * battle UI, card views and hands, the server message layer, settings and animation players hand
 * events and queries back to whoever implements them. Several share method shapes, so one class
 * can answer many of them: one PopupOk(string) serves both IOkCallback and IDeckCallback. Others
 * are composed by inheritance.
 */
using System.Collections.Generic;
using CallersBane.Client.Expansion.SacrificeReminder;
using UnityEngine;

public interface CardViewFactory
{
	CardView create(Card card);
}

/// <summary>
/// This is internal, like IServerMessageSplitter and ISettingsValue, so it is usable only inside
/// this assembly.
/// </summary>
internal interface FloatFade
{
	float update(bool raise);
	float get();
}

public interface IAllowNotification
{
	bool allowInviteNotification(InviteManager.WaitingInvite invite);
}

public interface IBattleModeUICallback
{
	bool allowEndTurn();
	/// <summary>
	/// Answers with an EndTurnPress, so a press can end the turn, show a reminder instead, or be
	/// ignored.
	/// </summary>
	EndTurnPress endturnPressed();
	void resourceClicked(ResourceType resource);
}

public interface ICancelCallback
{
	void PopupCancel(string popupType);
}

public interface ICardActivatorCallback
{
	Rect getSacrificeDestRect(ResourceType resource);
	void sacrificeCard(CardView card, ResourceType resource);
	void confirmPlayCard(CardView card);
	void magnifyCard(CardView card);
	bool allowSacrifice(ResourceType resource);
	bool allowPlayCard();
	void resourceTweenComplete(ResourceType resource);
	void glowResourceIcon(ResourceType resource, Vector3 worldPos);
	string getResourceTooltip(ResourceType resource);
}

public interface ICardListCallback
{
	void ButtonClicked(CardListPopup popup, ECardListButton button);
	/// <summary>
	/// This overload also carries the popup's selected cards.
	/// </summary>
	void ButtonClicked(CardListPopup popup, ECardListButton button, List<Card> selectedCards);
	void ItemHovered(CardListPopup popup, Card card);
	void ItemClicked(CardListPopup popup, Card card);
	void ItemButtonClicked(CardListPopup popup, Card card);
}

/// <summary>
/// Extends ICardViewInfo, so every card view also reports its card and card type.
/// </summary>
public interface ICardView : ICardViewInfo
{
	void updateGraphics(Card card);
	void forceUpdateGraphics(Card card);
	void setLocked(bool locked, bool useLargeLock);
	void renderAsEnabled(bool enabled, float time);
	Transform getTransform();
}

public interface ICardViewInfo
{
	Card getCardInfo();
	CardType getCardType();
}

public interface IColorSettable
{
	void setColor(Color color);
	void setColor(Color color, float time);
}

public interface ICommListener
{
	void handleMessage(Message msg);
	void onConnect(OnConnectData data);
}

public interface IDeckCallback
{
	void PopupDeckChosen(DeckInfo deck);
	void PopupDeckDeleted(DeckInfo deck);
	void PopupOk(string popupType);
}

/// <summary>
/// Gathers the cancel and string-ok popup callbacks, and adds export and AI-deck save choices.
/// </summary>
public interface IDeckSaveCallback : ICancelCallback, IOkStringCallback, IOkStringCancelCallback
{
	void PopupExport(string popupType, string choice);
	void PopupSaveAIDeck(string popupType, string choice);
}

public interface IGame
{
	Unit getUnit(TilePosition pos);
}

/// <summary>
/// Inherits PopupCancel from ICancelCallback, as IJoinRoomCallback does.
/// </summary>
public interface IGoldShardsCallback : ICancelCallback
{
	void PopupGoldSelected(int itemId);
	void PopupShardsSelected(int itemId);
	void ShowShardsPurchase();
}

public interface IHandManagerCallback
{
	float IncreaseMultiplier(int rarity);
	int GetCostForCard(Card card);
	void SpecificCardDeselected(CardView card);
}

public interface IJoinRoomCallback : ICancelCallback
{
	void PopupJoinRoom(string popupType, string roomName, bool autoIncrement);
}

public interface IMessageParser
{
	/// <summary>
	/// Text goes in through feed, and nextMessage returns a parsed Message.
	/// </summary>
	void feed(string data);
	Message nextMessage();
	void pushMessages(List<Message> messages);
}

public interface IOkCallback
{
	void PopupOk(string popupType);
}

public interface IOkChoiceCallback
{
	void PopupOk(string popupType, int choice);
}

public interface IOkStringCallback
{
	void PopupOk(string popupType, string choice);
}

public interface IOnPostHandler
{
	void onPostMessage(Message msg);
}

public interface IOverlayClickCallback
{
	void OverlayClicked();
}

internal interface IServerMessageSplitter
{
	void clear();
	void feed(string s);
	string getNextMessage();
}

internal interface ISettingsValue
{
	void load(string s);
}

/// <summary>
/// Receives the GameSocket that disconnected, so one listener can tell its sockets apart.
/// </summary>
public interface ISocketListener
{
	void OnDisconnect(GameSocket s);
}

public interface ITutorialBlockCheck
{
	bool isInputBlocked();
}

public interface IsValueChanged
{
	bool IsChanged();
}

public interface MovedOutLogic_Effect
{
	/// <summary>
	/// Evaluates against an IGame, which offers only a Unit lookup by TilePosition.
	/// </summary>
	void eval(IGame game, EffectDone ed);
}

public interface Sacrificer
{
	void sacrifice(ResourceType type);
	bool canSacrifice(ResourceType type);
	List<ResourceType> getSacrificable(List<ResourceType> available);
}

/// <summary>
/// Extends CardViewFactory, so whatever handles a sift can also create card views.
/// </summary>
public interface SiftCallback : CardViewFactory
{
	void siftCard(Card card);
}

/// <summary>
/// iAnim and iEffect each pair an end-of-animation callback with a locator callback: iAnim for
/// AnimPlayer, iEffect for EffectPlayer.
/// </summary>
public interface iAnim
{
	void animationDone(AnimPlayer p);
	void locator(AnimPlayer p, Irrelevant.Assets.AnimLocator loc);
}

public interface iCardRule
{
	void HideCardView();
	void ActivateTriggeredAbility(string id, TilePosition pos);
}

public interface iEffect
{
	void effectAnimDone(EffectPlayer effect, bool loop);
	void locator(EffectPlayer effect, Irrelevant.Assets.AnimLocator loc);
}
