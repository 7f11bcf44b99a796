/*
 * Battle effect that picks colours, animations and sound by matching the kind string against three
 * known values. Every other kind takes the explosion path. Without strike it marks every tile and
 * completes at once. With strike it sorts the tiles by row, starts each tile's flash and
 * animations one Stagger later than the previous tile, plays one sound, shakes the camera unless
 * the kind is blessing, and reports done 0.6 s after the last start.
 */
using System;
using System.Linq;
using CallersBane.Client;
using CallersBane.Client.Expansion.Ground;
using Irrelevant.Assets;
using UnityEngine;

/// <summary>
/// Land changed under the fighters. Without a strike each tile only flashes a warning; with a strike each tile
/// flashes and, row by row, plays the animation of its kind stamped flat onto the board.
/// </summary>
public class EMGroundTiles : EffectMessage, MovedOutLogic_Effect {
    /// <summary>
    /// The fixed gap in seconds between successive striking tiles.
    /// </summary>
    private const float Stagger = 0.1f;
    public String kind;
    public TilePosition[] tiles;
    public bool strike;

    public void eval(IGame game, EffectDone ed) {
        var battle = (BattleMode)game;
        var blessing = kind == "blessing";
        if (!strike) {
            // Only blessing gets the Blessing mark, and every other kind, known or not, gets
            // Hazard.
            foreach (var position in tiles) {
                GroundFlash.Warn(battle.getTile(position), blessing ? GroundFlash.Blessing : GroundFlash.Hazard);
            }
            ed.callDone();
            return;
        }
        var water = kind == "flood";
        var fire = kind == "fire";
        var delay = 0f;
        // OrderBy is stable, so tiles in the same row keep their input order.
        var ordered = tiles.OrderBy(p => p.row).ToArray();
        foreach (var position in ordered) {
            var tile = battle.getTile(position);
            // Flood uses Water, blessing uses Gold, and anything else, including unknown kinds,
            // uses Fire.
            GroundFlash.Strike(tile, water ? Water : blessing ? Gold : Fire, delay);
            // Effects are raised 0.4 above the tile's reference position.
            var at = tile.getReference().transform.position + new Vector3(0f, 0.4f, 0f);
            if (blessing) {
                Play(battle, Board("heal1"), 95001, at, 0.25f, delay);
            } else if (water) {
                Play(battle, RiverSplash(), 95001, at, 0.23f, delay);
            } else if (fire) {
                Play(battle, Board("fire_01"), 95001, at, 0.14f, delay);
            } else {
                // Unknown kinds stack three animations on render queues 95000 to 95002, so their
                // draw order is fixed.
                Play(battle, Board("transp"), 95000, at, 0.15f, delay);
                Play(battle, Board("gunpowder_explosion_1"), 95001, at, 0.117f, delay);
                Play(battle, Board("dust-puff-big"), 95002, at, 0.25f, delay);
            }
            // For example, four tiles start at 0, 0.1, 0.2 and 0.3 s, leaving delay at 0.4.
            delay += Stagger;
        }
        App.AudioScript.PlaySFX(blessing ? "Sounds/pelrerex/order_buff_00" : water ? "Sounds/pelrerex/action_frost_wind"
            : fire ? "Sounds/pelrerex/action_burn" : "Sounds/pelrerex/impact_hellfire_mortar");
        if (!blessing) {
            // Flood and fire shake with 0.3, and the remaining non-blessing kinds with 0.6.
            battle.cameraShake(water || fire ? 0.3f : 0.6f);
        }
        // With four tiles, done fires at 0.4 + 0.6 = 1.0 s.
        ed.callDoneIn(delay + 0.6f);
    }

    private static UnitAnimDescription Board(String name) {
        return ResourceManager.instance.getBundledAnimationData(name);
    }

    public static UnitAnimDescription RiverSplash() {
        return ResourceManager.instance.getBundledAnimationData_RawPath("Hazards/watersplash");
    }

    private static readonly Color Water = new Color(0.55f, 0.85f, 1f);
    private static readonly Color Fire = new Color(1f, 0.6f, 0.2f);
    private static readonly Color Gold = new Color(1f, 0.85f, 0.35f);

    //A board-plane effect, stamped flat onto the board.
    private static void Play(BattleMode battle, UnitAnimDescription animation, int renderQueue, Vector3 at,
        float scale, float delay) {
        // A missing animation is skipped without error, so the other animations and the flash
        // still play.
        if (animation == null) {
            return;
        }
        var host = new GameObject("ground-strike");
        host.AddComponent<MeshRenderer>();
        var player = host.AddComponent<EffectPlayer>();
        player.init(animation, 1, battle, renderQueue, Vector3.one * scale, false, String.Empty, 0);
        // startInSeconds is called only for positive delays, so the first tile keeps the start
        // that init sets up.
        if (delay > 0f) {
            player.startInSeconds(delay);
        }
        player.layer = BattleMode.LAYER_NOLIGHT;
        player.getAnimPlayer().waitForUpdate();
        host.transform.position = at;
        // The same fixed rotation is used for every tile, whatever its position.
        host.transform.eulerAngles = new Vector3(51f, 270f, 0f);
    }
}
