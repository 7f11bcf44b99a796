/*
 * Draws one board unit as a body sprite plus a shadow sprite, and plays its summon, charge,
 * attack, retreat, hit, heal and projectile visuals. Init loads art (an animation bundle, else a
 * preview image) and starts summon effects; their callbacks run a small state machine that reveals
 * the unit once art is present. An attack runs UnitAttack, then an optional pre-attack animation,
 * then StartAttack, which queues Z tweens and a timer. Tick steps the tweens, fires the timer,
 * renders and moves projectiles, while the AnimPlayer calls back AnimationDone and Locator to
 * advance the state. Most delivery paths go through TryPostAttackEffectDone, so EffectDonePoint
 * fires once until isAttackDone is reset.
 */
using System;
using System.Collections.Generic;
using CallersBane.Gameplay;
using CallersBane.Gameplay.Client;
using CallersBane.Gameplay.Client.Art;
using UnityEngine;

namespace CallersBane.Gameplay.UnityView
{
    /// <summary>
    /// A card unit drawn on the board:
    ///  * sprite nodes for the body and its shadow
    ///  * opponent units mirrored through DirectionMod
    ///  * charge along Z to the target, then attack and retreat; projectile units fire
    ///    straight or lobbed (siege) projectiles instead
    ///  * summon effects "-start / -loop / -end" played around the unit
    ///  * hit colour flash and heal colour flash; shadow offset/scale
    /// </summary>
    public sealed class UnitView : MonoBehaviour, AnimPlayer.ICallback
    {
        // charge towards the target, slow down for the last stretch, then deliver
        private const float StopTime = 0.19f;
        /// <summary>
        /// StopDistance is the Z gap left before the final slowed leg of a charge, and StopTime
        /// (above) is that leg's length in seconds.
        /// </summary>
        private const float StopDistance = 0.35f;
        /// <summary>
        /// Z units per second for the first, linear leg of the charge; StartAttack divides the
        /// distance by it to get that leg's duration.
        /// </summary>
        private const float ChargeSpeed = 7.4f;

        private static readonly Vector3 DustOffset = new Vector3(0f, 0.1f, 0f);
        /// <summary>
        /// Length of the linear move back to zPos after an attack, or right away when there is no
        /// attack animation.
        /// </summary>
        private const float RetreatSeconds = 0.25f;
        private const float DustDelay = 0.065f;

        /// <summary>
        /// Shared by all instances and written into every shadow material that SetUnitArt creates.
        /// </summary>
        public static Color ShadowColor = ArtLibrary.ToColor(UnitArt.ShadowColor);

        public CardType Card { get; private set; }
        /// <summary>
        /// Sign taken from UnitArt.DirectionMod(left); it flips the stand-off in StartAttack and is
        /// passed to render scales and effects to mirror the unit.
        /// </summary>
        public int DirectionMod { get; private set; }
        public int Row { get; private set; }
        public int Column { get; private set; }
        public LoadedArt Art => art;
        public bool AnimationLoaded { get { return animLoaded; } }
        public bool PreviewLoaded   { get { return previewLoaded; } }
        public bool IsVisible       { get { return visible; } }
        public AnimPlayer Player    { get { return animPlayer; } }
        public bool SummonDone      { get { return summonState == SummonState.Done; } }
        public string StateName     { get { return currentAnimState.ToString(); } }

        // ---------------------------------------------------------------

        private readonly AnimPlayer animPlayer = new AnimPlayer();
        /// <summary>
        /// Summon effects still owned by this view; the summon state machine clears and refills it.
        /// </summary>
        private readonly List<EffectView> summonAnims = new List<EffectView>();
        private readonly List<Projectile> projectiles = new List<Projectile>();
        /// <summary>
        /// Pending and running Z moves; Tick steps them and then drops the finished ones.
        /// </summary>
        private readonly List<ZTween> tweens = new List<ZTween>();

        /// <summary>
        /// Separate player used only by projectile units; every projectile in flight draws from
        /// this one player.
        /// </summary>
        private AnimPlayer projectileAnim;
        private LoadedArt art;
        private SpriteNode body, shadow;
        private Material normalMaterial, hitMaterial, healMaterial, shadowMaterial;
        /// <summary>
        /// Per-card scale and position adjustment, fed to the render scale and draw offset of the
        /// body, shadow and projectiles.
        /// </summary>
        private ScalePos modifier;

        private AnimState currentAnimState = AnimState.Idle;
        /// <summary>
        /// Attack animation names from the bundle; attackIndex walks through them in turn.
        /// </summary>
        private List<string> attackNames = new List<string>();
        /// <summary>
        /// The pre-attack animation plays only while this is true; UnitAttack clears it and
        /// AttackFullyCompleted sets it again.
        /// </summary>
        private bool firstAttack = true;
        private int attackIndex;
        /// <summary>
        /// Set once the attack or ability effect has been delivered, so TryPostAttackEffectDone
        /// does not deliver it twice.
        /// </summary>
        private bool isAttackDone;
        /// <summary>
        /// Counts AttackDone calls in the current attack; the retreat starts on exactly the second
        /// call.
        /// </summary>
        private int attackDoneCounter;
        private bool animLoaded;
        private bool previewLoaded;

