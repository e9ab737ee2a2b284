/*
 * Draws simple foot shapes for each tracked person while ShowFootPlane is set. Update builds the
 * list of persons that already have feet and removes each person it still sees; any left over, or
 * all of them when ShowFootPlane is off, get their feet destroyed. Each person owns a parent
 * object whose child 0 is the left foot and child 1 the right. A foot is a hidden, scaled quad
 * holding heel and toe quads. Every frame each foot is placed from fixed RawPositions indices. Its
 * parts are tinted from six contact flags. Start also adds this component to a PropertyGrid once
 * that grid has items.
 */
using OBDALIO.PropertyGrid;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using OBDALIO.Unity.SDK;

public class FootVisualizer : MonoBehaviour
{
    public float FootWidth = 0.1f;
    public float FootHeight = 0.01f;
    public float FootLength = 0.3f;
    public float UpOffset = 0.05f;
    public Color LeftFootColor = Color.red;
    public Color RightFootColor = Color.green;
    public Color ContactFootColor = Color.yellow;
    public bool ShowFootPlane = false;

    /// <summary>
    /// Refilled on every Update; holds persons whose feet should be removed this frame.
    /// </summary>
    private readonly HashSet<Person> _deletionCandidates = new();
    private readonly Dictionary<Person, GameObject> _feetByPerson = new();

    /// <summary>
    /// Attached to each foot so color updates can reach its three part renderers without looking up
    /// children by name.
    /// </summary>
    private sealed class FootParts: MonoBehaviour
    {
        public bool IsLeft;
        public Renderer Heel;
        public Renderer BigToe;
        public Renderer SmallToe;

        public void SetColors(Color heel, Color bigToe, Color smallToe)
        {
            // Reading Renderer.material gives each renderer its own material copy, so tinting one
            // part leaves the others unchanged.
            if (Heel)
                Heel.material.color = heel;
            if (BigToe)
                BigToe.material.color = bigToe;
            if (SmallToe)
                SmallToe.material.color = smallToe;
        }
    }
        

    private IEnumerator Start()
    {
        PropertyGrid propertyGrid = FindAnyObjectByType<PropertyGrid>();
        if (propertyGrid)
        {
            // The grid's Items stay null until it sets itself up, so the copy waits for that
            // first.
            yield return new WaitUntil(() => propertyGrid.Items != null);
            // Copies the items into an array one slot longer and puts this component last.
            object[] array = new object[propertyGrid.Items.Length + 1];
            Array.Copy(propertyGrid.Items, array, propertyGrid.Items.Length);
            array[^1] = this;
            propertyGrid.Items = array;
        }
        else
        {
            this.LogError("Could not find property grid.");
        }
    }

    void OnDisable()
    {
        // The map is emptied, so if the component is enabled again the next Update rebuilds feet
        // for each person.
        ClearFeet();
    }

    private GameObject CreateFeet(Person person)
    {
        GameObject parent = new GameObject(person.Id);
        parent.transform.SetParent(transform, false);

        // Left is created first and parented first, so it becomes child 0 and right child 1;
        // UpdateFeet and UpdateFeetColors depend on this order.
        GameObject left = CreateFoot(person, true);
        GameObject right = CreateFoot(person, false);

        left.transform.SetParent(parent.transform, false);
        right.transform.SetParent(parent.transform, false);

        // Add throws on a duplicate key; Update calls this only after TryGetValue has failed.
        _feetByPerson.Add(person, parent);

        return parent;
    }

