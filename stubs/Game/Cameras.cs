/* Stand-in for the game's player camera rig: the local Player, the PlayerCamera and MainCam marker
 * components on the main camera, the PlayerCamerasManager service that maps players to cameras,
 * and CameraMovement, which keeps the camera inside the map's radius and under its height limit. */
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace TFBGames
{
    /// <summary>A player of the game; Me is the one at this machine.</summary>
    public sealed class Player
    {
        public static readonly Player Me = new Player();

        private Player() { }
    }

    /// <summary>Marks the camera object a player looks through.</summary>
    public class PlayerCamera : MonoBehaviour { }

    /// <summary>The scene's service that knows each player's camera.</summary>
    public class PlayerCamerasManager
    {
        public Dictionary<Player, PlayerCamera> Cameras { get; } = new Dictionary<Player, PlayerCamera>();

        /// <summary>The MainCam on the player's camera object, or null when the player has none.</summary>
        public MainCam GetMainCam(Player player)
        {
            PlayerCamera cam;
            if (player == null || !Cameras.TryGetValue(player, out cam) || cam == null) return null;
            return cam.GetComponent<MainCam>();
        }
    }
}

namespace Landfall.TABS
{
    /// <summary>Marks the game's main camera object.</summary>
    public class MainCam : MonoBehaviour { }

    /// <summary>
    /// Holds the camera inside the map: each frame it pulls the camera back to within
    /// m_mapRadius of the map centre (the origin) on the ground plane, and down to the lower of
    /// m_maxHeight and m_mapRadius × mapRadiusYMultiplier. Raising those fields lets it go further.
    /// </summary>
    public class CameraMovement : MonoBehaviour
    {
        private float m_mapRadius;
        private float m_mapRadiusSqr;
        private float mapRadiusYMultiplier;
        private float m_maxHeight;

        internal void SetLimits(float radius, float radiusYMultiplier, float maxHeight)
        {
            m_mapRadius = radius;
            m_mapRadiusSqr = radius * radius;
            mapRadiusYMultiplier = radiusYMultiplier;
            m_maxHeight = maxHeight;
        }

        private void Update()
        {
            Vector3 p = transform.position;
            Vector3 flat = new Vector3(p.x, 0f, p.z);
            // The squared radius saves a square root on the common, inside-the-map path.
            if (flat.sqrMagnitude > m_mapRadiusSqr) flat = flat.normalized * m_mapRadius;
            float top = Mathf.Min(m_maxHeight, m_mapRadius * mapRadiusYMultiplier);
            Vector3 held = new Vector3(flat.x, Mathf.Min(p.y, top), flat.z);
            if ((held - p).sqrMagnitude > 0f) transform.position = held;
        }
    }
}
