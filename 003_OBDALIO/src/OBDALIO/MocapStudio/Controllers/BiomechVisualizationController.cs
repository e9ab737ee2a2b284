/*
 * Unity component that keeps one biomechanics visualizer per person reported by SkeletonConsumer
 * and feeds it the colors and display flags exposed as public fields. Start registers the
 * component with the scene's property grid for runtime editing, then clones the palette template
 * into one palette shared by every visualizer. Each Update creates nodes for new persons, destroys
 * nodes for persons no longer reported, then copies colors into the shared palette and flags into
 * every visualizer.
 */
using System.Collections;
using System.Collections.Generic;
using OBDALIO.Biomech;
using OBDALIO.PropertyGrid;
using OBDALIO.Unity.SDK;
using UnityEngine;

namespace OBDALIO.MocapStudio.Controllers
{
    [DisallowMultipleComponent]
    public sealed class BiomechVisualizationController : MonoBehaviour
    {
        [Header("BioMechanics Style Palette (Template Asset)")]
        [Tooltip(
            "Template ScriptableObject to copy once at Start. The cloned instance is shared across " +
            "all alive persons."
        )]
        public BiomechStylePalette PaletteTemplate;

        // Live runtime instance (cloned once at Start) and every alive person points at it.
        // The colors below are applied to this clone every Update so the per-person
        // visualizers always see the latest values without a per-person copy.
        private BiomechStylePalette _sharedPaletteClone;

        /// <summary>
        /// Both materials are handed to each per-person RuntimeDrawManager only when its node is
        /// created; changing them later does not reach existing nodes.
        /// </summary>
        [Header("Materials")]
        [SerializeField]
        private Material _depthTestedMaterial;

        [SerializeField]
        private Material _overlayMaterial;

        /// <summary>
        /// These colors are copied into the shared palette every Update, so edits show on all
        /// persons within a frame.
        /// </summary>
        [Header("BioMechanics Visualizer Colors")]
        public UnityEngine.Color BioMechAbductionColor = new UnityEngine.Color(0.26f, 0.72f, 0.98f);
        public UnityEngine.Color BioMechAdductionColor = new UnityEngine.Color(0.94f, 0.33f, 0.31f);
        public UnityEngine.Color BioMechFlexionColor = new UnityEngine.Color(0.30f, 0.85f, 0.48f);
        public UnityEngine.Color BioMechExtensionColor = new UnityEngine.Color(0.95f, 0.77f, 0.22f);
        public UnityEngine.Color BioMechInternalRotationColor = new UnityEngine.Color(0.70f, 0.50f, 0.95f);
        public UnityEngine.Color BioMechExternalRotationColor = new UnityEngine.Color(0.99f, 0.56f, 0.20f);
        public UnityEngine.Color BioMechLabelColor = UnityEngine.Color.white;

        /// <summary>
        /// The global arc radius scale below is copied to every visualizer each frame.
        /// </summary>
        [Header("BioMechanics Visualizer Flags")]
        public float BioMechGlobalArcRadiusScale = 1f;

        /// <summary>
        /// Per-joint arc toggles, read every frame by UpdateFlagsFor; turning on any arc of a joint
        /// also turns on that joint's validity badges while BioMechShowLabels is set.
        /// </summary>
        public bool BioMechLeftShoulderShowAbduction = false;
        public bool BioMechLeftShoulderShowAdduction = false;
        public bool BioMechLeftShoulderShowFlexion = false;
        public bool BioMechLeftShoulderShowExtension = false;
        public bool BioMechLeftShoulderShowAbduction360 = false;

        public bool BioMechRightShoulderShowAbduction = false;
        public bool BioMechRightShoulderShowAdduction = false;
        public bool BioMechRightShoulderShowFlexion = false;
        public bool BioMechRightShoulderShowExtension = false;
        public bool BioMechRightShoulderShowAbduction360 = false;