        /// <summary>
        /// Starts in PlayLoop so that the first finished start effect can already test whether art
        /// is loaded.
        /// </summary>
        private SummonState summonState = SummonState.PlayLoop;
        private bool visible;
        private bool isProjectile, isFastProjectile;

        private Vector3 attackTo, projectileAttackTo;
        /// <summary>
        /// Rest Z of the tile; every retreat tweens back to it.
        /// </summary>
        private float zPos;
        /// <summary>
        /// 0 means no flash; -99999.9f is a marker that RenderUnit turns into the current time.
        /// </summary>
        private float hitTime;
        private float hitTimeMax = 0.1f;     // see Damage(): explosions flash for 0.5 s
        private float healTime;
        /// <summary>
        /// -1 means no pending attack; a value of 0 or more counts down in Tick to
        /// PreAttackTweenComplete.
        /// </summary>
        private float preAttackTimer = -1f;

        /// <summary>A fired projectile or a lobbed siege shot.</summary>
        private sealed class Projectile
        {
            public GameObject Go;
            public SpriteNode Node;
            /// <summary>
            /// StartZ/EndZ drive straight shots; Time is the flight length in seconds and Elapsed
            /// the time flown so far.
            /// </summary>
            public float StartZ, EndZ, Time, Elapsed;
            public bool Siege;
            public Vector3 Start, End;          // siege shots arc between these
        }

        /// <summary>
        /// A delayed, eased move of the unit transform's Z to To; only Z changes, X and Y are kept.
        /// </summary>
        private sealed class ZTween
        {
            public float To, Duration, Delay, Elapsed, From;
            public Ease Ease;
            public Action Done;
            public bool Started, Finished;

            public void Step(UnitView u, float dt)
            {
                if (Finished) return;
                Elapsed += dt;
                if (!Started)
                {
                    // The delay counts down on Elapsed; the surplus past Delay carries into the
                    // move, so a large dt does not lose time.
                    if (Elapsed < Delay) return;
                    Started = true;
                    Elapsed -= Delay;
                    // From is read when the delay ends, not when the tween is made, so a delayed
                    // leg continues from wherever the previous leg left the unit.
                    From = u.transform.position.z;
                    foreach (var other in u.tweens)     // a new move tween supersedes others
                        if (other != this && other.Started && !other.Finished) other.Finished = true;
                }
                // A zero or negative Duration jumps straight to the end on the first started step.
                float t = Duration > 0f ? Mathf.Clamp01(Elapsed / Duration) : 1f;
                Vector3 p = u.transform.position;
                u.transform.position = new Vector3(p.x, p.y, Ease(From, To, t));
                // Done runs only when the move reaches its end; a tween cut off by setting
                // Finished never calls it.
                if (t >= 1f) { Finished = true; Done?.Invoke(); }
            }
        }

        /// <summary>
        /// Tracks which animation is running, so AnimationDone knows what to do when it ends.
        /// </summary>
        private enum AnimState { Idle, PrePreAttack, PreAttack, Attack, ProjectileAttack, Back, Damage, Action }
        /// <summary>
        /// Summon effect progress: PlayLoop repeats until art is loaded, PlayEnd starts the end
        /// effects, PlayDone waits for them, and Done lets the unit act.
        /// </summary>
        private enum SummonState { None, PlayStart, PlayLoop, PlayEnd, PlayDone, Done }

        // ---------------------------------------------------------------

        public event Action<UnitView, AnimLocator> LocatorPosted;
        /// <summary>
        /// Raised when an attack or ability effect should land, and once when the summon end effect
        /// finishes.
        /// </summary>
        public event Action<UnitView> EffectDonePoint;
        /// <summary>
        /// Raised instead of EffectDonePoint for a "hit" locator when the current animation holds a
        /// locator of that name.
        /// </summary>
        public event Action<UnitView> IntermediateHit;

