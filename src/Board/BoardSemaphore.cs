/*
 * Shows one railroad semaphore as a sprite. The sprite's image follows its acting, shunting and
 * zoom state, and its tint follows its VisualState. State setters store the state and call
 * Refresh, which re-tints, repositions and picks the sprite. Update also calls Refresh whenever
 * the camera zoom changes, since the sprite set depends on the zoom. UpdateDirection flips the
 * sprite and collider for west-facing semaphores, and the Semaphore field must be set before it or
 * the hover handlers run.
 */
using System;
using Pool;
using UnityEngine;

namespace Game.Board
{
    public class BoardSemaphore : PooledObject, Highlightable
    {
        private Vector3 Point
        {
            // The stored point is shifted 24 units, right for west-facing semaphores and left
            // otherwise. The setter keeps the unshifted value, so a later direction change moves
            // the sprite correctly on the next Refresh.
            get { return Semaphore.Direction == Railroad.RailroadDirection.West
                      ? new Vector3(point.x + 24, point.y, point.z)
                      : new Vector3(point.x - 24, point.y, point.z); }
            set { point = value; }
        }

        private Vector3 point;
        private SpriteRenderer spriteRenderer;
        private Colors colors;

        [NonSerialized]
        public BoxCollider Colider;
        public Sprite generalMainSemaphoreSprite;
        public Sprite levelOneMainSemaphoreSprite;
        public Sprite generalShuntingSemaphoreSprite;
        public Sprite levelOneShuntingSemaphoreSprite;
        public Sprite generalNotActingSemaphoreSprite;
        public Sprite levelOneNotActingSemaphoreSprite;

        /// <summary>
        /// The level-one sprites are used when the zoom shows tracks one pixel high, which is the
        /// most zoomed-out level.
        /// </summary>
        private Sprite MainSemaphoreSprite { get { return IsLevelOne() ? levelOneMainSemaphoreSprite : generalMainSemaphoreSprite; } }
        private Sprite ShuntingSemaphoreSprite { get { return IsLevelOne() ? levelOneShuntingSemaphoreSprite : generalShuntingSemaphoreSprite; } }
        private Sprite NotActingSemaphoreSprite { get { return IsLevelOne() ? levelOneNotActingSemaphoreSprite : generalNotActingSemaphoreSprite; } }


        [SerializeField]
        public Railroad.Semaphore Semaphore;
        private float oldZoom;
        private float colliderCenterX;

        public VisualState State { get; private set; }

        void Awake()
        {
            spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            Colider = GetComponentInChildren<BoxCollider>();
            colors = FindObjectOfType<Colors>();
            // Keeps the collider center's x from the prefab, so UpdateDirection mirrors it from
            // the original value rather than from an already flipped one.
            colliderCenterX = Colider.center.x; 
        }

        void Update()
        {
            // oldZoom starts at 0, so the first Update with a nonzero zoom refreshes the sprite
            // for the current zoom.
            if (oldZoom != BoardCamera.Zoom)
            {
                Refresh();
                oldZoom = BoardCamera.Zoom;
            }
        }

        public void UpdateDirection()
        {
            if (Semaphore.Direction == Railroad.RailroadDirection.West)
            {
                spriteRenderer.flipX = true;
                Colider.center = new Vector3(-colliderCenterX, Colider.center.y, Colider.center.z);
            }
            else
            {
                Colider.center = new Vector3(colliderCenterX, Colider.center.y, Colider.center.z);
                spriteRenderer.flipX = false;
            }
            Refresh();
        }

        public void InitSempahre(Vector3 point)
        {
            Point = point;
        }

        public void Refresh()
        {
            // Refresh is skipped until a Semaphore is assigned. Otherwise it re-enables the sprite
            // and reapplies color, position and sprite choice in one pass.
            if (Semaphore == null)
                return;
            spriteRenderer.enabled = true;
            spriteRenderer.color = DetermineColor();
            transform.position = Point;
            if (!Semaphore.IsActing)
            {
                spriteRenderer.sprite = NotActingSemaphoreSprite;
            }
            else
            {
                spriteRenderer.sprite = Semaphore.IsShunting ? ShuntingSemaphoreSprite : MainSemaphoreSprite;
            }
            
        }

        private bool IsLevelOne()
        {
            return BoardCamera.TrackPixelHeight(BoardCamera.Zoom) == 1;
        }

        public bool IsHighlighted() {
            return State == VisualState.HighlightedForRouteDestination;
        }

        public Vector3 GetPosition() {
            return Point;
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

        public void HighlightForBuild() {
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

        /// <summary>
        /// Destroys the linked Semaphore object, then returns this view to the pool.
        /// </summary>
        public void Clear()
        {
            UnityEngine.Object.Destroy(Semaphore);
            ReturnToPool();
        }

        #region Highlighting
        /// <summary>
        /// Hover highlights only an active, free semaphore in Normal state. Leaving the highlight
        /// returns it to Normal.
        /// </summary>
        void OnMouseEnter()
        {
            if (Semaphore.Active && State == VisualState.Normal && Semaphore.AllocationState == Railroad.Node.State.Free)
                HighlightForRoute();
        }

        void OnMouseExit()
        {
            if (State == VisualState.HighlightedForRouteDestination)
                Deselect();
        }
        #endregion

        #region Color Stuff
        /// <summary>
        /// The state chooses the base color. An inactive semaphore then shows NonActiveColor in
        /// every state except the two buy states, which keep their buy colors. In Normal, only
        /// Allocated tints it, and other allocation states keep the default.
        /// </summary>
        private Color DetermineColor()
        {
            if (Semaphore == null)
                return colors.DefaultColor;

            Color color = colors.DefaultColor;
            bool checkActive = true;
            switch (State)
            {
                case VisualState.Normal:
                    if (Semaphore.AllocationState == Railroad.Node.State.Allocated) {
                        color = colors.AllocatedColor;
                    } else {
                        color = colors.DefaultColor;
                    }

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
                    checkActive = false;
                    break;
                case VisualState.PossibleToBuy:
                    color = colors.PossibleBuildColor;
                    checkActive = false;
                    break;
            }
            if (checkActive && !Semaphore.Active)
                return colors.NonActiveColor;
            return color;
        }

        #endregion
    }
}
