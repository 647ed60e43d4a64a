/*
 * Draws a semaphore on the board as a sprite set beside its grid point and coloured from a visual
 * state plus the semaphore's activity and allocation. Awake caches the renderer, the collider and
 * the shared colour set, so it must run before any Refresh. InitSemaphore stores the grid point,
 * and UpdateDirection mirrors the sprite and collider for the semaphore's direction. Each state
 * method stores State and then calls Refresh, which applies the colour from DetermineColor, the
 * offset position and a sprite chosen by acting and shunting. Hovering over an active, free
 * semaphore in Normal state highlights it as a route destination, and leaving sets it back to
 * Normal.
 */
using Game.Railroad;
using Pool;
using UnityEngine;

namespace Game.Board
{
    [RequireComponent(typeof(SpriteRenderer), typeof(BoxCollider))]
    public class BoardSemaphore : PooledObject, Highlightable
    {
        private Vector3 scaledPoint;
        private SpriteRenderer spriteRenderer;
        private Colors colors;
        private BoxCollider boxCollider;

        public Sprite generalMainSemaphoreSprite;
        public Sprite generalShuntingSemaphoreSprite;
        public Sprite generalNotActingSemaphoreSprite;
        [SerializeField] public Semaphore Semaphore;
        private float colliderCenterX;

        public Vector2 Point { get; private set; }

        /// <summary>
        /// The getter shifts the stored point 24 units along x, to the side that depends on
        /// direction. For example, a stored x of 100 gives 124 for West and 76 for any other
        /// direction. The setter stores the point without the shift, so the shift is applied on
        /// every read.
        /// </summary>
        private Vector3 ScaledPoint
        {
            get
            {
                return Semaphore.Direction == RailroadDirection.West
                    ? new Vector3(scaledPoint.x + 24f, scaledPoint.y, scaledPoint.z)
                    : new Vector3(scaledPoint.x - 24f, scaledPoint.y, scaledPoint.z);
            }
            set => scaledPoint = value;
        }

        private Sprite MainSemaphoreSprite => generalMainSemaphoreSprite;
        private Sprite ShuntingSemaphoreSprite => generalShuntingSemaphoreSprite;
        private Sprite NotActingSemaphoreSprite => generalNotActingSemaphoreSprite;
        public VisualState State { get; private set; }

        public void Awake()
        {
            spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            boxCollider = GetComponentInChildren<BoxCollider>();

            colors = GameController.Current.Colors;

            // Cached once so UpdateDirection can mirror from the original value; reading
            // boxCollider.center later would flip an already flipped center back and forth.
            colliderCenterX = boxCollider.center.x;
        }

        public void UpdateDirection()
        {
            if (Semaphore.Direction == RailroadDirection.West)
            {
                spriteRenderer.flipX = true;
                boxCollider.center = new Vector3(-colliderCenterX, boxCollider.center.y, boxCollider.center.z);
            }
            else
            {
                boxCollider.center = new Vector3(colliderCenterX, boxCollider.center.y, boxCollider.center.z);
                spriteRenderer.flipX = false;
            }

            Refresh();
        }

        public void InitSemaphore(Vector2 point)
        {
            // Only stores the positions; the transform is not moved until the next Refresh assigns
            // ScaledPoint.
            ScaledPoint = GameBoard.ScalePoint(point, SemaphoreMetrics.SemaphoreElevation);
            Point = point;
        }

        public void Refresh()
        {
            // With no Semaphore attached the renderer and transform are left untouched.
            if (Semaphore == null)
                return;

            // The renderer is enabled on every refresh, so Hidden still draws the sprite, only in
            // NonActiveColor.
            spriteRenderer.enabled = true;

            spriteRenderer.color = DetermineColor();

            transform.position = ScaledPoint;

            // A semaphore that is not acting always gets the not-acting sprite, whatever its
            // shunting flag; only acting ones choose between the shunting and main sprites.
            if (!Semaphore.IsActing)
                spriteRenderer.sprite = NotActingSemaphoreSprite;
            else
                spriteRenderer.sprite = Semaphore.IsShunting ? ShuntingSemaphoreSprite : MainSemaphoreSprite;
        }