        /// <summary>
        /// Elbows have only flexion and extension toggles and knees only flexion; there are no
        /// wrist or ankle toggles.
        /// </summary>
        public bool BioMechLeftElbowShowFlexion = false;
        public bool BioMechLeftElbowShowExtension = false;

        public bool BioMechRightElbowShowFlexion = false;
        public bool BioMechRightElbowShowExtension = false;

        public bool BioMechLeftHipShowAbduction = false;
        public bool BioMechLeftHipShowAdduction = false;
        public bool BioMechLeftHipShowFlexion = false;
        public bool BioMechLeftHipShowExtension = false;

        public bool BioMechRightHipShowAbduction = false;
        public bool BioMechRightHipShowAdduction = false;
        public bool BioMechRightHipShowFlexion = false;
        public bool BioMechRightHipShowExtension = false;

        public bool BioMechLeftKneeShowFlexion = false;
        public bool BioMechRightKneeShowFlexion = false;

        /// <summary>
        /// Master switch for validity badges: with it off no joint shows badges, whatever its arc
        /// toggles are.
        /// </summary>
        public bool BioMechShowLabels = true;

        /// <summary>
        /// Each radius scale applies to the joint on both sides.
        /// </summary>
        public float BioMechShoulderRadius = 1f;
        public float BioMechElbowRadius = 1f;
        public float BioMechHipRadius = 1f;
        public float BioMechKneeRadius = 1f;

        // ----------------------------------------------------------------------------------
        // Runtime state
        // ----------------------------------------------------------------------------------

        // One per-person child GameObject hosts a BiomechVisualizer with per-person bone
        // references while sharing the palette clone above.
        private readonly Dictionary<Person, GameObject> _instances = new Dictionary<Person, GameObject>();

        // Reused every frame to avoid per-frame allocations on the dictionary key set.
        private readonly HashSet<Person> _deletionCandidates = new HashSet<Person>();

        /// <summary>
        /// Runs as a coroutine, so when a property grid is found Update begins before this
        /// finishes; until then the palette clone is null and nodes made in that window get a null
        /// palette until UpdateFlagsFor assigns it.
        /// </summary>
        private IEnumerator Start()
        {
            // Register this controller with the property grid so its settings can be edited.
            var propertyGrid = Object.FindAnyObjectByType<PropertyGrid.PropertyGrid>();
            if (propertyGrid)
            {
                // Waits until the grid has its item list, since that list is copied and extended
                // below.
                yield return new WaitUntil(() => { return propertyGrid.Items != null; });
                // Arrays have fixed length, so a new array one slot longer is built with this
                // component last and then assigned back to Items.
                var items = new object[propertyGrid.Items.Length + 1];
                System.Array.Copy(propertyGrid.Items, items, propertyGrid.Items.Length);
                items[items.Length - 1] = this;
                propertyGrid.Items = items;
            }
            else
            {
                // Without a grid the palette is still set up; only editing through the grid is
                // lost.
                this.LogError("Could not find property grid.");
            }

            // Clone the template once at Start so the template asset itself stays unchanged.
            if (PaletteTemplate != null)
            {
                _sharedPaletteClone = Object.Instantiate(PaletteTemplate);
            }
            else
            {
                // With no template, a palette holding the class's default values is created.
                _sharedPaletteClone = ScriptableObject.CreateInstance<BiomechStylePalette>();
            }

            PushColorsToSharedPalette();
        }

        private void Update()
        {
            // Sync must precede prune because it fills the deletion candidates that prune
            // consumes; colors and flags come after, so new nodes receive them on the frame they
            // appear.
            SyncAlivePersons();
            PruneDeadPersons();
            PushColorsToSharedPalette();
            UpdateAllFlags();
        }

