using UnityEngine;

namespace GiftForPlayerOne
{
    /// <summary>
    /// Sizes a zone's own collider so it spans between anchors.
    ///
    /// <para>A checkpoint, a wrap band, a respawn point: they all just mark a region along the level, and
    /// a bit of geometry can say that more directly than arithmetic — <b>set where the region ends and look
    /// at it</b>.</para>
    /// <list type="bullet">
    /// <item>The <b>left</b> and <b>right</b> anchors give the X edges of the box.</item>
    /// <item>The <b>top</b> and <b>bottom</b> anchors give the Y edges.</item>
    /// </list>
    /// <para>Any of them can be left empty and the box keeps whatever it had for that edge. The fit runs
    /// in <see cref="Awake"/>, and <see cref="Fit"/> can be called again whenever the anchors move.</para>
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(BoxCollider2D))]
    public sealed class ZoneSpan2D : MonoBehaviour
    {
        [Tooltip("Left edge follows this anchor's X.")]
        [SerializeField] private Transform left;
        [Tooltip("Right edge follows this anchor's X.")]
        [SerializeField] private Transform right;
        [Tooltip("Top edge follows this anchor's Y.")]
        [SerializeField] private Transform top;
        [Tooltip("Bottom edge follows this anchor's Y.")]
        [SerializeField] private Transform bottom;

        [SerializeField] private Color gizmoColor = new Color(0.55f, 0.75f, 1f, 1f);

        private BoxCollider2D box;

        private void Awake()
        {
            Fit();
        }

        /// <summary>Recompute the collider from the anchors. Safe to call any time.</summary>
        public void Fit()
        {
            // Fit is public and can run before Awake, so the collider is fetched on first use.
            if (box == null)
            {
                box = GetComponent<BoxCollider2D>();
            }

            // With no anchors at all, the box is left exactly as it is.
            if (box == null || (left == null && right == null && top == null && bottom == null))
            {
                return;
            }

            // Start from the box's current edges in world space; an empty anchor keeps its edge.

            Vector2 origin = (Vector2)transform.position + box.offset;
            // Edges are read as offset plus half the size from the position, so the transform is
            // taken as unscaled.
            float   minX   = origin.x - box.size.x * 0.5f;
            float   maxX   = origin.x + box.size.x * 0.5f;
            float   minY   = origin.y - box.size.y * 0.5f;
            float   maxY   = origin.y + box.size.y * 0.5f;

            if (left != null)   { minX = left.position.x; }
            if (right != null)  { maxX = right.position.x; }
            if (top != null)    { maxY = top.position.y; }
            if (bottom != null) { minY = bottom.position.y; }

            // Crossed anchors collapse to zero width at the low edge: left at 5 and right at 3
            // give a width of 0 at x 5.
            if (maxX < minX) { maxX = minX; }
            if (maxY < minY) { maxY = minY; }

            // Size and offset are value types, so they are assigned back whole.
            Vector2 nextSize   = new Vector2(maxX - minX, maxY - minY);
            // The offset is stored relative to the transform's position.
            Vector2 nextOffset = new Vector2((minX + maxX) * 0.5f, (minY + maxY) * 0.5f) - (Vector2)transform.position;
            // Changes under 0.001 units, a squared length of 0.000001, are skipped.
            if ((box.size - nextSize).sqrMagnitude < 0.000001f
                && (box.offset - nextOffset).sqrMagnitude < 0.000001f)
            {
                return; // nothing changed
            }

            box.size   = nextSize;
            box.offset = nextOffset;
        }
    }
}