        public bool IsHighlighted()
        {
            return State == VisualState.HighlightedForRouteDestination;
        }

        public Vector3 GetPosition()
        {
            // Returns the direction-shifted point, the same one Refresh moves the transform to.
            return ScaledPoint;
        }

        public void Hide()
        {
            State = VisualState.Hidden;
            Refresh();
        }

        public void PossibleToBuy()
        {
            State = VisualState.PossibleToBuy;
            Refresh();
        }

        public void PossibleToRoute()
        {
            State = VisualState.PossibleRouteDestination;
            Refresh();
        }

        public void HighlightForRoute()
        {
            State = VisualState.HighlightedForRouteDestination;
            Refresh();
        }

        public void HighlightForBuild()
        {
            State = VisualState.HighlightedForBuy;
            Refresh();
        }

        public void Deselect()
        {
            State = VisualState.Normal;
            Refresh();
        }

        public void Select()
        {
            State = VisualState.Selected;
            Refresh();
        }


        public void Clear()
        {
            // Destroys the attached Semaphore component and then returns this board object to its
            // pool.
            Destroy(Semaphore);
            ReturnToPool();
        }

        public void SetName(string nodeName)
        {
            name = nodeName;
        }

        public Bounds GetBounds()
        {
            return spriteRenderer.bounds;
        }

        private void OnMouseEnter()
        {
            // Hover highlights only a semaphore that is active, in Normal state and Free;
            // selected, buy-state or allocated semaphores are not changed.
            if (Semaphore.Active)
                if (State == VisualState.Normal)
                    if (Semaphore.AllocationState == Node.State.Free)
                    {
                        HighlightForRoute();
                    }
        }

        private void OnMouseExit()
        {
            // Restores Normal, not the prior state, so a semaphore highlighted by
            // HighlightForRoute also drops to Normal when the pointer leaves.
            if (State == VisualState.HighlightedForRouteDestination)
            {
                Deselect();
            }
        }

        /// <summary>
        /// An inactive semaphore is forced to NonActiveColor in the Normal, Selected and route
        /// states, because overrideState stays true there. The buy states and Hidden keep their own
        /// colour even when inactive. For example, an inactive Selected semaphore shows
        /// NonActiveColor, while an inactive PossibleToBuy one shows PossibleBuildColor.
        /// </summary>
        private Color DetermineColor()
        {
            if (Semaphore == null)
            {
                return colors.DefaultColor;
            }

            // Any State the switch does not match keeps DefaultColor and still goes through the
            // inactive override.
            var color = colors.DefaultColor;
            var overrideState = true;

            switch (State)
            {
                case VisualState.Normal:
                    color = Semaphore.AllocationState == Node.State.Allocated
                        ? colors.AllocatedColor
                        : colors.DefaultColor;
                    break;

                case VisualState.Selected:
                    color = colors.SemaphoreSelectedColor;
                    break;
                case VisualState.PossibleRouteDestination:
                    color = colors.PossibleColor;
                    break;
                case VisualState.HighlightedForRouteDestination:
                    color = colors.HighlightedColor;
                    break;
                case VisualState.HighlightedForBuy:
                    color = colors.HighlightedColor;
                    overrideState = false;
                    break;
                case VisualState.PossibleToBuy:
                    color = colors.PossibleBuildColor;
                    overrideState = false;
                    break;
                case VisualState.Hidden:
                    color = colors.NonActiveColor;
                    overrideState = false;
                    break;
            }

            if (overrideState && !Semaphore.Active)
            {
                return colors.NonActiveColor;
            }

            return color;
        }
    }
}
