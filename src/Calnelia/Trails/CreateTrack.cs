/*
 * Turns the array of virtual track surfaces arriving on the input slot into track-surface mesh
 * objects that the generator manages. Refresh reads the inputs and resets the per-run counter and
 * vertex total. It then writes each surface, or size-limited merged groups when Combine is on,
 * through getNewTrackSurface, which reuses or creates pooled resources and applies renderer, layer
 * and hex settings. Finally it deletes pooled resources this run did not claim and can rebuild
 * colliders. Every property setter flags the module dirty, and SaveToScene copies the current
 * results into plain scene objects with their own mesh copies.
 */
#pragma warning disable 0219
using System.Collections.Generic;
using UnityEngine;
using System;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Shapes;
using Calnelia.Trails;
using FluffyUnderware.DevTools;
using FluffyUnderware.DevTools.Extensions;

namespace Calnelia.Trails
{
    [ModuleInfo("Create/Track", ModuleName = "Create Track")]
    /// <summary>
    /// This module creates the actual track.
    /// </summary>
    public class CreateTrack : CGModule
    {
        #region --- INSPECTOR PROPERTIES ---
        /// <summary>
        /// When true, Refresh merges input surfaces into as few meshes as the 65534-vertex cap
        /// allows instead of making one mesh per input; it also enables the GroupMeshes field in
        /// the inspector through canGroupMeshes.
        /// </summary>
        [Tab("General")]
        /// <summary>
        /// Merge meshes
        /// </summary>
        [Tooltip("Merge meshes")]
        [SerializeField]
        private bool m_Combine;
        /// <summary>
        /// When true, Refresh does nothing while the application is playing, so meshes built in the
        /// editor are kept as they are.
        /// </summary>
        [SerializeField]
        private bool m_MakeStatic = false;
        /// <summary>
        /// Assigned to every track-surface object in writeVTrackSurfaceToTrackSurface.
        /// </summary>
        [SerializeField]
        /// <summary>
        /// Gets/Sets the Layer
        /// </summary>
        [Layer]
        private int m_Layer = 0;

        /// <summary>
        /// HexU and HexV are copied into each resource's TrackSurface in getNewTrackSurface; Reset
        /// sets both to 64.
        /// </summary>
        [Tab("Track")]
        /// <summary>
        /// Sets how many quads per hex will be used on the X axis (controls curvature). Only use values that are the power of 2
        /// </summary>
        [SerializeField]
        private int m_HexU;
        /// <summary>
        /// Sets how many quads per hex will be used on the Y axis (controls number of rings). Only use values that are a power of 2
        /// </summary>
        [SerializeField]
        private int m_HexV;
        /// <summary>
        /// Optional replacement point for Light/Reflection probes
        /// </summary>
        [SerializeField]
        private Transform m_AnchorOverride;
        /// <summary>
        /// Merge meshes sharing the same Index
        /// </summary>
        [Tooltip("Merge meshes sharing the same Index")]
        [SerializeField]
        [FieldCondition("canGroupMeshes", true, Action = ActionAttribute.ActionEnum.Enable)]
        private bool m_GroupMeshes = true;
        /// <summary>
        /// Auto is treated like Yes: normals are recalculated unless the input surface already
        /// carries them, and only No skips this.
        /// </summary>
        [SerializeField]
        private CGYesNoAuto m_AddNormals = CGYesNoAuto.Auto;
        /// <summary>
        /// Follows the same rule as AddNormals, but tangents are computed through the resource's
        /// filter and the default is No.
        /// </summary>
        [SerializeField]
        private CGYesNoAuto m_AddTangents = CGYesNoAuto.No;
        /// <summary>
        /// When true, a second UV set is derived from the first UV set for surfaces that bring
        /// none.
        /// </summary>
        [SerializeField]
        private bool m_AddUV2 = true;
        /// <summary>
        /// Generated Track Surface Resource
        /// </summary>
        [SerializeField]
        [CGResourceCollectionManager("TrackSurface", ShowCount = true)]
        private CGTrackSurfaceResourceCollection m_TrackSurfaceResources = new CGTrackSurfaceResourceCollection();