        /// <summary>Add the unit to the board. <paramref name="left"/> = it belongs to the left
        /// player.</summary>
        public void Init(CardType card, bool left, int row, int column, bool summonEffects = true)
        {
            Card = card;
            DirectionMod = UnitArt.DirectionMod(left);
            Row = row;
            Column = column;
            // The rest Z comes from where the transform already stands, so the caller must place
            // the unit before Init.
            zPos = transform.position.z;
            modifier = CardArt.UnitModifier(card);
            transform.eulerAngles = SpriteNode.V(BoardLayout.UnitEuler);

            shadow = new SpriteNode(transform, "shadow");
            body = new SpriteNode(transform, "body");
            // Resets the pre-attack flag and the attack cycle for a fresh unit.
            AttackFullyCompleted();

            if (summonEffects)
            {
                // The front effect draws one queue step above the unit and the back effect one
                // below, so the unit sits between them.
                PlaySummonEffect("summon1-front-start", 1);
                PlaySummonEffect("summon1-back-start", -1);
            }

            // Tries the animation bundle first; the preview is used only when no bundle loads.
            if (!LoadBundle())
            {
                // no animation bundle: the preview art stands in, if there is one
                var preview = ArtLibrary.Preview(card);
                if (preview != null)
                {
                    SetUnitArt(preview);
                    PlayAnimation("Idle");
                    previewLoaded = true;
                }
            }

            // with summon effects running, UpdateSummonAnim() makes the unit visible
            if (!summonEffects || summonAnims.Count == 0)
            {
                // With no summon effect created, nothing would ever call UpdateSummonAnim, so the
                // unit is shown at once.
                summonState = SummonState.Done;
                visible = true;
            }
        }

        private bool LoadBundle()
        {
            // units tagged "unit_no_anim" have no animation bundle
            if (Card.Tags.ContainsKey("unit_no_anim")) return false;

            // dummy animation bundle: a built-in bundle, tinted per card
            LoadedArt source;
            Color tint = Color.white;
            // Dummy-bundle cards share a built-in bundle and differ only by the tint made from the
            // card name.
            if (CardArt.UsesDummyAnimationBundle(Card))
            {
                source = ArtLibrary.Builtin(CardArt.DummyBundleName(Card));
                tint = ArtLibrary.ToColor(UnitArt.DummyTint(Card.Name));
            }
            else
            {
                source = ArtLibrary.UnitBundle(Card.AnimationBundleId.Value);
            }
            // A missing bundle returns false so Init falls back to the preview art.
            if (source == null) return false;
            // Set before SetUnitArt, which loads the description that the projectile check below
            // reads.
            animLoaded = true;
            SetUnitArt(source, tint);

            // a bundle with a "projectile" animation makes this a projectile unit
            if (animPlayer.HasAnimationId("projectile"))
            {
                isProjectile = true;
                projectileAnim = new AnimPlayer();
                // Same description as the body but with no callback object, so the projectile
                // player's ends and locators do not reach AnimationDone or Locator.
                projectileAnim.SetDescription(source.Description, null);
                projectileAnim.SetAnimationId("projectile");
                // Fast projectiles come from a card tag or a "fastprojectile" animation; Fire uses
                // this to shorten the flight.
                isFastProjectile = Card.Tags.ContainsKey("fast_projectile") || animPlayer.HasAnimationId("fastprojectile");
            }

            PlayAnimation("Idle");
            return true;
        }

        private void SetUnitArt(LoadedArt loaded, Color? tint = null)
        {
            art = loaded;
            animPlayer.SetDescription(loaded.Description, this);
            // The attack list is rebuilt for every new art, and the cycle restarts at its first
            // entry.
            attackNames = UnitArt.AttackSequence(animPlayer.GetAnimationNames(), "attack");
            attackIndex = 0;

            // Each call makes four new materials, so the previous ones are destroyed first.
            DestroyMaterials();
            // Body, hit and heal materials share the row's render queue, so units in different
            // rows layer by row; the shadow uses its own fixed queue.
            int renderQueue = UnitArt.UnitRenderQueue(Row);
            normalMaterial = ArtLibrary.NewMaterial(loaded.Texture, renderQueue, tint ?? Color.white);
            // The hit material stays white; RenderUnit drives its _Lerp to flash the unit toward
            // that colour.
            hitMaterial = ArtLibrary.NewMaterial(loaded.Texture, renderQueue, Color.white);
            healMaterial = ArtLibrary.NewMaterial(loaded.Texture, renderQueue, Color.white);
            // Heal tint is (196, 255, 126) out of 255; RenderUnit fades it out through _Lerp.
            healMaterial.SetColor("_Color", new Color(196 / 255f, 1f, 126 / 255f, 1f));
            shadowMaterial = ArtLibrary.NewMaterial(loaded.Texture, UnitArt.ShadowRenderQueue, Color.white);
            shadowMaterial.SetColor("_Color", ShadowColor);
            shadowMaterial.SetFloat("_Lerp", 1f);       // fully blended to the shadow colour
        }

        /// <summary>
        /// Records a new tile and rest Z for later retreats and moves the body materials to the new
        /// row's queue; it does not move the transform, and the shadow queue is unchanged.
        /// </summary>
        public void SetTilePosition(int row, int column, float restZ)
        {
            Row = row;
            Column = column;
            zPos = restZ;
            int renderQueue = ArtLibrary.RenderQueue(UnitArt.UnitRenderQueue(row));
            if (normalMaterial != null) normalMaterial.renderQueue = renderQueue;
            if (hitMaterial != null) hitMaterial.renderQueue = renderQueue;
            if (healMaterial != null) healMaterial.renderQueue = renderQueue;
        }

