/*
 * Lets the user pick which character prefab represents a tracked person, and remembers each pick
 * by entity id in a JSON file under Application.persistentDataPath. OnStart clones a template
 * button once for each non-null prefab, then LoadCharacterMapping merges the saved picks over the
 * SkeletonConsumer's current entity-to-prefab table. Right-clicking a character selects its person
 * and enables the rename and forget buttons only when the person is identified. A prefab click
 * either saves a mapping and resets the character, or applies a one-off override when the person
 * has no usable entity id. Hide clears the selection, so handlers that run afterwards log an error
 * instead of acting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBDALIO;
using OBDALIO.Mocap;
using OBDALIO.Unity.SDK;
using NumSharp.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

[Serializable]
public class CharacterMappingEntry
{
    public string EntityId;
    public string PrefabName;

    /// <summary>
    /// The prefab is null when no SkeletonConsumer instance exists or when the name does not
    /// resolve to a prefab. LoadCharacterMapping drops such entries.
    /// </summary>
    public CharacterMapping ToCharacterMapping()
    {
        return new CharacterMapping
        {
            Name = EntityId,
            CharacterPrefab = Singleton<SkeletonConsumer>.Instance && Singleton<SkeletonConsumer>.Instance.TryGetPrefabByName(PrefabName, out AR51Character prefab) ? prefab : null
        };
    }
}

[Serializable]
public class CharacterMappingCollection
{
    /// <summary>
    /// Starts as an empty array, so a new collection serializes to an empty list and loops over
    /// Mappings never see null.
    /// </summary>
    public CharacterMappingEntry[] Mappings = Array.Empty<CharacterMappingEntry>();
}

public class CharacterMappingStorage
{
    public string FileName { get; private set; }

    public CharacterMappingCollection MappingData = new CharacterMappingCollection();

    public CharacterMappingStorage(string filename)
    {
        FileName = filename;
    }

    /// <summary>
    /// A missing file resets the data to an empty collection rather than keeping the earlier
    /// contents.
    /// </summary>
    public void LoadMappings()
    {
        var filePath = System.IO.Path.Combine(Application.persistentDataPath, FileName);
        if (System.IO.File.Exists(filePath))
        {
            var json = System.IO.File.ReadAllText(filePath);
            MappingData = JsonUtility.FromJson<CharacterMappingCollection>(json);
        }
        else
        {
            MappingData = new CharacterMappingCollection();
        }
    }

    public CharacterMappingEntry AddMapping(string entityId, string prefabName)
    {
        var mapping = new CharacterMappingEntry
        {
            EntityId = entityId,
            PrefabName = prefabName
        };
        // Every entry with the same entity id is removed, and the new one is appended at the end.
        // For example, [3→A, 5→B] plus AddMapping("3", "C") gives [5→B, 3→C]. The file is then
        // rewritten at once.
        var mappings = new List<CharacterMappingEntry>(MappingData.Mappings);
        mappings.RemoveAll(m => m.EntityId == entityId);
        mappings.Add(mapping);
        MappingData.Mappings = mappings.ToArray();
        SaveMappings();
        return mapping;
    }

    private void SaveMappings()
    {
        // Writes indented JSON and overwrites the whole file each time.
        var json = JsonUtility.ToJson(MappingData, true);
        System.IO.File.WriteAllText(System.IO.Path.Combine(Application.persistentDataPath, FileName), json);
    }

    public string GetPrefabName(string entityId)
    {
        // Returns the prefab name of the first entry with this id, or null when there is none.
        foreach (var entry in MappingData.Mappings)
        {
            if (entry.EntityId == entityId)
                return entry.PrefabName;
        }

        return null;
    }
}

public class CharacterSelectContextMenuController : ContextMenuController
{
    private Canvas _canvas;
    private Person _selectedPerson;

    public Button RenameEntityDisplayNameButton;
    public Button DeleteEntityButton;

    public IdentificationController IdentificationController;

    [SerializeField]
    private string _characterMappingStorageFilename = "character_mappings.json";
    private CharacterMappingStorage _characterMappingStorage;
    /// <summary>
    /// The full table pushed to SkeletonConsumer: its original entries plus saved entries, with
    /// saved ones taking priority for the same entity id.
    /// </summary>
    List<CharacterMapping> _characterMapping = new List<CharacterMapping>();

    void OnChooseCharacterButton_Click(string characterPrefabName)
    {
        if (_selectedPerson == null)
        {
            this.LogError("Cannot assign character: selected person is null.");
            return;
        }

        var reply = _selectedPerson.LastSkeleton?.skeletonReply;
        // An unidentified person (no entity id, or a negative one) cannot be remembered, so the
        // override applies only to this person and is not saved.
        if (string.IsNullOrEmpty(reply?.EntityId) || int.TryParse(reply.EntityId, out var entityIdNumber) && entityIdNumber < 0)
        {
            // For example, an entity id of "" or "-1" lands here. A non-numeric id such as "abc"
            // counts as identified and goes to the saved branch.
            Singleton<SkeletonConsumer>.Instance.OverrideCharacter(_selectedPerson, characterPrefabName);
        }
        else
        {
            var personId = _selectedPerson.Id;
            var entityId = reply.EntityId;

            var mappingEntry = _characterMappingStorage.AddMapping(entityId, characterPrefabName);
            var characterMapping = mappingEntry.ToCharacterMapping();
            _characterMapping.RemoveAll(m => m.Name == entityId);
            _characterMapping.Add(characterMapping);

            // The whole array is reassigned, so the consumer picks up the change.
            Singleton<SkeletonConsumer>.Instance.CharacterPrefabByEntityId = _characterMapping.ToArray();

            // Resetting is what makes the person switch to the newly mapped prefab.
            Singleton<SkeletonConsumer>.Instance.ResetCharacter(personId);
        }
    }

    /// <summary>
    /// Returns the first configured prefab with this name, or null.
    /// </summary>
    private AR51Character FindCharacterPrefabByName(string prefabName)
    {
        return Singleton<SkeletonConsumer>.Instance.CharacterPrefabs.FirstOrDefault(c => c.name == prefabName);
    }

    protected override void OnStart()
    {
        base.OnStart();

        // The base OnStart has already set enabled from the field check. Stopping here leaves the
        // menu without character buttons and without saved mappings loaded.
        if (!enabled || !this.AreAllFieldsAssigned())
        {
            return;
        }

        _canvas = ContextMenu.GetComponentInParent<Canvas>();

        // The last Button under the menu, inactive ones included, serves as a template. It is
        // found before any clones exist, and it is destroyed after the loop.
        var buttonPrefab = ContextMenu.GetComponentsInChildren<Button>(true).Last();

        for (int i = 0; i < Singleton<SkeletonConsumer>.Instance.CharacterPrefabs.Length; i++)
        {
            // Null prefab slots are skipped with a warning, so they get no button.
            if (!Singleton<SkeletonConsumer>.Instance.CharacterPrefabs[i])
            {
                Debug.LogWarning($"{GetType().Name}.{nameof(OnStart)} Character at index {i} is set to null.");
                continue;
            }

            // `name` is declared inside the loop, so each button's listener captures its own
            // prefab name.
            var name = Singleton<SkeletonConsumer>.Instance.CharacterPrefabs[i].name;

            var button = Instantiate(buttonPrefab, ContextMenu);
            button.GetComponentInChildren<Text>(true).text = name;
            button.onClick.AddListener(() => OnChooseCharacterButton_Click(name));
        }

        RenameEntityDisplayNameButton.onClick.AddListener(OnRenameEntityDisplayNameButton_Click);
        DeleteEntityButton.onClick.AddListener(OnDeleteEntityButton_Click);

        Destroy(buttonPrefab.gameObject);

        LoadCharacterMapping();
    }

    void LoadCharacterMapping()
    {
        _characterMappingStorage = new CharacterMappingStorage(_characterMappingStorageFilename);
        _characterMappingStorage.LoadMappings();
        _characterMapping.Clear();
        // Starts from the consumer's current table, so entries not present in the file are kept.
        _characterMapping.AddRange(Singleton<SkeletonConsumer>.Instance.CharacterPrefabByEntityId);
        var savedCharacterMappings = _characterMappingStorage.MappingData.Mappings.Select(m => m.ToCharacterMapping()).ToArray();

        var characterMappingSet = new HashSet<string>();
        // The loop runs backwards because entries are removed as it goes. Entries whose prefab
        // could not be resolved are logged and dropped, and the array is reassigned with each
        // removal.
        for (var i = savedCharacterMappings.Length - 1; i >= 0; i--)
        {
            if (savedCharacterMappings[i].CharacterPrefab)
            {
                characterMappingSet.Add(savedCharacterMappings[i].Name);
            }
            else
            {
                this.LogError("Could not find prefab for entity id: " + savedCharacterMappings[i].Name);
                savedCharacterMappings = savedCharacterMappings.RemoveAt(i);
            }
        }

        // Any existing entry for an entity id that the file also maps is removed, so the saved
        // choice wins. For example, current [1→X, 2→Y] and file [2→Z, 4→(missing)] give: 4
        // dropped, set {2}, then the result [1→X, 2→Z].
        for (var i = _characterMapping.Count - 1; i >= 0; i--)
        {
            if (characterMappingSet.Contains(_characterMapping[i].Name))
                _characterMapping.RemoveAt(i);
        }

        _characterMapping.AddRange(savedCharacterMappings);
        Singleton<SkeletonConsumer>.Instance.CharacterPrefabByEntityId = _characterMapping.ToArray();
    }

    void OnRenameEntityDisplayNameButton_Click()
    {
        if (_selectedPerson == null || _selectedPerson.LastSkeleton == null)
        {
            this.LogError("Person or skeleton is null.");
            return;
        }

        var reply = _selectedPerson.LastSkeleton.skeletonReply;
        var entityId = reply.EntityId;
        var entityDisplayName = reply.EntityDisplayName;
        // Passes the entity's id and current display name to the identification controller, which
        // decides what renaming does.
        IdentificationController.SetEntityDisplayName(entityId, entityDisplayName);
    }

    void OnDeleteEntityButton_Click()
    {
        if (_selectedPerson == null || _selectedPerson.LastSkeleton == null)
        {
            this.LogError("Person or skeleton is null.");
            return;
        }

        var reply = _selectedPerson.LastSkeleton.skeletonReply;
        var entityId = reply.EntityId;
        var entityDisplayName = reply.EntityDisplayName;
        IdentificationController.ForgetEntity(entityId, entityDisplayName);
    }

    public override bool IsShouldShow(RaycastHit hitTest)
    {
        var isShouldShow = false;

        // Also searches the hit object's ancestors, so a click on any body part finds the
        // character.
        var character = hitTest.collider.transform.GetComponentInParent<AR51Character>();
        if (character)
        {
            _selectedPerson = character.Person;
            isShouldShow = true;

            var entityId = _selectedPerson.LastSkeleton?.skeletonReply.EntityId;
            var entityDisplayName = _selectedPerson.LastSkeleton?.skeletonReply.EntityDisplayName;

            // Uses the same rule as the prefab click: an id counts as detected unless it is empty
            // or parses to a negative integer. A null LastSkeleton leaves the id null, which
            // counts as not detected.
            bool isDetected = !string.IsNullOrEmpty(entityId) && (!int.TryParse(entityId, out var entityIdNumber) || entityIdNumber >= 0);
            // For example, id "7" with display name "Guest" gives ": 7-Guest".
            var displayText = isDetected ? ": " + entityId + "-" + entityDisplayName : string.Empty;

            // Both buttons also require the identification service to be available, since they act
            // through IdentificationController.
            RenameEntityDisplayNameButton.interactable = isDetected && IdentificationController.IsIdentificationServiceAvailable;
            DeleteEntityButton.interactable = isDetected && IdentificationController.IsIdentificationServiceAvailable;
            RenameEntityDisplayNameButton.GetComponentInChildren<Text>(true).text = isDetected ? "Rename Entity" + displayText : "Not Detected";
            DeleteEntityButton.GetComponentInChildren<Text>(true).text = isDetected ? "Forget Entity" + displayText : "Not Detected";
        }

        return isShouldShow;
    }

    public override void Hide()
    {
        base.Hide();

        // Clearing after base.Hide means any click that arrives later hits the null check in the
        // handlers.
        _selectedPerson = null;
    }
}