        /// <summary>
        /// These renderer settings are pushed onto a resource's Renderer each time
        /// getNewTrackSurface hands it out, so changes reach existing meshes on the next build.
        /// </summary>
        [Tab("Renderer")]
        /// <summary>
        /// Gets/Sets shadowCastingMode
        /// </summary>
        [SerializeField]
        private UnityEngine.Rendering.ShadowCastingMode m_CastShadows = UnityEngine.Rendering.ShadowCastingMode.On;
        /// <summary>
        /// Gets/Sets receiveShadows
        /// </summary>
        [SerializeField]
        private bool m_ReceiveShadows = true;
        /// <summary>
        /// Set lightProbeUsage
        /// </summary>
        [SerializeField]
        private UnityEngine.Rendering.LightProbeUsage m_LightProbeUsage = UnityEngine.Rendering.LightProbeUsage.BlendProbes;
        [SerializeField, HideInInspector]
        private bool m_UseLightProbes = true;
        /// <summary>
        /// Gets/Sets reflectionProbeUsage
        /// </summary>
        [SerializeField]
        private UnityEngine.Rendering.ReflectionProbeUsage m_ReflectionProbes = UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes;

        /// <summary>
        /// Collider type passed to each resource in UpdateColliders; a resource whose existing
        /// collider doesn't match loses it in getNewTrackSurface.
        /// </summary>
        [Tab("Collider")]
        [SerializeField]
        private CGColliderEnum m_Collider = CGColliderEnum.Mesh;
        /// <summary>
        /// Editable only while a collider type other than None is chosen; when true, Refresh ends
        /// by calling UpdateColliders.
        /// </summary>
        [SerializeField]
        [FieldCondition("m_Collider", CGColliderEnum.None, true, Action = ActionAttribute.ActionEnum.Enable)]
        [Label("Auto Update")]
        private bool m_AutoUpdateColliders = true;
        #endregion

        #region ### PUBLIC PROPERTIES ###
        /// <summary>
        /// Merge meshes
        /// </summary>
		public bool Combine
        {
            get { return m_Combine; }
            // Here and in every setter below, the module is flagged dirty even when the assigned
            // value equals the current one.
            set
            {
                if (m_Combine != value) m_Combine = value;
                Dirty = true;
            }
        }
        /// <summary>
        /// Merge meshes sharing the same Index
        /// </summary>
        public bool GroupMeshes
        {
            get { return m_GroupMeshes; }
            set
            {
                if (m_GroupMeshes != value) m_GroupMeshes = value;
                Dirty = true;
            }
        }
        public CGYesNoAuto AddNormals
        {
            get { return m_AddNormals; }
            set
            {
                if (m_AddNormals != value) m_AddNormals = value;
                Dirty = true;
            }
        }
        public CGYesNoAuto AddTangents
        {
            get { return m_AddTangents; }
            set
            {
                if (m_AddTangents != value) m_AddTangents = value;
                Dirty = true;
            }
        }
        public bool AddUV2
        {
            get { return m_AddUV2; }
            set
            {
                if (m_AddUV2 != value) m_AddUV2 = value;
                Dirty = true;
            }
        }
        /// <summary>
        /// Gets/Sets the Layer
        /// </summary>
        public int Layer
        {
            get { return m_Layer; }
            set
            {
                int val = Mathf.Clamp(value, 0, 31);
                if (m_Layer != val)
                {
                    m_Layer = val;
                }
                Dirty = true;
            }
        }
        /// <summary>
        /// True if a static version of the generated mesh is available
        /// </summary>
        public bool MakeStatic
        {
            get { return m_MakeStatic; }
            set
            {
                if (m_MakeStatic != value) m_MakeStatic = value;
                Dirty = true;
            }
        }
        /// <summary>
        /// Sets how many quads per hex will be used on the X axis(controls curvature). Only use values that are the power of 2
        /// </summary>
        public int HexU
        {
            get { return m_HexU; }
            set
            {
                if (m_HexU != value) m_HexU = value;
                Dirty = true;
            }
        }
        /// <summary>
        /// Sets how many quads per hex will be used on the Y axis(controls number of rings). Only use values that are a power of 2
        /// </summary>
        public int HexV
        {
            get { return m_HexV; }
            set
            {
                if (m_HexV != value) m_HexV = value;
                Dirty = true;
            }
        }
        /// <summary>
        /// Gets/Sets shadowCastingMode
        /// </summary>
        public UnityEngine.Rendering.ShadowCastingMode CastShadows
        {
            get { return m_CastShadows; }
            set
            {
                if (m_CastShadows != value) m_CastShadows = value;
                Dirty = true;
            }
        }
        /// <summary>
        /// Gets/Sets receiveShadows
        /// </summary>
        public bool ReceiveShadows
        {
            get { return m_ReceiveShadows; }
            set
            {
                if (m_ReceiveShadows != value) m_ReceiveShadows = value;
                Dirty = true;
            }
        }

