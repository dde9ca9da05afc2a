using UnityEngine;

namespace QualeVo.RHCP
{
    /// <summary>Scene queries shared by the runtime.</summary>
    public static class RHCP_ObjectQuery
    {
        /// <summary>Every object of type T in the scene; inactive ones too when asked.</summary>
        public static T[] FindAll<T>(bool includeInactive) where T : Object
        {
            return Object.FindObjectsByType<T>(
                includeInactive ? FindObjectsInactive.Include : FindObjectsInactive.Exclude,
                FindObjectsSortMode.None);
        }
    }
}
