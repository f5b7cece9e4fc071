namespace GiftForPlayerOne.OneShot
{
    using UnityEngine;

    /// <summary>
    /// Dresses the capsule folk in pixel-art sprites.
    ///
    /// Every capsule named "Figure" has its renderer turned off and gets a child
    /// sprite, animated by <see cref="NpcSprite"/>, scaled back out of the capsule's
    /// own scale.  The sheet is chosen by the capsule's colour code: the pale grey
    /// ones become translucent faceless rabbits, the sand-coloured ones on the near
    /// side too; everyone else gets an animal picked from the capsule's position.
    /// </summary>
    public static class NpcDresser
    {
        public const string ChildName = "PixelFigure";
        static readonly string[] Species = { "rabbit", "bear", "cat", "dog" };

        /// <summary>Dresses every folk capsule in the scene.</summary>
        public static int DressAll(Material material)
        {
            int n = 0;
            // Includes inactive objects, so figures hidden at load are dressed too.
            foreach (MeshRenderer mr in Object.FindObjectsByType<MeshRenderer>(FindObjectsInactive.Include))
            {
                if (mr.gameObject.name != "Figure")
                {
                    continue;
                }
                MeshFilter mf;
                if (!mr.TryGetComponent(out mf) || mf.sharedMesh == null ||
                    !mf.sharedMesh.name.Contains("Capsule"))
                {
                    continue;
                }
                // The child marker makes the call repeatable without dressing a figure twice.
                if (mr.transform.Find(ChildName) != null)
                {
                    continue; // already dressed
                }
                if (Dress(mr, material))
                {
                    n++;
                }
            }
            return n;
        }

        public static int Count()
        {
            return Object.FindObjectsByType<NpcSprite>(FindObjectsInactive.Include).Length;
        }

        static bool Dress(MeshRenderer mr, Material material)
        {
            Transform host = mr.transform;
            Color color = mr.sharedMaterial != null && mr.sharedMaterial.HasProperty("_BaseColor")
                ? mr.sharedMaterial.GetColor("_BaseColor") : Color.gray;
            Vector3 lossy = host.lossyScale;
            // A unit capsule is 2 units tall, so its world height is twice the y scale.
            float height = Mathf.Abs(lossy.y) * 2f;
            string hex = ColorUtility.ToHtmlStringRGB(color);
            bool ghost = hex == "B8BCC4";
            bool rabbit = hex == "D8D2C4" && host.position.x < 110f;
            // A deterministic hash of position and size: the same figure always gets the same
            // animal and phase across loads.
            int slot = Mathf.Abs(Mathf.RoundToInt(host.position.x * 7.1f + host.position.z * 13.7f + height * 31f));
            string sheet = ghost || rabbit ? "npc_rabbit_faceless" : "npc_" + Species[slot % Species.Length];
            Sprite[] frames = OneShotAssets.Sheet(sheet);
            // NpcSprite needs six frames; with a short sheet the capsule is left visible and
            // undressed.
            if (frames.Length < 6)
            {
                return false;
            }
            mr.enabled = false;
            GameObject child = new GameObject(ChildName);
            child.transform.SetParent(host, false);
            float size = height * 1.25f / 2f;
            // Divides out the host's world scale so the sprite's size depends only on the capsule
            // height, at 1.25 times its half-height.
            child.transform.localScale = new Vector3(size / Mathf.Abs(lossy.x), size / Mathf.Abs(lossy.y),
                1f / Mathf.Abs(lossy.z));
            // Local -1 on y is the bottom of a unit capsule, so the sprite's pivot sits at the
            // feet.
            child.transform.localPosition = new Vector3(0f, -1f, 0f);
            SpriteRenderer sr = child.AddComponent<SpriteRenderer>();
            sr.sharedMaterial = material;
            sr.color = ghost ? new Color(0.85f, 0.87f, 0.92f, 0.55f) : Color.Lerp(color, Color.white, 0.15f);
            // Figures farther back (z above 1.5) draw beneath the nearer ones.
            sr.sortingOrder = host.position.z > 1.5f ? 5 : 15;
            // The phase ranges from 0 to about 12.6; it also decides the starting facing in Awake.
            child.AddComponent<NpcSprite>().Configure(frames, (slot % 97) * 0.13f);
            return true;
        }
    }
}