        public bool UseLightProbes
        {
            get { return m_UseLightProbes; }
            set
            {
                if (m_UseLightProbes != value) m_UseLightProbes = value;
                Dirty = true;
            }
        }
        /// <summary>
        /// Set lightProbeUsage
        /// </summary>
        public UnityEngine.Rendering.LightProbeUsage LightProbeUsage
        {
            get { return m_LightProbeUsage; }
            set
            {
                if (m_LightProbeUsage != value) m_LightProbeUsage = value;
                Dirty = true;
            }
        }

        /// <summary>
        /// Gets/Sets reflectionProbeUsage
        /// </summary>
        public UnityEngine.Rendering.ReflectionProbeUsage ReflectionProbes
        {
            get { return m_ReflectionProbes; }
            set
            {
                if (m_ReflectionProbes != value) m_ReflectionProbes = value;
                Dirty = true;
            }
        }
        /// <summary>
        /// Optional replacement point for Light/Reflection probes
        /// </summary>
        public Transform AnchorOverride
        {
            get { return m_AnchorOverride; }
            set
            {
                if (m_AnchorOverride != value) m_AnchorOverride = value;
                Dirty = true;
            }
        }
        /// <summary>
        /// Generated Track Surface Resource
        /// </summary>
        public CGTrackSurfaceResourceCollection TrackSurfaces { get { return m_TrackSurfaceResources; } }
        /// <summary>
        /// The number of generated Track Surfaces
        /// </summary>
        public int TrackSurfaceCount { get { return TrackSurfaces.Count; } }
        /// <summary>
        /// The number of vertices of the generated track mesh
        /// </summary>
        public int VertexCount { get; private set; }

        public CGColliderEnum Collider
        {
            get { return m_Collider; }
            set
            {
                if (m_Collider != value) m_Collider = value;
                Dirty = true;
            }
        }

        public bool AutoUpdateColliders
        {
            get { return m_AutoUpdateColliders; }
            set
            {
                if (m_AutoUpdateColliders != value) m_AutoUpdateColliders = value;
                Dirty = true;
            }
        }

        public bool Convex
        {
            get { return m_Convex; }
            set
            {
                if (m_Convex != value) m_Convex = value;
                Dirty = true;
            }
        }

        public PhysicMaterial Material
        {
            get { return m_Material; }
            set
            {
                if (m_Material != value) m_Material = value;
                Dirty = true;
            }
        }

        #endregion

        #region ### PRIVATE PROPERTIES AND FIELDS ###
        /// <summary>
        /// Number of pooled resources claimed during the current build; entries at or above this
        /// index in TrackSurfaces are surplus and are deleted by removeUnusedResource.
        /// </summary>
        private int mCurrentTrackSurfaceCount = 0;
        /// <summary>
        /// Merge meshes
        /// </summary>
        private bool canGroupMeshes { get { return m_Combine; } }

        /// <summary>
        /// Shown in the inspector only when the collider type is Mesh.
        /// </summary>
        [SerializeField]
        [FieldCondition("m_Collider", CGColliderEnum.Mesh)]
        private bool m_Convex = false;
        /// <summary>
        /// Physics material handed to each collider in UpdateColliders; editable only while a
        /// collider type is chosen.
        /// </summary>
        [SerializeField]
        [FieldCondition("m_Collider", CGColliderEnum.None, true, Action = ActionAttribute.ActionEnum.Enable)]
#pragma warning disable 0649
        private PhysicMaterial m_Material;
#pragma warning restore 0649
        #endregion


        #region ### COMPONENT INPUT SLOTS ###
        /// <summary>
        /// Accepts an array of virtual track surfaces; Refresh pulls all of them at once with
        /// GetAllData.
        /// </summary>
        [HideInInspector]
        [InputSlotInfo(typeof(CGVTrackSurface), Array = true, Name = "VTrackSurface")]
        public CGModuleInputSlot InVTrackSurfaceArray = new CGModuleInputSlot();
        #endregion
        
