// Stand-in for UnityEngine.LayerMask (layer bit masks and the project's fixed layer-name table), written for the .NET build.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// Layer names come from this fixed table, so LayerToName and NameToLayer know only these
        /// entries, whereas Unity reads the names from the project's layer settings.
        /// </summary>
        static readonly string[] layerNames = BuildNames();
        static string[] BuildNames()
        {
            var n = new string[32];
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            // Project layers named by the game's scripts.
            n[8] = "TrackSurface"; n[9] = "TrackBarrier"; n[10] = "RaceCar"; n[11] = "TrackInteractiveElement";
            n[12] = "TrackRespawnVolume"; n[13] = "EnvironmentDetail"; n[14] = "CosmeticTrackBarrier";
            return n;
        }

        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? layerNames[layer] ?? "" : "";
        public static int NameToLayer(string layerName)
        {
            if (layerName == null) return -1;
            for (int i = 0; i < 32; i++) if (layerNames[i] == layerName) return i;
            return -1;
        }
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
        public override string ToString() => m_Mask.ToString();
    }
}
