// Stand-in for the plug-in loader BepInEx: the attribute that names a plug-in and its base class.
using System;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour { }
}