        // ---------------------------------------------------------------

        public void UnitAttack(Vector3 to, float mod)
        {
            attackTo = to;
            // Example: to.z = 3 and mod = 0.5 give a projectile target Z of 2.5.
            projectileAttackTo = new Vector3(to.x, to.y, to.z - mod);
            // Each attack starts undelivered with a zeroed AttackDone count.
            isAttackDone = false;
            attackDoneCounter = 0;

            // Projectile units stay in place and only play the attack; their effect lands when the
            // projectile arrives.
            if (isProjectile) PlayAnimation("Attack");
            else if (animPlayer.HasAnimationId("preattack") && firstAttack)
            {
                PlayAnimation("PrePreAttack");
                firstAttack = false;
            }
            else
            {
                StartAttack();
            }
        }

        /// <summary>
        /// One of two calls needed before the retreat: AnimationDone calls it when the attack
        /// animation ends, and outside code may call it too.
        /// </summary>
        public void AttackDone()
        {
            if (isProjectile) return;
            if (++attackDoneCounter == 2)
            {
                // Replaces any running move with a linear return to zPos that switches to Idle on
                // arrival, while the retreat animation plays.
                MoveZ(zPos, RetreatSeconds, 0f, Linear, () => PlayAnimation("Idle"));
                PlayAnimation("Back");
            }
        }

        public void AttackFullyCompleted()
        {
            firstAttack = true;
            attackIndex = 0;
        }

        /// <summary>
        /// Plays the charge animation, drops a dust effect and plans the approach: a linear run to
        /// the stand-off point, then a slowed final leg.
        /// </summary>
        private void StartAttack()
        {
            PlayAnimation("PreAttack");

            // dust trail left behind while charging
            Vector3 pos = transform.position;
            var dust = EffectView.Create("run-dust-1",
                new Vector3(pos.x + DustOffset.y, pos.y, pos.z + DustOffset.x * DirectionMod),
                SpriteNode.V(BoardLayout.UnitEuler), DirectionMod, Vector3.one * 0.8f,
                UnitArt.UnitRenderQueue(Row) + 1);
            // The dust waits DustDelay seconds before it starts.
            if (dust != null) dust.StartInSeconds(DustDelay);

            // tween to a stand-off distance then a short final charge
            float startTime = (Mathf.Abs(transform.position.z - attackTo.z) - StopDistance) / ChargeSpeed;
            // A negative start time means the unit already stands inside the stand-off distance.
            // Such a unit attacks from where it stands, so the timer starts at zero.
            // A start time of exactly zero fires PreAttackTweenComplete() on the next Tick().
            preAttackTimer = Mathf.Max(0f, startTime);
            // When the unit is already within the stand-off distance it does not move and attacks
            // from where it is.
            if (startTime > 0f)
            {
                MoveZ(attackTo.z + DirectionMod * StopDistance, startTime, 0f, Linear);
                // keep keeps the first leg alive; this leg waits startTime seconds, then eases
                // over StopTime to the target's Z. The timer above expires as this leg begins, so
                // the attack animation starts during the final approach.
                MoveZ(attackTo.z, StopTime, startTime, EaseOutQuad, null, true);
            }
        }

        private void PreAttackTweenComplete()
        {
            // Without a description there is no attack animation to wait for.
            if (animPlayer.Description != null)
            {
                // do the attack animation
                PlayAnimation("Attack");
                return;
            }
            // no animation: retreat and deliver the effect right away
            MoveZ(zPos, RetreatSeconds, 0f, Linear, () => PlayAnimation("Idle"));
            PostAttackEffectDone();
        }

        /// <summary>Delivers the attack effect unless it was already delivered.</summary>
        private void TryPostAttackEffectDone()
        {
            if (!isAttackDone) PostAttackEffectDone();
        }

        private void PostAttackEffectDone()
        {
            // Listeners are told first; the flag is set afterwards.
            EffectDonePoint?.Invoke(this);
            isAttackDone = true;
        }