    private GameObject CreateFoot(Person person, bool isLeft)
    {
        string name = (isLeft ? "LeftFoot_" : "RightFoot_") + person.Id;
        GameObject foot = GameObject.CreatePrimitive(PrimitiveType.Quad);
        foot.name = name;
        foot.transform.localPosition = Vector3.zero;
        foot.transform.localRotation = Quaternion.identity;
        Renderer footRenderer = foot.GetComponent<Renderer>();
        // The foot quad is only a pivot that carries scale and pose; its own surface is hidden and
        // the child quads are drawn.
        if (footRenderer)
            footRenderer.enabled = false;
        GameObject heel = GameObject.CreatePrimitive(PrimitiveType.Quad);
        heel.name = "Heel";
        heel.transform.SetParent(foot.transform, false);
        // A 90 degree turn about X lays each child quad flat in the foot's X-Z plane.
        heel.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        heel.transform.localScale = new Vector3(1, 0.5f, 1);
        // The heel is full width and half depth, centred at z -0.25, so it covers the back half of
        // the unit foot.
        heel.transform.localPosition = new Vector3(0, 0, -0.25f);
        GameObject bigToe = GameObject.CreatePrimitive(PrimitiveType.Quad);
        bigToe.name = "BigToe";
        bigToe.transform.SetParent(foot.transform, false);
        bigToe.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        bigToe.transform.localScale = new Vector3(0.5f, 0.5f, 1);
        // The toes are half-width squares in the front half; the big toe sits on +X for the left
        // foot and -X for the right, mirroring the two feet.
        bigToe.transform.localPosition = new Vector3(isLeft ? 0.25f : -0.25f, 0, 0.25f);
        GameObject smallToe = GameObject.CreatePrimitive(PrimitiveType.Quad);
        smallToe.name = "SmallToe";
        smallToe.transform.SetParent(foot.transform, false);
        smallToe.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        smallToe.transform.localScale = new Vector3(0.5f, 0.5f, 1);
        smallToe.transform.localPosition = new Vector3(isLeft ? -0.25f : 0.25f, 0, 0.25f);
        
        FootParts parts = foot.AddComponent<FootParts>();
        parts.IsLeft = isLeft;
        parts.Heel = heel.GetComponent<Renderer>();
        parts.BigToe = bigToe.GetComponent<Renderer>();
        parts.SmallToe = smallToe.GetComponent<Renderer>();
        Color footColor = isLeft ? LeftFootColor : RightFootColor;
        parts.SetColors(footColor, footColor, footColor);
        // Scaling the pivot stretches the unit layout to FootWidth by FootLength.
        foot.transform.localScale = new Vector3(FootWidth, FootHeight, FootLength);
        return foot;
    }

    private void DeleteFeet(Person person)
    {
        if (_feetByPerson.TryGetValue(person, out GameObject parent))
        {
            _feetByPerson.Remove(person);
            Destroy(parent);
        }
        else
        {
            this.LogError("Person's feet does not exist");
        }
    }

    private void ClearFeet()
    {
        // Clearing the map before removing the children keeps Update from reaching feet that are
        // being destroyed.
        _feetByPerson.Clear();

        transform.DestroyChildren();
    }

    private void UpdateFoot(Transform foot, Vector3 heel, Vector3 bigToe, Vector3 smallToe)
    {
        // Uses the midpoint between the toes as the toe point, puts the heel-to-toe direction in
        // y, and builds the two axes passed to Utils.CreateRotation from cross products with that
        // direction.
        Vector3 toe = 0.5f * (smallToe + bigToe);
        Vector3 x = (bigToe - smallToe).normalized;
        Vector3 z = toe - heel;
        Vector3 y = z.normalized;
        x = Vector3.Cross(y, x);
        Vector3 x2 = Vector3.Cross(y, x);
        Vector3 position = 0.5f * z + heel;
        Quaternion rotation = Utils.CreateRotation(x2, x);
        foot.SetPositionAndRotation(position, rotation);
    }


