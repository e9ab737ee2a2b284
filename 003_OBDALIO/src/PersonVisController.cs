/*
 * Keeps one PersonVis overlay for each person the SkeletonConsumer singleton tracks. The
 * consumer's created and deleted events add and remove entries in a person-keyed dictionary. Every
 * frame the controller re-syncs each overlay's visibility, Animator and label camera and
 * container. When StickyFeet is on, LateUpdate re-places the foot markers from raw tracked points
 * after every Update, including PersonVis's ankle-based placement, has run.
 */
using OBDALIO.Unity.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PersonVisController : MonoBehaviour {
    public PersonVis Prefab;
    public bool StickyFeet;
    [Range(0, 1)]
    public float StickySmoothFactor = 0.75f;
    public Camera Camera;
    public RectTransform LabelsContainer;

    Dictionary<Person, PersonVis> _visByPerson = new Dictionary<Person, PersonVis>();

    void AddNewPerson(Person person) {
        // The overlay is parented under this controller, so destroying the controller also
        // destroys its overlays.
        var vis = Instantiate(Prefab, transform);
        vis.Animator = person.Model.GetComponent<Animator>();
        var isVisible = person.Model.activeInHierarchy && SkeletonConsumer.Instance.ShowVisualization;
        vis.gameObject.SetActive(isVisible);
        _visByPerson.Add(person, vis);
    }

    void RemovePerson(Person person, PersonVis vis) {
        _visByPerson.Remove(person);
        Destroy(vis.gameObject);
    }

    void OnEnable() {
        if (!SkeletonConsumer.Instance) {
            this.LogError("Skeleton Consumer is null.");
            return;
        }

        foreach (var person in SkeletonConsumer.Instance.Persons) {
            AddNewPerson(person);
        }

        SkeletonConsumer.Instance.OnPersonCreated += OnSkeletonConsumer_PersonCreated;
        SkeletonConsumer.Instance.OnPersonDeleted += OnSkeletonConsumer_PersonDeleted;
    }

    void OnDisable() {
        if (!SkeletonConsumer.Instance) {
            return;
        }

        // The ToArray snapshot is needed because RemovePerson changes the dictionary, and changing
        // a Dictionary while it is being enumerated throws InvalidOperationException.
        foreach (var (person, vis) in _visByPerson.ToArray()) {
            RemovePerson(person, vis);
        }

        SkeletonConsumer.Instance.OnPersonCreated -= OnSkeletonConsumer_PersonCreated;
        SkeletonConsumer.Instance.OnPersonDeleted -= OnSkeletonConsumer_PersonDeleted;
    }

    void OnSkeletonConsumer_PersonDeleted(object sender, PersonEventArgs e) {
        if (!_visByPerson.TryGetValue(e.Person, out var vis)) {
            this.LogError("Person is not listed.");
            return;
        }

        RemovePerson(e.Person, vis);
    }

    void OnSkeletonConsumer_PersonCreated(object sender, PersonEventArgs e) {
        // Dictionary.Add throws on a duplicate key, so a repeated creation event is logged and
        // skipped rather than re-added.
        if (_visByPerson.ContainsKey(e.Person)) {
            this.LogError("Person is already listed.");
            return;
        }

        AddNewPerson(e.Person);
    }

    void Update() {
        if (!SkeletonConsumer.Instance) {
            return;
        }

        foreach (var (person, vis) in _visByPerson.ToArray()) {
            // An inactive overlay gets no Update calls, so hidden people cost nothing. The
            // Animator is reassigned each frame to follow whatever Model the person currently
            // holds.
            var isVisible = person.Model.activeInHierarchy && SkeletonConsumer.Instance.ShowVisualization;
            vis.gameObject.SetActive(isVisible);
            vis.Animator = person.Model.GetComponent<Animator>();
            vis.HipsLabel.Camera = Camera;
            vis.ShouldersLabel.Camera = Camera;
            vis.HipsLabel.Container = LabelsContainer;
            vis.ShouldersLabel.Container = LabelsContainer;
        }
    }

    void UpdateStickyFeet(Transform vis, Vector3 heel, Vector3 bigToe, Vector3 smallToe) {
        var delta1 = smallToe - bigToe;
        var delta2 = bigToe - heel;
        // The starting value of delta1 is replaced here by a horizontal vector perpendicular to
        // the heel-to-big-toe direction. For delta2 (0,0,1) it is (-1,0,0). If the heel lies
        // straight below or above the toe, the projection is zero and so is delta1.
        delta1 = Vector3.Cross(new Vector3(delta2.x, 0, delta2.z).normalized, Vector3.up);

        var xAxis = Vector3.Cross(delta2.normalized, delta1.normalized);

        vis.rotation = Utils.CreateRotation(delta1, xAxis, delta2);
        vis.position = heel;
    }

    void LateUpdate() {
        if (StickyFeet) {
            foreach (var (person, vis) in _visByPerson) {
                // Each call passes the raw positions in heel, big-toe, small-toe order, and the
                // marker is placed at the heel.
                UpdateStickyFeet(vis.LeftFoot, person.GetRawPosition(21), person.GetRawPosition(19), person.GetRawPosition(20));
                UpdateStickyFeet(vis.RightFoot, person.GetRawPosition(24), person.GetRawPosition(22), person.GetRawPosition(23));
            }
        }
    }
}
