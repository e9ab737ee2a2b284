/*
 * Loads an FBX file at runtime through AutodeskFBXImporter and, if a root object comes back,
 * parents it under this object while keeping its local transform values.
 */
using UnityEngine;
using Autodesk.Fbx;


namespace OBDALIO.Unity.SDK.Autodesk
{
    public class AutodeskFbxImportComponent : MonoBehaviour
    {
        public void ImportFbxAtRuntime(string filePath)
        {
            AutodeskFBXImporter importer = new AutodeskFBXImporter();
            GameObject importedFbx = importer.ImportFbx(filePath);

            if (importedFbx != null)
            {
                importedFbx.transform.SetParent(transform, false);
            }
        }
    }
}