        private void SyncAlivePersons()
        {
            // Starts from every tracked person and strikes off each one still reported; whoever
            // remains has disappeared.
            _deletionCandidates.Clear();
            _deletionCandidates.UnionWith(_instances.Keys);

            // With no SkeletonConsumer instance the empty array leaves every tracked person as a
            // candidate, so all nodes are destroyed.
            foreach (var person in SkeletonConsumer.Instance ? SkeletonConsumer.Instance.Persons : new Person[0])
            {
                if (!_instances.TryGetValue(person, out var node))
                {
                    node = CreatePerPersonNode(person);
                    _instances.Add(person, node);
                }

                _deletionCandidates.Remove(person);
            }
        }

        private void PruneDeadPersons()
        {
            foreach (var person in _deletionCandidates)
            {
                if (!_instances.TryGetValue(person, out var node))
                {
                    continue;
                }

                // Removed from the dictionary at once so UpdateAllFlags skips it; Unity's Destroy
                // removes the GameObject itself only at the end of the frame.
                _instances.Remove(person);
                Destroy(node);
            }

            // Emptied so the set keeps no references to removed persons between frames.
            _deletionCandidates.Clear();
        }

        private GameObject CreatePerPersonNode(Person person)
        {
            // Named after the person's Id and parented without keeping world position, so it sits
            // at the controller's local origin.
            var node = new GameObject(person.Id);
            node.transform.SetParent(transform, false);

            // The draw manager lives on its own child object under the person node.
            var child = new GameObject("RuntimeDraw");
            child.transform.SetParent(node.transform, false);

            var drawer = child.AddComponent<RuntimeDrawManager>();
            // Overlay starts off, with both materials supplied to the draw manager.
            drawer.lineWidth = 0.010f;
            drawer.overlay = false;
            drawer.overlayMaterial = _overlayMaterial;
            drawer.depthTestedMaterial = _depthTestedMaterial;

            var visualizer = node.AddComponent<BiomechVisualizer>();
            // Bone data comes from the Animator on the person's model; GetComponent yields null if
            // the model has none.
            visualizer.animator = person.Model.GetComponent<Animator>();
            visualizer.runtimeDrawManager = drawer;
            // Every visualizer references the same palette object, so one write in
            // PushColorsToSharedPalette reaches all of them.
            visualizer.palette = _sharedPaletteClone;

            return node;
        }

        private void PushColorsToSharedPalette()
        {
            // Null until Start has cloned or created the palette.
            if (_sharedPaletteClone == null)
            {
                return;
            }

            _sharedPaletteClone.abduction = BioMechAbductionColor;
            _sharedPaletteClone.adduction = BioMechAdductionColor;
            _sharedPaletteClone.flexion = BioMechFlexionColor;
            _sharedPaletteClone.extension = BioMechExtensionColor;
            _sharedPaletteClone.intRotation = BioMechInternalRotationColor;
            _sharedPaletteClone.extRotation = BioMechExternalRotationColor;
            _sharedPaletteClone.Label = BioMechLabelColor;
        }

        private void UpdateAllFlags()
        {
            foreach (var kvp in _instances)
            {
                // Looked up every frame; nodes without a visualizer are skipped.
                var visualizer = kvp.Value.GetComponent<BiomechVisualizer>();
                if (visualizer == null)
                {
                    continue;
                }

                UpdateFlagsFor(visualizer);
            }
        }