        /// <summary>Trigger a named animation: Idle / PrePreAttack / PreAttack / Attack /
        /// Back / Damage / ActivateAbility.</summary>
        public void PlayAnimation(string anim)
        {
            // Maps an external animation name to the bundle's fixed animation id and records the
            // state that AnimationDone will act on.
            switch (anim)
            {
                case "Idle":
                    animPlayer.SetAnimationId("idle");
                    SetAnimState(AnimState.Idle);
                    break;
                case "PrePreAttack":
                    animPlayer.SetAnimationId("preattack");     // fixed action name
                    SetAnimState(AnimState.PrePreAttack);
                    break;
                case "PreAttack":
                    animPlayer.SetAnimationId("charge");        // fixed action name
                    SetAnimState(AnimState.PreAttack);
                    break;
                case "Attack":
                    // Cycles through the attack list; with two names, attacks use names[0],
                    // names[1], names[0], and so on.
                    if (attackNames.Count > 0)
                        animPlayer.SetAnimationId(attackNames[attackIndex++ % attackNames.Count]);
                    SetAnimState(AnimState.Attack);
                    break;
                case "Back":
                    animPlayer.SetAnimationId("retreat");       // fixed action name
                    SetAnimState(AnimState.Back);
                    break;
                case "Damage":
                    animPlayer.SetAnimationId("gethit");        // fixed action name
                    // Type 1 gives the short 0.1 s flash.
                    Damage(1);
                    break;
                case "ActivateAbility":
                    // With no action animation there is no locator or end to wait for, so the
                    // effect lands at once.
                    if (animPlayer.HasAnimationId("action")) isAttackDone = false;  // wait for anim locator message to complete
                    else PostAttackEffectDone();                                    // if we don't have an anim, don't block effect
                    animPlayer.SetAnimationId("action");        // fixed action name
                    SetAnimState(AnimState.Action);
                    break;
            }
        }

        /// <summary>
        /// Starts the hit colour flash; any type other than 2 uses 0.1 s.
        /// </summary>
        public void Damage(int damageType)
        {
            // flash the unit; explosions pulse longer
            hitTime = Time.time;
            hitTimeMax = 0.1f;
            if (damageType == 2)                    // explosion
            {
                // The marker defers the start time to the first frame RenderUnit draws, so the 0.5
                // s pulse is not partly spent before the unit is shown.
                hitTime = -99999.9f;                // resolved to Time.time next frame
                hitTimeMax = 0.5f;
            }
        }

        private void SetAnimState(AnimState s)
        {
            currentAnimState = s;
        }

        // ---------------------------------------------------------------

        public void AnimationDone(AnimPlayer player)
        {
            // Called by animPlayer when the current animation ends; the state recorded by
            // PlayAnimation picks the next step.
            switch (currentAnimState)
            {
                // Idle and charge replay themselves, so they loop until something else changes the
                // state.
                case AnimState.Idle: PlayAnimation("Idle"); break;
                case AnimState.PreAttack: PlayAnimation("PreAttack"); break;
                case AnimState.PrePreAttack: StartAttack(); break;
                case AnimState.Attack:
                    // A projectile unit's effect lands in ProjectileDone, so here it only returns
                    // to idle.
                    if (isProjectile) { PlayAnimation("Idle"); break; }
                    // Delivers the effect if no locator did, then counts the end toward the two
                    // AttackDone calls that start the retreat.
                    TryPostAttackEffectDone();
                    AttackDone();
                    break;
                case AnimState.ProjectileAttack: PlayAnimation("Back"); break;
                // An ability that had no delivering locator delivers when its animation ends.
                case AnimState.Action: PlayAnimation("Idle"); TryPostAttackEffectDone(); break;
                case AnimState.Damage: PlayAnimation("Idle"); break;
            }
        }

        /// <summary>Effect points inside the animation: deliver the attack or ability,
        /// report intermediate hits, fire projectiles.</summary>
        public void Locator(AnimPlayer player, AnimLocator locator)
        {
            LocatorPosted?.Invoke(this, locator);

            // "ability" and "action" locators land the effect at that frame instead of at the end.
            if (locator.Name == "ability" || locator.Name == "action")
            {
                TryPostAttackEffectDone();
            }
            if (locator.Name == "hit")
            {
                bool noIntermediateHit = true;
                // Scans every locator of the current animation for one with this locator's name;
                // finding one raises IntermediateHit instead of delivering.
                foreach (AnimLocator hitLocator in player.Animation.GetLocatorsUpToFrame(int.MaxValue))
                    if (hitLocator.Name == locator.Name) noIntermediateHit = false;
                if (noIntermediateHit) TryPostAttackEffectDone();
                else IntermediateHit?.Invoke(this);
            }
            // Each "projectile" locator spawns one shot, so an animation can fire several.
            if (locator.Name == "projectile") Fire(locator);
        }