        #region ### PUBLIC METHODS ###
        /// <summary>
        /// Reset to default
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            Combine = false;
            GroupMeshes = true;
            AddNormals = CGYesNoAuto.Auto;
            AddTangents = CGYesNoAuto.No;
            MakeStatic = false;
            Material = null;
            Convex = false;
            Layer = 0;
            CastShadows = UnityEngine.Rendering.ShadowCastingMode.On;
            ReceiveShadows = true;
            UseLightProbes = true;
            HexU = 64;
            HexV = 64;
            LightProbeUsage = UnityEngine.Rendering.LightProbeUsage.BlendProbes;
            ReflectionProbes = UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes;
            AnchorOverride = null;
            Collider = CGColliderEnum.Mesh;
            AutoUpdateColliders = true;
            Convex = false;
            // Every assignment above goes through its property and so flags the module dirty;
            // Clear then drops every generated resource.
            Clear();
        }

        public override void OnTemplateCreated()
        {
            // Deletes any generated resources so the template carries no meshes.
            Clear();
        }
        /// <summary>
        /// Clears the generated mesh/surface 
        /// </summary>
        public void Clear()
        {
            // Zeroing the counter first makes removeUnusedResource treat every pooled resource as
            // surplus and delete it.
            mCurrentTrackSurfaceCount = 0;
            removeUnusedResource();
            // Lets Unity release mesh assets no longer referenced after the deletion.
            Resources.UnloadUnusedAssets();
        }

        public override void OnStateChange()
        {
 	        base.OnStateChange();
            // A module that is not fully configured keeps no generated output.
            if (!IsConfigured)
                Clear();
        }

        public override void Refresh()
        {
            base.Refresh();
            // The build is skipped only while playing with MakeStatic on; in the editor it always
            // runs.
            if (!Application.isPlaying || !MakeStatic)
            {
                List<CGVTrackSurface> vTrackSurfaces = InVTrackSurfaceArray.GetAllData<CGVTrackSurface>();
                // Counter and vertex total restart, so the pool is refilled from index 0 and
                // VertexCount reflects this build only.
                mCurrentTrackSurfaceCount = 0;
                VertexCount = 0;
                createTrackSurfaces(ref vTrackSurfaces, Combine);
                // This call must follow createTrackSurfaces, because it deletes resources left
                // over from an earlier build that produced more meshes; for example, three meshes
                // last time and two now removes the third.
                removeUnusedResource();
                if (AutoUpdateColliders)
                    UpdateColliders();
            }
        }

        /// <summary>
        /// Instantiates the extruded mesh as new GameObject(s)
        /// </summary>
        /// <returns>GameObject containing the cloned mesh(es)</returns>
        public GameObject SaveToScene(UnityEngine.Transform parent = null)
        {
            List<Component> Components; List<string> Slots;
            // Collects this module's managed components; with none there is nothing to save and
            // null is returned.
            GetManagedResources(out Components, out Slots);
            if (Components.Count == 0)
                return null;
            // Several results go under a new container named after the module, parented to the
            // given transform or else to the generator's parent.
            if (Components.Count > 1)
            {
                Transform container = new GameObject(ModuleName).transform;
                container.transform.parent = parent == null ? Generator.transform.parent : parent;
                for (int i = 0; i < Components.Count; i++)
                {
                    MeshFilter filter = Components[i].GetComponent<MeshFilter>();
                    GameObject trackSurface = Components[i].gameObject.DuplicateGameObject(container.transform, false);
                    trackSurface.name = Components[i].name;
                    // The copy loses its generator resource component and gets its own instance of
                    // the mesh, so it no longer shares the pooled mesh.
                    trackSurface.GetComponent<CGMeshResource>().Destroy();
                    trackSurface.GetComponent<MeshFilter>().sharedMesh = UnityEngine.Object.Instantiate(filter.sharedMesh);
                }
                return container.gameObject;
            }
            else
            {
                MeshFilter filter = Components[0].GetComponent<MeshFilter>();
                // A single result is duplicated straight under parent, without a container.
                GameObject trackSurface = Components[0].gameObject.DuplicateGameObject(parent, false);
                trackSurface.name = Components[0].name;
                trackSurface.GetComponent<CGMeshResource>().Destroy();
                trackSurface.GetComponent<MeshFilter>().sharedMesh = UnityEngine.Object.Instantiate(filter.sharedMesh);
                return trackSurface;
            }
        }
        /// <summary>
        /// Update the Track surface Colliders
        /// </summary>
        public void UpdateColliders()
        {
            // Every resource is attempted even after a failure, and one combined message reports
            // any failure.
            bool success = true;
            for (int i = 0; i < m_TrackSurfaceResources.Count; i++)
                if (!m_TrackSurfaceResources.Items[i].UpdateCollider(Collider, Convex, Material))
                    success = false;
            if (!success)
                UIMessages.Add("Error setting collider!");
        }
        #endregion

