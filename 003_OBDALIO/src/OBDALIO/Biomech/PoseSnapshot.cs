/*
 * Wraps a bone-to-position dictionary for lookups and mirrors its entries into two serializable
 * lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OBDALIO.Biomech
{
    [Serializable]
    public sealed class PoseSnapshot
    {
        private readonly Dictionary<HumanBodyBones, Vector3> _map;

        public PoseSnapshot(Dictionary<HumanBodyBones, Vector3> positions)
        {
            // Keeps the caller's dictionary by reference, and null becomes empty. Has and TryGet
            // read only this dictionary, never the lists.
            _map = positions ?? new Dictionary<HumanBodyBones, Vector3>();
            _bones.Clear();
            _positions.Clear();
            // The lists are filled in dictionary enumeration order, so entries at equal indices
            // pair a bone with its position.
            foreach (var kv in _map)
            {
                _bones.Add(kv.Key);
                _positions.Add(kv.Value);
            }
        }

        [SerializeField]
        private List<HumanBodyBones> _bones = new List<HumanBodyBones>();

        [SerializeField]
        private List<Vector3> _positions = new List<Vector3>();

        public bool Has(HumanBodyBones bone) => _map.ContainsKey(bone);

        public bool TryGet(HumanBodyBones bone, out Vector3 p) => _map.TryGetValue(bone, out p);
    }
}