        private void Fire(AnimLocator loc)
        {
            var go = new GameObject("projectile");
            go.transform.eulerAngles = SpriteNode.V(BoardLayout.UnitEuler);
            go.transform.position = transform.position;
            // Translate works in the object's own rotated frame, so the locator offset follows the
            // board's unit rotation and DirectionMod.
            go.transform.Translate(SpriteNode.V(
                UnitArt.LocatorOffset(DirectionMod, loc, 1f)));

            var projectile = new Projectile { Go = go, Node = new SpriteNode(go.transform, "projectile"), Siege = IsSiege() };
            projectile.Start = go.transform.position;
            // The shot aims 0.2 above the projectile target that UnitAttack worked out.
            projectile.End = new Vector3(projectileAttackTo.x, projectileAttackTo.y + 0.2f, projectileAttackTo.z);

            float speed = Mathf.Abs(projectile.Start.z - projectile.End.z);
            // Example: a Z distance of 4 gives 4 * 0.08 = 0.32 s normally; a fast shot gives (0.05
            // + 1) * 0.08 = 0.084 s.
            if (isFastProjectile) speed = 0.05f + speed / 4f;
            projectile.StartZ = projectile.Start.z;
            projectile.EndZ = projectile.End.z;
            // Siege shots always fly for 1.2 s, whatever the distance.
            projectile.Time = projectile.Siege ? 1.2f : speed * 0.08f;
            projectiles.Add(projectile);
        }

        /// <summary>Siege units lob their projectiles: tag override, else projectile
        /// structures.</summary>
        private bool IsSiege()
        {
            // The siege tag wins over the no-siege tag; with neither, only projectile structures
            // lob.
            if (Card.Tags.ContainsKey("unit_siege")) return true;
            if (Card.Tags.ContainsKey("unit_no_siege")) return false;
            return isProjectile && Card.IsStructure;
        }

        private void UpdateProjectiles(float dt)
        {
            Vec3 scale = UnitArt.RenderScale(DirectionMod, modifier, 1f);
            Vector3 offset = SpriteNode.V(UnitArt.DrawOffset(modifier, Column, 1f));
            // Walks backwards so RemoveAt on an arrived shot does not skip the next one.
            for (int i = projectiles.Count - 1; i >= 0; i--)
            {
                Projectile p = projectiles[i];
                p.Elapsed += dt;
                // A zero flight time counts as arrived on the first step.
                float t = p.Time > 0f ? Mathf.Clamp01(p.Elapsed / p.Time) : 1f;
                if (p.Siege)
                {
                    // siege shot: parabolic arc on the way to the target
                    float h = -p.Start.y + (-10f * t - -10f * (t * t));
                    p.Go.transform.position = new Vector3(Mathf.Lerp(p.Start.x, p.End.x, t), -h,
                        Mathf.Lerp(p.Start.z, p.End.z, t));
                }
                else
                {
                    // Straight shots move only along Z and keep their spawn X and Y.
                    p.Go.transform.position = new Vector3(p.Go.transform.position.x,
                        p.Go.transform.position.y, Mathf.Lerp(p.StartZ, p.EndZ, t));
                }

                // The shared projectile player advances once for each shot in flight during this
                // step.
                projectileAnim.UpdateOnly(dt);
                p.Node.Place(offset, SpriteNode.V(scale));
                FrameMesh mesh = projectileAnim.CurrentMesh;
                // Projectiles draw with the body's normal material and the art's meshes.
                p.Node.Show(mesh == null ? null : art.MeshFor(mesh), normalMaterial);

                // Siege shots count as arrived at 0.9999 instead of 1.
                if (t >= (p.Siege ? 0.9999f : 1f))   // arrived
                {
                    projectiles.RemoveAt(i);
                    Destroy(p.Go);
                    ProjectileDone();
                }
            }
        }

        /// <summary>
        /// Lands the effect, then spawns impact visuals at the projectile target, picked by card
        /// tag, by card name, or a default.
        /// </summary>
        private void ProjectileDone()
        {
            // Delivery comes first, so the card that returns early below still lands its effect.
            TryPostAttackEffectDone();
            if (Card.Name == "Magnetizer") return;       // special cases

            int renderQueue = UnitArt.UnitRenderQueue(Row);
            Vector3 hitAt = projectileAttackTo;
            bool quake = IsSiege();
            // "anim_hit" holds comma-separated effect names; Effect trims each one, so "a, b"
            // plays "a" and "b".
            if (Card.Tags.TryGetValue("anim_hit", out string hit))
            {
                foreach (string effect in hit.Split(','))
                    Effect(effect, renderQueue + 1, hitAt + new Vector3(0f, 0.25f, 0f), 0.15f);
            }
            else if (Card.Name == "Destroyer")
            {
                Effect("transp", renderQueue - 2, hitAt, 0.25f);
                Effect("MushroomExplosion1/back", renderQueue - 1, hitAt, 0.25f);
                Effect("MushroomExplosion1/mid", renderQueue + 1, hitAt, 0.25f);
                Effect("MushroomExplosion1/front", renderQueue + 2, hitAt, 0.25f);
            }
            else if (Card.Name == "Hellspitter Mortar")
            {
                hitAt = new Vector3(hitAt.x, hitAt.y + 0.4f, hitAt.z);
                Effect("transp", renderQueue - 2, hitAt, 0.15f);
                Effect("gunpowder_explosion_1", renderQueue + 1, hitAt, 0.117f);
            }
            else if (Card.Name == "Catapult of Goo")
            {
                // This card's splash replaces the ground dust that siege shots otherwise add.
                quake = false;
                Effect("transp", renderQueue - 2, hitAt, 0.15f);
                Effect("slime", renderQueue + 1, hitAt, 0.5f);
            }
            else
            {
                Effect("hit_effects", renderQueue + 1, hitAt, 0.65f);
            }
            // Siege shots add a large dust puff at the impact point.
            if (quake) Effect("dust-puff-big", renderQueue + 1, hitAt, 0.25f);
        }