        #region ### PROTECTED METHODS ###
        /// <summary>
        /// Convert old to new
        /// </summary>
        /// <param name="oldVersion"></param>
        /// <param name="newVersion"></param>
        /// <returns></returns>
        protected override bool UpgradeVersion(string oldVersion, string newVersion)
        {
            // Accepts any saved version as it is.
            return true;
        }
        #endregion

        #region ### PRIVATE METHODS ###
        private void createTrackSurfaces(ref List<CGVTrackSurface> vTrackSurfaces, bool combine)
        {
            // Counts inputs left out for having more than 65534 vertices, reported once at the
            // end.
            int skipped = 0;

            if (combine)
            {
                // Skip meshes with more than 65534 vertices
                sortByVertexCount(ref vTrackSurfaces);
                for (; skipped < vTrackSurfaces.Count; skipped++)
                {
                    if (vTrackSurfaces[skipped].Count <= 65534)
                        break;
                }
                // When every input is oversized, nothing is written.
                if (skipped < vTrackSurfaces.Count)
                {
                    // i=skipped as SORTED the mesh at index skipped will have the highest vertex count
                    CGVTrackSurface current = vTrackSurfaces.Count == 1 ? vTrackSurfaces[skipped] : new CGVTrackSurface(vTrackSurfaces[skipped]);
                    // Greedy packing over the sorted list: counts 70000, 40000, 30000 and 20000
                    // skip the first and seed with 40000. That mesh is written when 40000+30000
                    // exceeds 65534, 30000 starts the next one, and 20000 merges into it for
                    // 50000, which is written last. The result is two meshes and a message of one
                    // skipped.
                    for (int i = skipped + 1; i < vTrackSurfaces.Count; i++)
                    {
                        // If too much vertices, write out the current and start mew mesh
                        if ((current.Count + vTrackSurfaces[i].Count) > 65534)
                        {
                            // Flushes the filled mesh before adding the input that would overflow
                            // it, and that input starts the next mesh.
                            writeVTrackSurfaceToTrackSurface(ref current);
                            current = (i < (vTrackSurfaces.Count - 1) ? new CGVTrackSurface(vTrackSurfaces[i]) : vTrackSurfaces[i]);
                        }
                        else
                            current.MergeVMesh(vTrackSurfaces[i]);
                    }
                    // Write last one
                    writeVTrackSurfaceToTrackSurface(ref current);
                }
            }
            else
            {
                // Without combining, each input under 65535 vertices becomes its own mesh in input
                // order, and larger ones are counted as skipped.
                for (int i = 0; i < vTrackSurfaces.Count; i++)
                {
                    if (vTrackSurfaces[i].Count < 65535)
                    {
                        CGVTrackSurface cur = vTrackSurfaces[i];
                        writeVTrackSurfaceToTrackSurface(ref cur);
                    }
                    else
                        skipped++;
                }
            }
            if (skipped > 0)
                UIMessages.Add(string.Format("{0} meshes skipped (VertexCount>65534)", skipped));
        }

