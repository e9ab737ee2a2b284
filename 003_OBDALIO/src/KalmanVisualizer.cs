/*
 * Shows each tracked person's joints as spheres placed at positions smoothed by a per-joint Kalman
 * filter, using either a constant-velocity or constant-acceleration model. Update creates data the
 * first time a person appears: a parent object with 25 spheres and one filter per joint. Each
 * frame it feeds every joint's raw position, confidence and capture timestamp into its filter and
 * moves the sphere to the filter's position. Persons no longer listed, or all of them when
 * ShowKalmanMarkers is off, are removed. Changing Model clears everything, so the filters are
 * recreated with the new model.
 */
using OBDALIO.Mocap.Filters;
using OBDALIO.PropertyGrid;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using OBDALIO.Unity.SDK;

public class KalmanVisualizer : MonoBehaviour
{
    public enum KalmanModels
    {
        ConstantVelocity,
        ConstantAcceleration,
    }

    public float KalmanMarkerSize = 0.05f;
    public Color KalmanMarkerColor = Color.red;
    public bool ShowOnPropertyGrid = false;
    public bool ShowKalmanMarkers = false;
    public KalmanModels Model;

    public KalmanConstantVelocityParameters CVParameters = new();
    public KalmanConstantAccelerationParameters CAParameters = new();

    /// <summary>
    /// The model in use; Update compares it with Model to notice changes.
    /// </summary>
    private KalmanModels _model;

    private readonly HashSet<Person> _deletionCandidates = new();
    private readonly Dictionary<Person, PersonData> _dataByPerson = new();

    private class PersonData
    {
        public Person Person;
        public GameObject Markers;
        public IKalman3D[] Kalmans;
    }

    private IEnumerator Start()
    {
        // The grid is only joined when ShowOnPropertyGrid is set at start.
        if (!ShowOnPropertyGrid)
            yield break;

        PropertyGrid propertyGrid = FindAnyObjectByType<PropertyGrid>();
        if (propertyGrid)
        {
            yield return new WaitUntil(() => propertyGrid.Items != null);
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
        Clear();
    }

    private PersonData CreateData(Person person)
    {
        PersonData data = new PersonData();
        data.Person = person;

        data.Markers = new GameObject(person.Id);
        data.Markers.transform.SetParent(transform);

        // The array's runtime type decides which filter class its slots may hold. The loop below
        // checks Model in the same call, so each filter matches the array type.
        data.Kalmans = Model == KalmanModels.ConstantAcceleration ? new KalmanConstantAcceleration[25] : new KalmanConstantVelocity[25];

        
        // Spheres are added in joint order, so child i of Markers is joint i.
        for (int i = 0; i < 25; i++)
        {
            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere.name = Joints.GetJointName(i) + "_" + person.Id;
            sphere.transform.SetParent(data.Markers.transform);
            Renderer sphereRenderer = sphere.GetComponent<Renderer>();
            sphereRenderer.material.color = KalmanMarkerColor;

            if (Model == KalmanModels.ConstantAcceleration)
            {
                data.Kalmans[i] = new KalmanConstantAcceleration(CAParameters);
            }
            else
            {
                data.Kalmans[i] = new KalmanConstantVelocity(CVParameters);
            }
        }

        // Add throws on a duplicate person; Update calls this only after a failed lookup.
        _dataByPerson.Add(person, data);

        return data;
    }

    private void DeleteData(Person person)
    {
        if (_dataByPerson.TryGetValue(person, out PersonData data))
        {
            _dataByPerson.Remove(person);
            Destroy(data.Markers);
        }
        else
        {
            this.LogError("Person's markers parent does not exist");
        }
    }

    private void Clear()
    {
        // Removing the map entries means Update rebuilds data and new filters for each person that
        // is still present.
        _dataByPerson.Clear();

        transform.DestroyChildren();
    }

    private void UpdateMarker(PersonData data, int i)
    {
        Person person = data.Person;
        Transform marker = data.Markers.transform.GetChild(i);

        var kalman = data.Kalmans[i];

        var pos = person.RawPositions[i];
        float confidence = person.Confidence[i];
        double captureTimestamp = person.LastSkeleton.CaptureTimestamp;
        // The filter gets the skeleton's capture timestamp, not the frame time; the same timestamp
        // is used for every joint.
        kalman.Update(pos.x, pos.y, pos.z, captureTimestamp, confidence);

        marker.position = kalman.Position.ToUnity();
        marker.localScale = KalmanMarkerSize * Vector3.one;
    }

    private void UpdateMarkers(PersonData data)
    {
        for (int i = 0; i < 25; i++)
        {
            Transform marker = data.Markers.transform.GetChild(i);
            // If a skeleton has fewer than 25 positions, the extra spheres are hidden and their
            // filters are not updated.
            if (data.Person.RawPositions.Length > i)
            {
                UpdateMarker(data, i);
                marker.SetGameObjectActive(true);
            }
            else
            {
                marker.SetGameObjectActive(false);
            }
        }
    }

    void Update()
    {
        // Switching models discards all filters, because each one keeps state for a single model
        // type.
        if (_model != Model)
        {
            _model = Model;
            Clear();
        }
        _deletionCandidates.Clear();
        _deletionCandidates.UnionWith(_dataByPerson.Keys);
        if (ShowKalmanMarkers)
        {
            foreach (Person person in SkeletonConsumer.Instance.Persons)
            {
                if (!_dataByPerson.TryGetValue(person, out PersonData data))
                    data = CreateData(person);

                UpdateMarkers(data);

                _deletionCandidates.Remove(person);
            }
        }

        foreach (Person person in _deletionCandidates)
        {
            DeleteData(person);
        }
    }
}
