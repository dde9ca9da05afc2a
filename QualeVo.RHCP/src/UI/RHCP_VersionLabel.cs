/*
 * Writes the package credits line into a TMP_Text whenever the component is enabled, in edit mode
 * as well as in play mode.
 */
using TMPro;
using UnityEngine;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// Keeps a <see cref="TMP_Text"/> pinned to the package version + credit line.
    /// </summary>
    [AddComponentMenu("BoneCracker Games/RHCP/UI/Version Label")]
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public sealed class RHCP_VersionLabel : MonoBehaviour
    {
        [Tooltip("Target text. If left empty, a TMP_Text on this GameObject is used.")]
        [SerializeField] private TMP_Text label;

        private void OnEnable()
        {
            Apply();
        }

        private void Apply()
        {
            if (label == null)
                label = GetComponent<TMP_Text>();

            if (label != null)
                label.text = RHCP_Version.CreditsLine;
        }
    }
}