    private void UpdateFoot2(Transform foot, Vector3 heel, Vector3 bigToe, Vector3 smallToe, Vector3 upVector)
    {
        // Raises each point to at least UpOffset, so points below that height are treated as
        // resting at it.
        heel.y = Mathf.Max(UpOffset, heel.y);
        bigToe.y = Mathf.Max(UpOffset, bigToe.y);
        smallToe.y = Mathf.Max(UpOffset, smallToe.y);

        // When all three points were at or below UpOffset, the foot is taken as flat on the ground
        // and world up replaces the leg-based up vector.
        if (heel.y == UpOffset && bigToe.y == UpOffset && smallToe.y == UpOffset)
        {
            upVector = Vector3.up;
        }
        
        var heelToToe = 0.5f * (smallToe + bigToe) - heel;
        // Below a squared length of 1e-5, about 3 mm, the foot keeps its pose from the previous
        // frame.
        if (heelToToe.sqrMagnitude < 1e-5) return;

        Vector3 viewDir = heelToToe.normalized;
        // The two cross products below end on this same unit vector: the part of upVector
        // perpendicular to the heel-to-toe direction.
        Vector3 side = Vector3.ProjectOnPlane(upVector, viewDir).normalized;
        Vector3 up = Vector3.Cross(side, viewDir).normalized;
        up = Vector3.Cross(viewDir, up).normalized;

        // Calculate position
        Vector3 position = heel + 0.5f * heelToToe;
        Quaternion orientation = viewDir == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(viewDir, up);

        // Cancels the lift from the clamping: points at y 0 are clamped to 0.05, and with world up
        // the centre is moved back down to y 0.
        position -= up.normalized * UpOffset;

        foot.SetPositionAndRotation(position, orientation);
        // Scale is set again every frame, so edits to the foot size fields show up while running.
        foot.transform.localScale = new Vector3(FootWidth, FootHeight, FootLength);
    }
    private void UpdateFeet(Person person, GameObject parent)
    {
        //LeftFoot
        Transform leftFoot = parent.transform.GetChild(0);
        // RawPositions needs at least 25 entries. The left foot uses index 21 as heel and 19 and
        // 20 as toes, and its up vector is point 14 to point 13. The right foot uses 24, 22 and
        // 23, and point 11 to point 10.
        Vector3 leftHeel = person.RawPositions[21];
        Vector3 leftToe1 = person.RawPositions[19];
        Vector3 leftToe2 = person.RawPositions[20];
        Vector3 lupVector = person.RawPositions[13] - person.RawPositions[14];
        UpdateFoot2(leftFoot, leftHeel, leftToe1, leftToe2, lupVector);

        Transform rightFoot = parent.transform.GetChild(1);
        Vector3 rightHeel = person.RawPositions[24];
        Vector3 rightToe1 = person.RawPositions[22];
        Vector3 rightToe2 = person.RawPositions[23];
        Vector3 rupVector = person.RawPositions[10] - person.RawPositions[11];
        UpdateFoot2(rightFoot, rightHeel, rightToe1, rightToe2, rupVector);
    }

    /// <summary>
    /// Returns without effect for a missing object or one lacking FootParts.
    /// </summary>
    public void UpdateFootColor(GameObject foot, Color heel, Color bigToe, Color smallToe)
    {
        if (!foot)
            return;

        var parts = foot.GetComponent<FootParts>();
        if (parts)
            parts.SetColors(heel, bigToe, smallToe);
    }

    public void UpdateFeetColors(Person person, GameObject feetRoot, bool[] isContact)
    {
        // Flags 0 to 2 are left heel, big toe and small toe; 3 to 5 are the same parts on the
        // right. Shorter arrays change nothing.
        if (!feetRoot || isContact == null || isContact.Length < 6)
            return;

        var left = feetRoot.transform.GetChild(0).GetComponent<FootParts>();
        if (left)
        {
            var heel = isContact[0] ? ContactFootColor : LeftFootColor;
            var bigToe = isContact[1] ? ContactFootColor : LeftFootColor;
            var smallToe = isContact[2] ? ContactFootColor : LeftFootColor;
            left.SetColors(heel, bigToe, smallToe);
        }

        var right = feetRoot.transform.GetChild(1).GetComponent<FootParts>();
        if (right)
        {
            var heel = isContact[3] ? ContactFootColor : RightFootColor;
            var bigToe = isContact[4] ? ContactFootColor : RightFootColor;
            var smallToe = isContact[5] ? ContactFootColor : RightFootColor;
            right.SetColors(heel, bigToe, smallToe);
        }
    }

    void Update()
    {
        _deletionCandidates.Clear();
        _deletionCandidates.UnionWith(_feetByPerson.Keys);
        if (ShowFootPlane)
        {
            // Feet are created the first time a person appears and then reused.
            foreach (Person person in SkeletonConsumer.Instance.Persons)
            {
                if (!_feetByPerson.TryGetValue(person, out GameObject feet))
                    feet = CreateFeet(person);

                UpdateFeet(person, feet);
                
                // Colors change only when exactly six flags are present; otherwise the foot keeps
                // its last colors.
                if (person.Character.FootContactSticky?.IsContact?.Length == 6)
                {
                    var isContact = person.Character.FootContactSticky.IsContact;
                    UpdateFeetColors(person, feet, isContact);
                }
                
                // A person seen this frame is kept; anyone not seen is deleted below.
                _deletionCandidates.Remove(person);
            }
        }

        foreach (Person person in _deletionCandidates)
        {
            DeleteFeet(person);
        }
    }
}