        private EffectView Effect(string asset, int renderQueue, Vector3 at, float scale)
        {
            // Effects use the unit's rotation and mirroring, uniform scale and the given render
            // queue.
            return EffectView.Create(asset.Trim(), at, SpriteNode.V(BoardLayout.UnitEuler),
                DirectionMod, Vector3.one * scale, renderQueue);
        }

        // ---------------------------------------------------------------

        /// <summary>Small effect on the unit when an enchantment is added, a curse effect
        /// when cursed.</summary>
        public void PlayEnchantmentAnim(IEnumerable<string> enchantTags)
        {
            // Effects appear slightly left of and above the unit's position.
            Vector3 pos = transform.position;
            Vector3 at = new Vector3(pos.x - 0.15f, pos.y + 0.25f, pos.z);
            int rq = UnitArt.UnitRenderQueue(Row);
            foreach (string tag in enchantTags)
            {
                // Any "curse" tag plays only the curse effect and skips the enchantment pair.
                if (tag == "curse") { Effect("curse", rq + 1, at, 0.15f); return; }
            }
            // Front above and back below the unit's queue, so the effect wraps around the body.
            Effect("enchantment-front", rq + 1, at, 0.3f);
            Effect("enchantment-back", rq - 1, at, 0.3f);
        }

        public void Heal()
        {
            // The flash begins 0.3 s from now and fades over the next 0.3 s (see RenderUnit).
            healTime = Time.time + 0.3f;
        }

        // ---------------------------------------------------------------

        private void PlaySummonEffect(string id, int relativeQueue)
        {
            Vec3 off = UnitArt.SummonEffectOffset;
            var summonEffect = EffectView.Create(id,
                transform.position + SpriteNode.V(off), SpriteNode.V(BoardLayout.UnitEuler),
                DirectionMod, Vector3.one * 0.5f, UnitArt.UnitRenderQueue(Row) + relativeQueue, false, id,
                0, UpdateSummonAnim);
            // A failed create is not tracked, so a unit whose effects all fail skips the summon
            // sequence.
            if (summonEffect != null) summonAnims.Add(summonEffect);
        }

        /// <summary>
        /// Advances the summon state when a summon effect reports back; returns false once the
        /// sequence is finished or off.
        /// </summary>
        private bool UpdateSummonAnim(EffectView effect)
        {
            if (summonState == SummonState.Done || summonState == SummonState.None) return false;

            string name = effect.EffectName;
            // Only the front end effect ends the sequence; the back effects never drive a change.
            if (summonState == SummonState.PlayDone && name == "summon1-front-end")     // end anim done
            {
                RemoveSummonAnims(true);
                EffectDonePoint?.Invoke(this);
                summonState = SummonState.Done;
            }
            // Only the front start or the loop effect can move the state on.
            if (summonState == SummonState.PlayLoop &&
                (name == "summon1-front-start" || name == "summon1-loop"))
            {
                // start/loop anim done — loop until the unit art is loaded
                if (previewLoaded || animLoaded) summonState = SummonState.PlayEnd;
                else
                {
                    // Art still missing: the old effects go and a fresh loop effect plays, which
                    // reports back here again.
                    RemoveSummonAnims(false);
                    PlaySummonEffect("summon1-loop", 1);
                }
            }
            // Reached in the same call that set PlayEnd, so the unit appears as the end effects
            // start.
            if (summonState == SummonState.PlayEnd)
            {
                visible = true;
                RemoveSummonAnims(false);
                PlaySummonEffect("summon1-front-end", 1);
                PlaySummonEffect("summon1-back-end", -1);
                summonState = SummonState.PlayDone;
            }
            return true;
        }

        private void RemoveSummonAnims(bool removeEndAnims)
        {
            foreach (var e in summonAnims)
            {
                if (e == null) continue;
                // With removeEndAnims false, "-end" effects are not destroyed but are still
                // dropped from the list by the Clear below.
                if (!removeEndAnims && e.EffectName.Contains("-end")) continue;
                Destroy(e.gameObject);
            }
            summonAnims.Clear();
        }

        // ---------------------------------------------------------------

        private void Update()
        {
            // Unity calls this every frame; Tick is public so callers can also step the view by
            // hand.
            Tick(Time.deltaTime);
        }