        private void UpdateFlagsFor(BiomechVisualizer vis)
        {
            // Reassigned every frame so nodes created before the clone existed pick it up.
            vis.palette = _sharedPaletteClone;
            vis.globalArcRadiusScale = BioMechGlobalArcRadiusScale;

            vis.rightShoulder.showAbduction = BioMechRightShoulderShowAbduction;
            vis.rightShoulder.showAdduction = BioMechRightShoulderShowAdduction;
            vis.rightShoulder.showFlexion = BioMechRightShoulderShowFlexion;
            vis.rightShoulder.showExtension = BioMechRightShoulderShowExtension;
            vis.rightShoulder.showAbductionContinuous360 = BioMechRightShoulderShowAbduction360;
            vis.rightShoulder.localRadiusScale = BioMechShoulderRadius;
            // Badges appear only when labels are enabled and at least one arc of this joint is
            // shown.
            vis.rightShoulder.showValidityBadges = BioMechShowLabels && (BioMechRightShoulderShowAbduction
                    || BioMechRightShoulderShowAdduction
                    || BioMechRightShoulderShowFlexion
                    || BioMechRightShoulderShowExtension
                    || BioMechRightShoulderShowAbduction360);

            vis.rightElbow.showFlexion = BioMechRightElbowShowFlexion;
            vis.rightElbow.showExtension = BioMechRightElbowShowExtension;
            vis.rightElbow.localRadiusScale = BioMechElbowRadius;
            vis.rightElbow.showValidityBadges = BioMechShowLabels && (BioMechRightElbowShowFlexion || BioMechRightElbowShowExtension);

            vis.rightHip.showAbduction = BioMechRightHipShowAbduction;
            vis.rightHip.showAdduction = BioMechRightHipShowAdduction;
            vis.rightHip.showFlexion = BioMechRightHipShowFlexion;
            vis.rightHip.showExtension = BioMechRightHipShowExtension;
            vis.rightHip.localRadiusScale = BioMechHipRadius;
            vis.rightHip.showValidityBadges = BioMechShowLabels && (BioMechRightHipShowAbduction
                    || BioMechRightHipShowAdduction
                    || BioMechRightHipShowFlexion
                    || BioMechRightHipShowExtension);

            vis.rightKnee.showFlexion = BioMechRightKneeShowFlexion;
            vis.rightKnee.localRadiusScale = BioMechKneeRadius;
            vis.rightKnee.showValidityBadges = BioMechShowLabels && BioMechRightKneeShowFlexion;

            // The left side mirrors the right block field for field, using the same radius fields.
            vis.leftShoulder.showAbduction = BioMechLeftShoulderShowAbduction;
            vis.leftShoulder.showAdduction = BioMechLeftShoulderShowAdduction;
            vis.leftShoulder.showFlexion = BioMechLeftShoulderShowFlexion;
            vis.leftShoulder.showExtension = BioMechLeftShoulderShowExtension;
            vis.leftShoulder.showAbductionContinuous360 = BioMechLeftShoulderShowAbduction360;
            vis.leftShoulder.localRadiusScale = BioMechShoulderRadius;
            vis.leftShoulder.showValidityBadges = BioMechShowLabels && (BioMechLeftShoulderShowAbduction
                    || BioMechLeftShoulderShowAdduction
                    || BioMechLeftShoulderShowFlexion
                    || BioMechLeftShoulderShowExtension
                    || BioMechLeftShoulderShowAbduction360);

            vis.leftElbow.showFlexion = BioMechLeftElbowShowFlexion;
            vis.leftElbow.showExtension = BioMechLeftElbowShowExtension;
            vis.leftElbow.localRadiusScale = BioMechElbowRadius;
            vis.leftElbow.showValidityBadges = BioMechShowLabels && (BioMechLeftElbowShowFlexion || BioMechLeftElbowShowExtension);

            vis.leftHip.showAbduction = BioMechLeftHipShowAbduction;
            vis.leftHip.showAdduction = BioMechLeftHipShowAdduction;
            vis.leftHip.showFlexion = BioMechLeftHipShowFlexion;
            vis.leftHip.showExtension = BioMechLeftHipShowExtension;
            vis.leftHip.localRadiusScale = BioMechHipRadius;
            vis.leftHip.showValidityBadges = BioMechShowLabels && (BioMechLeftHipShowAbduction
                    || BioMechLeftHipShowAdduction
                    || BioMechLeftHipShowFlexion
                    || BioMechLeftHipShowExtension);

            vis.leftKnee.showFlexion = BioMechLeftKneeShowFlexion;
            vis.leftKnee.localRadiusScale = BioMechKneeRadius;
            vis.leftKnee.showValidityBadges = BioMechShowLabels && BioMechLeftKneeShowFlexion;
        }
    }
}
