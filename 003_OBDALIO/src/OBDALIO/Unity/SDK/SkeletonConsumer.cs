using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Empty = OBDALIO.Core.Empty;
using OBDALIO.GRPC.CVS;
using UnityEngine;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// Turns the tracked skeletons into persons, each shown by a character posed onto its
    /// keypoints. Skeletons come from playback (OnSkeleton, then SolveAll) and from the
    /// registered skeleton services' streams. A person's character is the one chosen for it by
    /// hand, else the one its entity id or display name maps to, else the first character.
    /// </summary>
    public class SkeletonConsumer : Singleton<SkeletonConsumer>
    {
        public const string ServiceName = "SkeletonService";

        [Tooltip("The characters persons are shown with; the first one for persons of no mapped entity.")]
        public AR51Character[] CharacterPrefabs = new AR51Character[0];

        [SerializeField]
        private CharacterMapping[] _characterPrefabByEntityId = new CharacterMapping[0];

        [SerializeField]
        private CharacterMapping[] _characterPrefabByEntityDisplayName = new CharacterMapping[0];

        [Tooltip("The capture volume.")]
        public Bounds ActiveBounds = new Bounds(new Vector3(0f, 1f, 0f), new Vector3(4f, 2f, 4f));

        [Tooltip("The box that shows the capture volume; it is moved and scaled to ActiveBounds.")]
        public Transform BoundsBox;

        [Tooltip("The material of the skeletons' lines.")]
        public Material SkeletonMaterial;

        [Tooltip("Seconds of capture time after which a person no skeleton came for is inactive.")]
        public float InactiveTimeout = 1f;

        public FootContactSettings FootContact = new FootContactSettings();

        [SerializeField]
        private bool _showBounds;

        [SerializeField]
        private bool _showSkeleton;

        [SerializeField]
        private bool _showVisualization;

        [SerializeField]
        private bool _destroyInactivePersons = true;

        private readonly Dictionary<string, Person> _personById = new Dictionary<string, Person>();
        private Person[] _persons = new Person[0];
        private double _latestCaptureTime;
        private bool _isSolveNeeded;
        private ServiceStreams<SkeletonReply> _streams;

        public event EventHandler<PersonEventArgs> OnPersonCreated;

        public event EventHandler<PersonEventArgs> OnPersonDeleted;

        /// <summary>
        /// Raised for every skeleton, before it is applied to its person.
        /// </summary>
        public event EventHandler<SkeletonEventArgs> OnSkeletonReceived;

        public IEnumerable<Person> Persons => _persons;

        public CharacterMapping[] CharacterPrefabByEntityId
        {
            get => _characterPrefabByEntityId;
            set => _characterPrefabByEntityId = value ?? new CharacterMapping[0];
        }

        public CharacterMapping[] CharacterPrefabByEntityDisplayName => _characterPrefabByEntityDisplayName;

        public bool ShowBounds
        {
            get => _showBounds;
            set => _showBounds = value;
        }

        /// <summary>
        /// Shows each active person's keypoints joined by lines.
        /// </summary>
        public bool ShowSkeleton
        {
            get => _showSkeleton;
            set => _showSkeleton = value;
        }

        /// <summary>
        /// Shows the overlays drawn on the persons (read by their views).
        /// </summary>
        public bool ShowVisualization
        {
            get => _showVisualization;
            set => _showVisualization = value;
        }

        /// <summary>
        /// When set, an inactive person is removed; otherwise its character is only hidden until
        /// a skeleton comes for it again.
        /// </summary>
        public bool DestroyInactivePersons
        {
            get => _destroyInactivePersons;
            set => _destroyInactivePersons = value;
        }

        /// <summary>
        /// The settings objects of the consumer's parts, for the property grid.
        /// </summary>
        public IEnumerable<object> GetNestedProperties()
        {
            return new object[] { FootContact };
        }

        public bool TryGetPrefabByName(string name, out AR51Character prefab)
        {
            prefab = CharacterPrefabs.FirstOrDefault(c => c && c.name == name);
            return prefab;
        }

        /// <summary>
        /// Takes a skeleton for its person, creating the person the first time its id comes. The
        /// character is posed by SolveAll, which the consumer also runs in its Update.
        /// </summary>
        public void OnSkeleton(Skeleton skeleton)
        {
            if (skeleton == null || string.IsNullOrEmpty(skeleton.Id))
            {
                this.LogWarning("A skeleton without an id was ignored.");
                return;
            }

            OnSkeletonReceived?.Invoke(this, new SkeletonEventArgs(skeleton));

            var isNew = !_personById.TryGetValue(skeleton.Id, out var person);
            if (isNew)
            {
                person = new Person(skeleton.Id);
                _personById.Add(person.Id, person);
                _persons = _personById.Values.ToArray();
            }
            person.SetSkeleton(skeleton);
            _latestCaptureTime = skeleton.CaptureTimestamp;
            _isSolveNeeded = true;

            if (isNew)
            {
                SetCharacter(person, ChooseCharacterPrefab(person));
                OnPersonCreated?.Invoke(this, new PersonEventArgs(person));
            }
        }

        /// <summary>
        /// Poses every active person's character onto its last skeleton. A person is active while
        /// its last skeleton is within InactiveTimeout of the latest capture time.
        /// </summary>
        public void SolveAll()
        {
            _isSolveNeeded = false;
            foreach (var person in _persons)
            {
                if (Math.Abs(_latestCaptureTime - person.LastSkeleton.CaptureTimestamp) > InactiveTimeout)
                {
                    if (DestroyInactivePersons)
                    {
                        DeletePerson(person);
                    }
                    else if (person.IsModelGameObjectActive)
                    {
                        person.Model.SetActive(false);
                    }
                    continue;
                }

                // An entity identified since, or a mapping changed, gives the person another character.
                var prefab = ChooseCharacterPrefab(person);
                if (prefab != person.CharacterPrefab)
                {
                    SetCharacter(person, prefab);
                }
                if (person.Model && !person.Model.activeSelf)
                {
                    person.Model.SetActive(true);
                }
                Solve(person);
            }
        }

        /// <summary>
        /// Drops the character chosen by hand for the person and gives it the one its entity maps
        /// to now.
        /// </summary>
        public void ResetCharacter(string personId)
        {
            if (!_personById.TryGetValue(personId ?? "", out var person))
            {
                this.LogWarning($"Could not reset the character of person {personId}: no such person.");
                return;
            }
            person.OverridePrefab = null;
            SetCharacter(person, ChooseCharacterPrefab(person));
        }

        /// <summary>
        /// Removes every person with its character; the next skeletons create them anew.
        /// </summary>
        public void ResetCharacters()
        {
            foreach (var person in _persons)
            {
                DeletePerson(person);
            }
        }

        /// <summary>
        /// Shows the person with the character of that name until ResetCharacter(s).
        /// </summary>
        public void OverrideCharacter(Person person, string prefabName)
        {
            if (person == null)
            {
                this.LogError("Cannot override the character of no person.");
                return;
            }
            if (!TryGetPrefabByName(prefabName, out var prefab))
            {
                this.LogError($"Cannot override the character of person {person.Id}: there is no character named {prefabName}.");
                return;
            }
            person.OverridePrefab = prefab;
            SetCharacter(person, prefab);
        }

        private void Start()
        {
            _streams = new ServiceStreams<SkeletonReply>(this, ServiceName,
                (component, cancellationToken) => component.CreateClient<SkeletonService.SkeletonServiceClient>().Register(new Empty(), cancellationToken: cancellationToken),
                reply =>
                {
                    if (this)
                    {
                        OnSkeleton(new Skeleton(reply));
                    }
                });
            StartCoroutine(FollowServices());
        }

        private IEnumerator FollowServices()
        {
            yield return new WaitUntil(() => ServiceManager.Server != null);
            _streams.Follow(ServiceManager.Server);
        }

        private void Update()
        {
            if (_isSolveNeeded)
            {
                SolveAll();
            }

            if (BoundsBox)
            {
                BoundsBox.position = ActiveBounds.center;
                BoundsBox.localScale = ActiveBounds.size;
                if (BoundsBox.gameObject.activeSelf != ShowBounds)
                {
                    BoundsBox.gameObject.SetActive(ShowBounds);
                }
            }

            foreach (var person in _persons)
            {
                var isShown = ShowSkeleton && person.IsModelGameObjectActive;
                if (person.SkeletonGizmo && person.SkeletonGizmo.activeSelf != isShown)
                {
                    person.SkeletonGizmo.SetActive(isShown);
                }
            }
        }

        private void OnDestroy()
        {
            _streams?.Stop();
        }

        private AR51Character ChooseCharacterPrefab(Person person)
        {
            if (person.OverridePrefab)
            {
                return person.OverridePrefab;
            }
            AR51Character prefab = null;
            var reply = person.LastSkeleton?.skeletonReply;
            if (reply != null &&
                (CharacterMappingHelper.TryFind(CharacterPrefabByEntityId, reply.EntityId, ref prefab) && prefab ||
                 CharacterMappingHelper.TryFind(CharacterPrefabByEntityDisplayName, reply.EntityDisplayName, ref prefab) && prefab))
            {
                return prefab;
            }
            return CharacterPrefabs.FirstOrDefault(c => c);
        }

        /// <summary>
        /// Replaces the person's character with a new one of the prefab, posed as the old one
        /// was and as visible as it was.
        /// </summary>
        private void SetCharacter(Person person, AR51Character prefab)
        {
            var old = person.Model;
            var isActive = !old || old.activeSelf;
            if (old)
            {
                old.SetActive(false);
                Destroy(old);
            }

            AR51Character character;
            if (prefab)
            {
                character = Instantiate(prefab);
            }
            else
            {
                this.LogError($"There is no character to show person {person.Id} with.");
                character = new GameObject().AddComponent<AR51Character>();
                character.Animator = character.gameObject.AddComponent<Animator>();
            }
            character.name = $"{(prefab ? prefab.name : "Person")} {person.Id}";
            character.Person = person;
            person.Character = character;
            person.CharacterPrefab = prefab;
            person.SolvedSkeleton = null;
            character.gameObject.SetActive(isActive);
            if (isActive)
            {
                Solve(person);
            }
        }

        private void Solve(Person person)
        {
            if (person.SolvedSkeleton == person.LastSkeleton)
            {
                return;
            }
            person.SolvedSkeleton = person.LastSkeleton;
            person.Character.Solve(person);
            person.Character.FootContactSticky.Update(person, FootContact);
            UpdateSkeletonGizmo(person);
        }

        private void DeletePerson(Person person)
        {
            _personById.Remove(person.Id);
            _persons = _personById.Values.ToArray();
            if (person.Model)
            {
                person.Model.SetActive(false);
                Destroy(person.Model);
            }
            if (person.SkeletonGizmo)
            {
                Destroy(person.SkeletonGizmo);
            }
            OnPersonDeleted?.Invoke(this, new PersonEventArgs(person));
        }

        // The lines between the keypoints that were seen, coloured as Joints.JointLines.
        private void UpdateSkeletonGizmo(Person person)
        {
            if (!person.SkeletonGizmo)
            {
                person.SkeletonGizmo = new GameObject(person.Id);
                person.SkeletonGizmo.transform.SetParent(transform, false);
                person.SkeletonGizmo.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = person.Id };
                person.SkeletonGizmo.AddComponent<MeshRenderer>().sharedMaterial = SkeletonMaterial;
                person.SkeletonGizmo.SetActive(ShowSkeleton);
            }

            var vertices = new List<Vector3>();
            var colors = new List<Color>();
            var indices = new List<int>();
            var toLocal = person.SkeletonGizmo.transform.worldToLocalMatrix;
            foreach (var line in Joints.JointLines)
            {
                if (person.IsSeen(line.From) && person.IsSeen(line.To))
                {
                    indices.Add(vertices.Count);
                    vertices.Add(toLocal.MultiplyPoint(person.RawPositions[line.From]));
                    indices.Add(vertices.Count);
                    vertices.Add(toLocal.MultiplyPoint(person.RawPositions[line.To]));
                    colors.Add(line.Color);
                    colors.Add(line.Color);
                }
            }
            var mesh = person.SkeletonGizmo.GetComponent<MeshFilter>().sharedMesh;
            mesh.Clear();
            mesh.vertices = vertices.ToArray();
            mesh.colors = colors.ToArray();
            mesh.SetIndices(indices.ToArray(), MeshTopology.Lines, 0);
        }
    }
}