        public void Tick(float dt)
        {
            // Steps by index because Step may mark other tweens finished; removal waits until all
            // have stepped.
            for (int i = 0; i < tweens.Count; i++) tweens[i].Step(this, dt);
            tweens.RemoveAll(t => t.Finished);

            // Example: a timer of 0 is still at least 0, so the next Tick takes it below zero and
            // starts the attack.
            if (preAttackTimer >= 0f)
            {
                preAttackTimer -= dt;
                if (preAttackTimer < 0f)
                {
                    preAttackTimer = -1f;
                    PreAttackTweenComplete();
                }
            }

            // Rendering runs after the tweens, so the body is drawn at this frame's Z.
            RenderUnit(dt);
            if (projectiles.Count > 0) UpdateProjectiles(dt);
        }

        /// <summary>Draw the unit and its shadow at the current position.</summary>
        private void RenderUnit(float dt)
        {
            // A unit with no art, or one still hidden by its summon effects, draws nothing.
            if ((!animLoaded && !previewLoaded) || !visible || art == null)
            {
                body?.Hide();
                shadow?.Hide();
                return;
            }

            // The animation advances only while the unit is drawn.
            animPlayer.UpdateOnly(dt);

            Vec3 scaleV = UnitArt.RenderScale(DirectionMod, modifier, 1f);
            Vec3 offset = UnitArt.DrawOffset(modifier, Column, 1f);
            Vec3 shadowOffset = UnitArt.ShadowOffset(offset);

            Material m = normalMaterial;
            // A hit flash outranks a heal flash, and the heal waits until the hit is over.
            if (hitTime != 0f)
            {
                // Resolves Damage's explosion marker to this frame's time.
                if (hitTime == -99999.9f) hitTime = Time.time;
                float elapsed = Time.time - hitTime;
                if (elapsed > hitTimeMax) hitTime = 0f;
                else
                {
                    m = hitMaterial;
                    float t = elapsed / hitTimeMax;
                    // Example with 0.1 s: at 0.05 s, t = 0.5 and the mix is 4 · 0.25 = 1; it is 0
                    // at both ends.
                    hitMaterial.SetFloat("_Lerp", 4f * (t - t * t));    // parabola, peaks at 100% mix
                }
            }
            else if (healTime != 0f)
            {
                float elapsed = Time.time - healTime;
                // healTime lies 0.3 s in the future, so the first 0.3 s show no tint; after that
                // the mix falls from 1 to 0 over 0.3 s.
                if (elapsed > 0f)
                {
                    if (elapsed > 0.3f) healTime = 0f;
                    else
                    {
                        m = healMaterial;
                        healMaterial.SetFloat("_Lerp", 1f - elapsed / 0.3f);
                    }
                }
            }

            // With no current frame mesh the body and shadow get a null mesh.
            FrameMesh mesh = animPlayer.CurrentMesh;
            Mesh unityMesh = mesh == null ? null : art.MeshFor(mesh);
            body.Place(SpriteNode.V(offset), SpriteNode.V(scaleV));
            body.Show(unityMesh, m);
            // The shadow draws the same mesh at an offset and scale derived from the body's, in
            // the shadow colour.
            shadow.Place(new Vector3(offset.X + shadowOffset.X, offset.Y + shadowOffset.Y, offset.Z + shadowOffset.Z),
                SpriteNode.V(UnitArt.ShadowScale(scaleV)));
            shadow.Show(unityMesh, shadowMaterial);
        }

        // ---------------------------------------------------------------

        private static float Linear(float start, float end, float t) => Easing.Linear(start, end, t);
        private static float EaseOutQuad(float start, float end, float t) => Easing.EaseOutQuad(start, end, t);

        private delegate float Ease(float start, float end, float t);

        /// <summary>
        /// Queues a Z tween; unless keep is set it first marks every existing tween finished, so
        /// their Done callbacks never run.
        /// </summary>
        private void MoveZ(float to, float seconds, float delay, Ease ease, Action done = null, bool keep = false)
        {
            if (!keep)
                foreach (var t in tweens) t.Finished = true;
            tweens.Add(new ZTween { To = to, Duration = seconds, Delay = delay, Ease = ease, Done = done });
        }

        /// <summary>Stops every running move tween.</summary>
        public void StopTweens()
        {
            // Stopped tweens are dropped on the next Tick, and their Done callbacks do not run.
            foreach (var t in tweens) t.Finished = true;
        }

        private void DestroyMaterials()
        {
            if (normalMaterial != null) Destroy(normalMaterial);
            if (hitMaterial != null) Destroy(hitMaterial);
            if (healMaterial != null) Destroy(healMaterial);
            if (shadowMaterial != null) Destroy(shadowMaterial);
        }

        /// <summary>
        /// Destroys the summon effects and projectiles this view created and its four materials
        /// along with it.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var e in summonAnims) if (e != null) Destroy(e.gameObject);
            foreach (var p in projectiles) if (p.Go != null) Destroy(p.Go);
            DestroyMaterials();
        }
    }
}