        private CGTrackSurfaceResource writeVTrackSurfaceToTrackSurface(ref CGVTrackSurface vtracksurface)
        {
            // Auto counts as Yes here; only No turns off normal or tangent generation.
            bool generateNormals = AddNormals != CGYesNoAuto.No;
            bool generateTangents = AddTangents != CGYesNoAuto.No;
            // create a new surface
            CGTrackSurfaceResource surface = getNewTrackSurface();
            // Prepare it
            Mesh mesh = surface.Prepare();
            surface.gameObject.layer = Layer;
            // write data
            vtracksurface.ToMesh(ref mesh);
            // Adds this mesh's vertices to the total that Refresh reset to zero.
            VertexCount += vtracksurface.Count;

            // UV2 is derived from the primary UVs only when it is requested and the input has
            // none.
            if (AddUV2 && !vtracksurface.HasUV2)
                mesh.uv2 = CGUtility.CalculateUV2(vtracksurface.UV);

            // Normals come from the input when present; otherwise they are recalculated from the
            // written mesh.
            if (generateNormals)
            {
                if (!vtracksurface.HasNormals)
                    mesh.RecalculateNormals();
            }


            if (generateTangents)
            {
                if (!vtracksurface.HasTangents)
                    surface.Filter.CalculateTangents();
            }


            // Resets the object's local transform so vertex positions are used exactly as written.
            surface.Filter.transform.localPosition = Vector3.zero;
            surface.Filter.transform.localRotation = Quaternion.identity;
            surface.Filter.transform.localScale = Vector3.one;
            // Materials are taken from the virtual surface on every write.
            surface.Renderer.sharedMaterials = vtracksurface.GetMaterials();
            return surface;
        }

        private static Comparison<CGVTrackSurface> fx;
        
        private void sortByVertexCount(ref List<CGVTrackSurface> vTrackSurfaces)
        {
            // Negating the comparison sorts by descending vertex count, so 20000, 70000, 40000
            // becomes 70000, 40000, 20000.
            vTrackSurfaces.Sort(delegate(CGVTrackSurface a, CGVTrackSurface b) { return -a.Count.CompareTo(b.Count); });
        }

        /// <summary>
        /// Every entry from the counter onwards is reported to the generator for deletion, then
        /// those slots are cut from the list; five entries with a counter of 3 deletes indices 3
        /// and 4.
        /// </summary>
        private void removeUnusedResource()
        {
            // notify of unneeded meshes
            for (int i = mCurrentTrackSurfaceCount; i < TrackSurfaces.Count; i++)
                DeleteManagedResource("TrackSurface", TrackSurfaces.Items[i]);
            // remove unneeded slots
            TrackSurfaces.Items.RemoveRange(mCurrentTrackSurfaceCount, TrackSurfaces.Count - mCurrentTrackSurfaceCount);
        }

        private CGTrackSurfaceResource getNewTrackSurface()
        {
            CGTrackSurfaceResource surface;
            // Hands out the next pooled resource in index order: an existing slot is reused, a
            // null slot gets a fresh resource at the same index, and past the end a new one is
            // appended.
            if (mCurrentTrackSurfaceCount < TrackSurfaces.Count)
            {
                surface = TrackSurfaces.Items[mCurrentTrackSurfaceCount];
                if (surface == null)
                {
                    surface = (CGTrackSurfaceResource)AddManagedResource("TrackSurface", System.String.Empty, mCurrentTrackSurfaceCount);
                    TrackSurfaces.Items[mCurrentTrackSurfaceCount] = surface;
                }

            }
            else
            {
                surface = (CGTrackSurfaceResource)AddManagedResource("TrackSurface", System.String.Empty, mCurrentTrackSurfaceCount);
                TrackSurfaces.Items.Add(surface);
            }


            // Settings are reapplied on every hand-out so that reused resources pick up changed
            // properties.
            surface.TrackSurface.noofHexesU = m_HexU;
            surface.TrackSurface.noofHexesV = m_HexV;
            surface.Renderer.shadowCastingMode = CastShadows;
            surface.Renderer.receiveShadows = ReceiveShadows;
            surface.Renderer.lightProbeUsage = LightProbeUsage;
            surface.Renderer.reflectionProbeUsage = ReflectionProbes;
            surface.Renderer.probeAnchor = AnchorOverride;
            // A collider of the wrong type is removed here, and UpdateColliders sets up the chosen
            // type afterwards when it runs.
            if (!surface.ColliderMatches(Collider))
                surface.RemoveCollider();
            // Claims the slot; removeUnusedResource later uses this count as its cut-off.
            mCurrentTrackSurfaceCount++;

            return surface;
        }
        #endregion
    }

}
