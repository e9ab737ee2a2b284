/*
 * Toggles groups of objects by key. Each frame every KeyActivated entry checks whether its Key was
 * released and, if so, flips the active state of each of its objects.
 */
using System;
using UnityEngine;

public class DemoManager : MonoBehaviour
{
    public KeyActivated[] KeyActivatedItems;

    private void Update()
    {
        foreach ( var keyActivated in KeyActivatedItems )
        {
            keyActivated.Update();
        }
    }

    [Serializable]
    public struct KeyActivated
    {
        public string       name;
        public KeyCode      Key;
        public GameObject[] gameObjects;

        /// <summary>
        /// A plain method driven by DemoManager.Update.
        /// </summary>
        public void Update()
        {
            if ( !Input.GetKeyUp( Key ) )
            {
                return;
            }

            foreach ( var go in gameObjects )
            {
                go.SetActive( !go.activeSelf );
            }
        }
    }
}
